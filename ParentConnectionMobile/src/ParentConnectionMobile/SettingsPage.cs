/*
 * Builds a settings screen as a table with three sections: version and support contacts, a
 * cache-clear button, and a code-entry button. Most taps are handed to the navigation context as
 * URL-like strings ("mailto:", "tel:", "clearcache:", "districtcode:"), and that context decides
 * what happens. The website row is the exception: it opens its URL through a Launcher directly.
 * The context arrives after construction through LoadContextAsync, and tap handlers read it only
 * when a row is tapped.
 */
using System;
using Xamarin.Forms;
using Acr.UserDialogs;
using System.Threading.Tasks;
using ParentConnectionMobile.MobileUI;

namespace ParentConnectionMobile
{
    public class SettingsPage : ContentPage, INavigationContextPage
    {
        /// <summary>
        /// Assigned in LoadContextAsync, not in the constructor. The tap delegates read this field
        /// when they run, so they use whatever context was loaded by then.
        /// </summary>
        private Context p_context;

        #region Interfaces
        #region INavigationContextPage
        public async Task LoadContextAsync(Context context)
        {
            p_context = context;

            // Returns an already-completed task, so the async interface method finishes
            // synchronously.
            await Task.FromResult(0);
        }

        #endregion
        #endregion

        public SettingsPage()
        {
            {   // Show Setting Options
                Title = "Settings";
                Padding = new Thickness(0);

                TableView settings = new TableView();
                TableSection section = new TableSection(" ");

                // Passing null as the action leaves the version row with no tap handler.
                section.Add(TypeDetailCell("Version", Config.Version, null));

                // Each support row is added only when its config value is non-empty, so the first
                // section can hold one to four rows.
                string supportEmail = Config.SupportEmail;
                if (!string.IsNullOrEmpty(supportEmail))
                    section.Add(TypeDetailCell("Support", supportEmail,
                        async delegate
                        {
                            // The address is captured by the delegate and prefixed with "mailto:"
                            // at tap time.
                            await p_context.TapNavigateAsync("mailto:" + supportEmail);
                        }));

                string supportWebsite = Config.SupportWebsite;
                if (!string.IsNullOrEmpty(supportWebsite))
                    section.Add(TypeDetailCell("Support", supportWebsite,
                        delegate
                        {
                            // The website bypasses the navigation context and is opened directly
                            // with a new Launcher.
                            Launcher launcher = new Launcher();
                            launcher.OpenURL(supportWebsite);
                        }));

                string supportPhone = Config.SupportPhone;
                if (!string.IsNullOrEmpty(supportPhone))
                    section.Add(TypeDetailCell("Support", supportPhone,
                        async delegate
                        {
                            await p_context.TapNavigateAsync("tel:" + supportPhone);
                        }));

                settings.Root.Add(section);

                section = new TableSection(" ");

                // Cache clearing is not done here. It is requested as the "clearcache:" navigation
                // target, and the context carries it out.
                section.Add(ButtonCell("Clear Cache",
                    async delegate
                    {
                        await p_context.TapNavigateAsync("clearcache:");
                    }));

                settings.Root.Add(section);

                section = new TableSection(" ");

                section.Add(ButtonCell("Enter Code",
                    async delegate
                    {
                        // Code entry is likewise routed through the context as the "districtcode:"
                        // target.
                        await p_context.TapNavigateAsync("districtcode:");
                    }));

                settings.Root.Add(section);

                Content = settings;
            }
        }

        /// <summary>
        /// Builds a tappable row that shows a single medium-size label, left-aligned with 20 units
        /// of horizontal padding. A tap runs OnClick only when OnClick is non-null.
        /// </summary>
        public ButtonCell ButtonCell(string text, Action OnClick)
        {
            ButtonCell cell = new ButtonCell();

            StackLayout stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Padding = new Thickness(20, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            Label button = new Label
            {
                Text = text,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            stackLayout.Children.Add(button);

            cell.View = stackLayout;
            if (OnClick != null)
                cell.Tapped += new EventHandler((sender, e) => { OnClick(); });

            return cell;
        }

        /// <summary>
        /// Builds a two-part row: a non-wrapping type label at least 100 wide on the left, and a
        /// grey, right-aligned detail label that fills the remaining width. Long detail text is cut
        /// at the tail instead of wrapping.
        /// </summary>
        public DetailCell TypeDetailCell(string type, string detail, Action OnClick)
        {
            StackLayout stackLayout = new StackLayout();

            DetailCell cell = new DetailCell();

            stackLayout.Orientation = StackOrientation.Horizontal;
            stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackLayout.Padding = new Thickness(20, 0);
            Label typeLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                MinimumWidthRequest = 100,
                Text = type
            };

            stackLayout.Children.Add(typeLabel);

            Label detailLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#777777"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = detail,
            };

            stackLayout.Children.Add(detailLabel);

            cell.View = stackLayout;

            // A null action leaves the row without a Tapped handler, so it is display-only.
            if (OnClick != null)
                cell.Tapped += new EventHandler((sender, e) => { OnClick(); });

            return cell;
        }
    }
}
