// The phone stand-in's screen: the current page as text, its elements numbered, and the touches
// a person makes on them (tap, type, pick a row, follow a web link, back, side menu). Web views
// are played by PhoneWebView; a map shows its pins.
#pragma warning disable CS0618 // MasterDetailPage is what the app uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Maps = Xamarin.Forms.Maps;

namespace StandIn.Phone
{
    public class Dialog
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public List<string> Buttons { get; } = new List<string>();
        public Action<string> Choose { get; set; }
        /// <summary>A prompt: it has a text field before its buttons.</summary>
        public bool Typable { get; set; }
    }

    public class Screen
    {
        private readonly List<Func<Task>> p_taps = new List<Func<Task>>();
        private readonly List<Action<string>> p_typing = new List<Action<string>>();
        private StringBuilder p_text;

        /// <summary>An alert or action sheet the app is waiting on; it covers the page until answered.</summary>
        public Dialog Dialog { get; set; }

        /// <summary>What was typed into the prompt on screen.</summary>
        public string DialogText { get; private set; }

        /// <summary>The page on top: the last modal page, else the main page, into its containers.</summary>
        public static Page CurrentPage(Application app, bool menu = false)
        {
            var page = Top(app);
            return page == null ? null : Inner(page, menu);
        }

        private static Page Top(Application app)
        {
            return app.MainPage == null ? null : app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
        }

        private static Page Inner(Page page, bool menu)
        {
            switch (page)
            {
                case NavigationPage navigation:
                    return Inner(navigation.CurrentPage, menu);
                case MasterDetailPage masterDetail:
                    return Inner(menu || masterDetail.IsPresented ? masterDetail.Master : masterDetail.Detail, false);
                case FlyoutPage flyout:
                    return Inner(menu || flyout.IsPresented ? flyout.Flyout : flyout.Detail, false);
                case TabbedPage tabbed when tabbed.CurrentPage != null:
                    return Inner(tabbed.CurrentPage, menu);
                default:
                    return page;
            }
        }

        /// <summary>Renders the current page, numbering what can be touched.</summary>
        public string Render(Application app)
        {
            p_taps.Clear();
            p_typing.Clear();
            p_text = new StringBuilder();
            if (Dialog != null)
            {
                var dialog = Dialog;
                Line(0, "== " + dialog.Title + " ==");
                if (!string.IsNullOrEmpty(dialog.Message))
                    Line(1, dialog.Message);
                if (dialog.Typable)
                    Typable(1, "[answer: " + DialogText + "]", value => DialogText = value);
                foreach (var button in dialog.Buttons)
                    Touchable(1, "[" + button + "]", () => { Dialog = null; dialog.Choose(button); DialogText = null; return Task.CompletedTask; });
                return p_text.ToString();
            }
            var page = CurrentPage(app);
            if (page == null)
                return "(no page)";

            var bar = Containers(app).OfType<NavigationPage>().LastOrDefault()?.BarBackgroundColor ?? Color.Default;
            Line(0, "== " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title) + (page.IsBusy ? " (busy)" : "") + " ==" + (bar.IsDefault ? "" : " bar " + bar.ToHex()));
            var tabbed = Containers(app).OfType<TabbedPage>().FirstOrDefault();
            if (tabbed != null)
            {
                foreach (var tab in tabbed.Children)
                    Touchable(0, "tab " + tab.Title + (tab == tabbed.CurrentPage ? " (selected)" : ""), () => { tabbed.CurrentPage = tab; return Task.CompletedTask; });
            }
            foreach (var item in page.ToolbarItems.Concat(Containers(app).SelectMany(c => c.ToolbarItems)).Distinct())
                Touchable(0, "toolbar " + (string.IsNullOrEmpty(item.Text) ? ImageName(item.IconImageSource) : item.Text), () => { ((IMenuItemController)item).Activate(); return Task.CompletedTask; });
            if (page is ContentPage content)
                Element(1, content.Content);
            else if (page is CarouselPage carousel)
                Element(1, carousel.CurrentPage?.Content);
            return p_text.ToString();
        }

        public static IEnumerable<Page> Containers(Application app)
        {
            var page = Top(app);
            while (page != null)
            {
                yield return page;
                page = page switch
                {
                    NavigationPage n => n.CurrentPage,
                    MasterDetailPage m => m.IsPresented ? m.Master : m.Detail,
                    FlyoutPage f => f.IsPresented ? f.Flyout : f.Detail,
                    TabbedPage t => t.CurrentPage,
                    _ => null,
                };
            }
        }

        private void Line(int depth, string text)
        {
            p_text.Append(new string(' ', depth * 2)).AppendLine(text);
        }

        private void Touchable(int depth, string text, Func<Task> tap)
        {
            p_taps.Add(tap);
            p_typing.Add(null);
            Line(depth, p_taps.Count + ") " + text);
        }

        private void Typable(int depth, string text, Action<string> type)
        {
            p_taps.Add(null);
            p_typing.Add(type);
            Line(depth, p_taps.Count + ") " + text);
        }

        private void Element(int depth, Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            // Only the first tap recognizer counts, and one touch fires it whatever its
            // NumberOfTapsRequired, where a phone waits for that many taps.
            var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            switch (element)
            {
                case null:
                    return;
                case Label label:
                    var text = label.Text ?? label.FormattedText?.ToString();
                    if (tap != null)
                        Touchable(depth, "[" + text + "]", () => { tap.SendTapped((View)element); return Task.CompletedTask; });
                    else if (!string.IsNullOrWhiteSpace(text))
                        Line(depth, text);
                    return;
                case Button button:
                    Touchable(depth, "[" + button.Text + "]" + (button.IsEnabled ? "" : " (disabled)"), () => { ((IButtonController)button).SendClicked(); return Task.CompletedTask; });
                    return;
                case Entry entry:
                    // Typing sets Text in one step, so TextChanged fires once for the whole text,
                    // and Completed, which a phone raises on its return key, never fires.
                    Typable(depth, "[" + entry.Placeholder + ": " + (entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "****" : entry.Text) + "]", value => entry.Text = value);
                    return;
                case Editor editor:
                    Typable(depth, "[" + editor.Placeholder + ": " + editor.Text + "]", value => editor.Text = value);
                    return;
                case SearchBar search:
                    Typable(depth, "[search " + search.Placeholder + ": " + search.Text + "]", value => search.Text = value);
                    return;
                case Switch toggle:
                    // The switch flips on a touch even when it is disabled, which a phone's switch
                    // does not allow.
                    Touchable(depth, "[switch " + (toggle.IsToggled ? "on" : "off") + "]", () => { toggle.IsToggled = !toggle.IsToggled; return Task.CompletedTask; });
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        Line(depth, "(loading...)");
                    return;
                case ListView list:
                    List(depth, list);
                    return;
                case Image image:
                    if (tap != null)
                        Touchable(depth, "[image " + ImageName(image.Source) + "]", () => { tap.SendTapped(image); return Task.CompletedTask; });
                    return;
                case WebView web:
                    var rendered = PhoneWebView.Of(web);
                    Line(depth, "(web page " + rendered.Url + ")");
                    foreach (var paragraph in rendered.Texts)
                        Line(depth + 1, paragraph);
                    foreach (var link in rendered.Links)
                        Touchable(depth + 1, "[" + link.Text + "]", () => { rendered.Open(link.Url); return Task.CompletedTask; });
                    return;
                case Maps.Map map:
                    Line(depth, "(map" + (map.VisibleRegion == null ? "" : " at " + Position(map.VisibleRegion.Center)) + ")");
                    foreach (var pin in map.Pins)
                        Line(depth + 1, "pin " + pin.Label + " | " + pin.Address + " " + Position(pin.Position));
                    return;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        if (!string.IsNullOrEmpty(section.Title))
                            Line(depth, "-- " + section.Title + " --");
                        foreach (var cell in section)
                            Cell(depth, cell, () => { Tapped(cell); return Task.CompletedTask; });
                    }
                    return;
            }
            if (tap != null)
            {
                Touchable(depth, "[tap]", () => { tap.SendTapped((View)element); return Task.CompletedTask; });
                depth++;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Element(depth, child);
        }

        private void List(int depth, ListView list)
        {
            // Every row's cell is realized and listed on each render, not only the rows that fit
            // on the screen as on a phone, and there is no scrolling.
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.Header is View header)
                Element(depth, header);
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    if (!string.IsNullOrEmpty(group.Name))
                        Line(depth, "-- " + group.Name + " --");
                    for (int i = 0; i < group.Count; i++)
                    {
                        int groupIndex = g, index = i;
                        var cell = group[i];
                        Cell(depth, cell, () => { list.NotifyRowTapped(groupIndex, index, cell); return Task.CompletedTask; });
                    }
                }
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    int index = i;
                    var cell = items[i];
                    Cell(depth, cell, () => { list.NotifyRowTapped(index, cell); return Task.CompletedTask; });
                }
            }
            if (list.Footer is View footer)
                Element(depth, footer);
        }

        private void Cell(int depth, Cell cell, Func<Task> tap)
        {
            switch (cell)
            {
                case TextCell text:
                    Touchable(depth, "row " + text.Text + (string.IsNullOrEmpty(text.Detail) ? "" : " | " + text.Detail), tap);
                    break;
                case SwitchCell toggle:
                    Touchable(depth, "row " + toggle.Text + " [switch " + (toggle.On ? "on" : "off") + "]", () => { toggle.On = !toggle.On; return Task.CompletedTask; });
                    break;
                case EntryCell entry:
                    Typable(depth, "row " + entry.Label + " [" + entry.Placeholder + ": " + entry.Text + "]", value => entry.Text = value);
                    break;
                case ViewCell view:
                    var words = Words(view.View);
                    Touchable(depth, "row " + words, tap);
                    break;
                default:
                    Touchable(depth, "row " + cell.GetType().Name, tap);
                    break;
            }
        }

        private static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri.Segments.Last();
                default:
                    return "";
            }
        }

        private static string Position(Maps.Position position)
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", position.Latitude, position.Longitude);
        }

        /// <summary>The texts a view shows, joined on one line.</summary>
        private static string Words(Element element)
        {
            var words = new List<string>();
            void Walk(Element e)
            {
                if (e is VisualElement v && !v.IsVisible)
                    return;
                if (e is Label l && !string.IsNullOrWhiteSpace(l.Text))
                    words.Add(l.Text.Trim());
                else if (e is Button b && !string.IsNullOrWhiteSpace(b.Text))
                    words.Add("[" + b.Text + "]");
                foreach (var child in ((IElementController)e).LogicalChildren)
                    Walk(child);
            }
            if (element != null)
                Walk(element);
            return string.Join(" | ", words);
        }

        private static void Tapped(Cell cell)
        {
            typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cell, null);
        }

        /// <summary>Touches element n as rendered last; false when there is no such element.</summary>
        public async Task<bool> TapAsync(int n)
        {
            if (n < 1 || n > p_taps.Count || p_taps[n - 1] == null)
                return false;
            await p_taps[n - 1]();
            return true;
        }

        public bool Type(int n, string text)
        {
            if (n < 1 || n > p_typing.Count || p_typing[n - 1] == null)
                return false;
            p_typing[n - 1](text);
            return true;
        }

        /// <summary>Back, as a phone's back button: the shown page handles the press, else the top modal page closes.</summary>
        public static async Task<bool> BackAsync(Application app)
        {
            var navigation = app.MainPage.Navigation;
            if ((navigation.ModalStack.LastOrDefault() ?? app.MainPage).SendBackButtonPressed())
                return true;
            if (navigation.ModalStack.Count > 0)
            {
                await navigation.PopModalAsync();
                return true;
            }
            // Nothing took the press, so false comes back and the app stays on screen, while
            // Android's own back handling would close or leave the activity.
            return false;
        }

        /// <summary>Opens or closes the side menu.</summary>
        public static bool ToggleMenu(Application app)
        {
            foreach (var page in Containers(app).ToList())
            {
                if (page is MasterDetailPage masterDetail)
                {
                    masterDetail.IsPresented = !masterDetail.IsPresented;
                    return true;
                }
                if (page is FlyoutPage flyout)
                {
                    flyout.IsPresented = !flyout.IsPresented;
                    return true;
                }
            }
            return false;
        }
    }
}
