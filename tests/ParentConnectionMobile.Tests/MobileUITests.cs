/*
 * Runs the server-driven pages on a phone fixture shared through the "Phone" collection, reading
 * the screen as text and tapping by label. xUnit does not run tests in one collection in parallel,
 * and the phone, its server and its static navigation state carry from test to test. So each
 * screen test first opens the home icon grid with OpenGridAsync, and most return to it with back.
 * Values a test changes, such as a form's action or the main thread's culture, are set back before
 * it ends. The last three tests build grid options, a scripting context and a bound item directly
 * and need no screen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ParentConnectionMobile.MobileUI;
using ParentConnectionMobile.Models;
using StandIn.Phone;
using Xamarin.Forms;
using Xunit;

namespace ParentConnectionMobile.Tests
{
    /// <summary>
    /// The server-driven pages, each reached from the stand-in district service's icon grid and
    /// driven through the phone's screen.
    /// </summary>
    [Collection("Phone")]
    public class MobileUITests
    {
        /// <summary>
        /// The fixture shared by every test in the "Phone" collection, holding the phone and the
        /// server it talks to.
        /// </summary>
        private readonly PhoneFixture p_phone;
        private StandIn.Phone.Phone Phone => p_phone.Phone;

        public MobileUITests(PhoneFixture phone)
        {
            p_phone = phone;
        }

        private async Task OpenGridAsync()
        {
            // The grid is shown as the phone's first page, replacing whatever an earlier test left
            // on screen.
            await p_phone.ShowFirstPageAsync(() =>
            {
                // Navigating is static state, so it is cleared before building the page so a value
                // left by an earlier test doesn't carry in.
                MobileUI.Navigation.Navigating = false;
                // A "grid:" address loads the grid options from the server call named after the
                // scheme, using the configured API client.
                return MobileUI.Navigation.GetPageAsync(new Context(Config.GetAPIClient(), "", null), "grid:GetGridOptions?id=home");
            });
            // Waiting for both the title and the last icon makes sure the grid is fully drawn
            // before anything is tapped.
            await Phone.WaitForAsync(s => s.Contains("== Riverbend ISD ==") && s.Contains("[Settings]"));
        }

        private async Task BackToGridAsync()
        {
            // CommandAsync reports whether back was handled; it must be true for the grid to come
            // back.
            Assert.True(await Phone.CommandAsync("back"));
            await Phone.WaitForAsync(s => s.Contains("== Riverbend ISD =="));
        }

        private Task<Page> ShownPageAsync()
        {
            // The current page is read through the fixture's main thread, as the other UI reads in
            // these tests are.
            return p_phone.OnMainThreadAsync(() => Screen.CurrentPage(Application.Current));
        }

        [Fact]
        public async Task GridLaysOutIconsForThePhoneAndEachOpensItsTarget()
        {
            await OpenGridAsync();
            // Walks carousel pages, then rows, then icons, counting icons per row on each page.
            var rows = await p_phone.OnMainThreadAsync(() => ((PagedCarouselLayout)((GridPage)Screen.CurrentPage(Application.Current)).Content).Children
                .Select(page => ((StackLayout)((ContentView)page).Content).Children.Select(row => ((StackLayout)row).Children.Count).ToList()).ToList());
            // Nine icons on this phone fit on one page as three rows of three.
            Assert.Equal(new[] { new List<int> { 3, 3, 3 } }, rows);

            foreach (var (icon, shows) in new[] { ("[News]", "School News"), ("[Lunch Order]", "== Lunch Order =="), ("[Calendar]", "District Calendar"),
                ("[Main Office]", "pin Main Office"), ("[Stadium]", "pin Stadium"), ("[Settings]", "== Settings ==") })
            {
                // Each icon must open its target, shown by the text expected on screen, and back
                // must return to the grid before the next tap.
                await p_phone.TapAsync(icon, shows);
                await BackToGridAsync();
            }
            await p_phone.TapAsync("[Grades]", "==");
            // "==" alone is seen on the grid too, so the test also waits for the grid title to
            // disappear before checking the page type.
            await Phone.WaitForAsync(s => !s.Contains("== Riverbend ISD =="));
            Assert.IsType<BrandedGradePage>(await ShownPageAsync());
        }

        [Fact]
        public async Task ServerPageRunsItsScriptsKeepsAnUnchangedViewAndFollowsItsToolbar()
        {
            await OpenGridAsync();
            await p_phone.TapAsync("[News]", "Coming Up");
            // "(1)" and "Updated just now" show that the page's scripts ran when it first
            // appeared.
            await Phone.WaitForAsync(s => s.Contains("== News (1) ==") && s.Contains("Updated just now"));
            // The content view is kept so the test can check below that returning to the page does
            // not rebuild it.
            var view = ((ContentPage)await ShownPageAsync()).Content;

            await p_phone.TapAsync("toolbar Order Lunch", "== Lunch Order ==");
            Assert.True(await Phone.CommandAsync("back"));
            // The count rises to 2 on return, so the page's script runs each time it reappears,
            // while the view object below stays the same.
            await Phone.WaitForAsync(s => s.Contains("== News (2) ==") && s.Contains("Gone to order lunch"));
            Assert.Same(view, ((ContentPage)await ShownPageAsync()).Content);

            await Phone.MainThread.InvokeAsync(() => Xamarin.Forms.Application.Current.SendSleep());
            // Sleeping and resuming the app are passed on to the page's scripts, which change the
            // title each time.
            await Phone.WaitForAsync(s => s.Contains("== News (asleep) =="));
            await Phone.MainThread.InvokeAsync(() => Xamarin.Forms.Application.Current.SendResume());
            await Phone.WaitForAsync(s => s.Contains("== News (awake) ==") && s.Contains("Gone to order lunch"));

            // A new source for the included view is loaded in its place.
            await Phone.MainThread.InvokeAsync(() => Xamarin.Forms.Form.GetChildren<DynamicContentView>(Screen.CurrentPage(Application.Current)).Single().Source = "GetView?id=news");
            // Split gives three parts only when "School News" appears twice, once from the old
            // view content and once from the newly loaded one.
            await Phone.WaitForAsync(s => s.Split("School News").Length == 3);

            // The toolbar item's script now calls an undefined function, and the tap below checks
            // that the item still opens its target.
            await Phone.MainThread.InvokeAsync(() => ((ExtendedToolbarItem)((ContentPage)Screen.CurrentPage(Application.Current)).ToolbarItems.Single()).OnClick = "nosuchFunction();");
            await p_phone.TapAsync("toolbar Order Lunch", "== Lunch Order ==");
        }

        [Fact]
        public async Task FormPostsItsFieldsUnlessItsScriptOrTheServerRefuses()
        {
            await OpenGridAsync();
            await p_phone.TapAsync("[Lunch Order]", "[Send]");
            await p_phone.TypeAsync("Student", "Mateo Garcia");
            await p_phone.TypeAsync("Meal", "Pizza");
            // GetValueOrDefault gives 0 if the form has never been posted, so the baseline works
            // on a fresh server.
            var posts = p_phone.Server.Service.Hits.GetValueOrDefault("/api/SubmitForm");
            await p_phone.TapAsync("[Send]", "Please allow the charge first.");
            // The page script refused the send while the switch is off, so no POST reached the
            // server.
            Assert.Equal(posts, p_phone.Server.Service.Hits.GetValueOrDefault("/api/SubmitForm"));

            await p_phone.TapAsync("[switch off]", "[switch on]");
            // The server's answer echoes each posted field as "name: value".
            var answer = await p_phone.TapAsync("[Send]", "Your order is in.");
            Assert.Contains("Student: Mateo Garcia", answer);
            Assert.Contains("Meal: Pizza", answer);

            Assert.True(await Phone.CommandAsync("back"));
            await p_phone.TypeAsync("Student", "");
            // An empty required field is refused with a message instead of being sent.
            await p_phone.TapAsync("[Send]", "Student is required.");

            // A send that fails on its way is told, and the form is ready to send again.
            Assert.True(await Phone.CommandAsync("back"));
            var form = (Xamarin.Forms.Form)await ShownPageAsync();
            var action = form.Action;
            await Phone.MainThread.InvokeAsync(() => form.Action = "NoSuchForm");
            // Pointing the form at an unknown action makes the server answer 404, which is shown
            // in a dialog with an OK button.
            Assert.Contains("404", await p_phone.TapAsync("[Send]", "[OK]"));
            await p_phone.TapAsync("[OK]", "[Send]");
            // After the failed send the form is no longer busy, so it can be sent again.
            Assert.False(form.IsBusy);
            // The real action is put back because the phone and its pages carry into later tests.
            await Phone.MainThread.InvokeAsync(() => form.Action = action);
        }

        [Fact]
        public async Task BrowserShowsItsTitleGoesBackAndForwardAndShares()
        {
            await OpenGridAsync();
            var screen = await p_phone.TapAsync("[Calendar]", "Classes resume on Monday.");
            Assert.Contains("== Calendar ==", screen);
            await p_phone.TapAsync("[Events this month]", "Science night on Thursday.");
            // The Previous and Next image buttons move through the browser's history.
            await p_phone.TapAsync("[image Previous.png]", "Classes resume on Monday.");
            screen = await p_phone.TapAsync("[image Next.png]", "Science night on Thursday.");
            // The page's address is read from the screen line "(web page ...)" by trimming that
            // prefix and the closing parenthesis.
            var url = screen.Split('\n').First(l => l.Contains("(web page ")).Trim().Substring("(web page ".Length).TrimEnd(')');
            Assert.EndsWith("/web/events", url);

            // Each share option hands the page address to the phone: an email with an empty
            // subject and the address as body, a copy, or an open in the browser.
            foreach (var (button, printed) in new[] { ("[Email link]", "subject: \n" + url), ("[Copy link]", "[phone copies] " + url), ("[Open in browser]", "[phone opens] " + url) })
            {
                await p_phone.TapAsync("toolbar Share.png", button);
                await p_phone.TapAsync(button, "== Calendar ==");
                await Phone.WaitForAsync(_ => p_phone.Printed(printed));
            }
            Assert.True(await Phone.CommandAsync("back"));
            // Back inside the browser returns to the first calendar page before leaving for the
            // grid.
            await Phone.WaitForAsync(s => s.Contains("== Calendar ==") && s.Contains("Classes resume on Monday."));
            await BackToGridAsync();
        }

        [Fact]
        public async Task MapPinsAPlaceOrAGeocodedAddressAndShares()
        {
            await OpenGridAsync();
            // This place's pin shows its address and the coordinates that go with it.
            var screen = await p_phone.TapAsync("[Main Office]", "pin Main Office | 100 Congress Ave, Austin, TX (30.265, -97.7437)");
            Assert.Contains("== Main Office ==", screen);
            await BackToGridAsync();

            // For the stadium the coordinates shown come from geocoding its address.
            await p_phone.TapAsync("[Stadium]", "pin Stadium | 1500 Marilla St, Dallas, TX (32.7767, -96.797)");
            await p_phone.TapAsync("toolbar Share.png", "[Copy Address]");
            await p_phone.TapAsync("[Copy Address]", "pin Stadium");
            await Phone.WaitForAsync(_ => p_phone.Printed("[phone copies] 1500 Marilla St, Dallas, TX"));
            await p_phone.TapAsync("toolbar Share.png", "[Open in Maps]");
            await p_phone.TapAsync("[Open in Maps]", "pin Stadium");
            // The maps link queries by address, with spaces encoded as '+'.
            await Phone.WaitForAsync(_ => p_phone.Printed("[phone opens] geo:0,0?q=1500+Marilla+St"));
            await BackToGridAsync();

            // On a phone set to German the place's coordinates still read and share as given.
            var culture = Phone.MainThread.Culture;
            Phone.MainThread.Culture = new CultureInfo("de-DE");
            try
            {
                // Only the text up to "(30" is awaited, so the match does not depend on how the
                // rest of the coordinates are printed.
                await p_phone.TapAsync("[Main Office]", "pin Main Office | 100 Congress Ave, Austin, TX (30");
                await p_phone.TapAsync("toolbar Share.png", "[Open in Maps]");
                await p_phone.TapAsync("[Open in Maps]", "pin Main Office");
                // Commas are encoded as "%2c" and the coordinates keep '.' as their decimal mark
                // despite the German culture.
                await Phone.WaitForAsync(_ => p_phone.Printed("[phone opens] geo:0,0?q=100+Congress+Ave%2c+Austin%2c+TX(30.265%2c-97.7437)"));
            }
            finally
            {
                // The culture is restored even if an assertion fails, since the main thread is
                // shared with later tests.
                Phone.MainThread.Culture = culture;
            }
        }

        [Fact]
        public void GridOptionsSplitIconsIntoPagesOfRowsAndColumns()
        {
            var options = new GridOptions { Spacing = 10, Padding = 10, Items = Enumerable.Range(1, 10).Select(i => new GridIcon { Name = "Icon " + i }).ToList() };

            // A 220 by 240 area with spacing and padding of 10 takes two rows of two icons, four
            // per page.
            var pages = options.GetChildren(220, 240).ToList();

            // Ten icons at four per page give pages of 4, 4 and 2.
            Assert.Equal(new[] { 4, 4, 2 }, pages.Select(p => p.Icons.Count));
            Assert.Equal((2, 2), (pages[0].Rows, pages[0].Columns));
            // The tenth icon is the second one on the third page.
            Assert.Equal("Icon 10", pages[2].Icons[1].Name);
        }

        [Fact]
        public async Task ScriptTimersRunOnceOrUntilCleared()
        {
            // The context has no API client, which is enough for running scripts.
            var scripting = new Context(null, "", null).Scripting;
            // The script runs on the main thread; the timeout adds one to once, and the interval
            // clears itself on its third tick.
            await Phone.MainThread.InvokeAsync(() => scripting.ExecuteScript(
                "var once = 0, ticks = 0; setTimeout(function () { once++; }, 10);" +
                "var id = setInterval(function () { if (++ticks == 3) clearInterval(id); }, 10);", null, null));

            // Half a second leaves ample time for the 10 ms timers to fire.
            await Task.Delay(500);

            // "1 3" shows the timeout ran only once and the interval stopped after three ticks.
            Assert.Equal("1 3", await p_phone.OnMainThreadAsync(() => scripting.EvaluateScript("once + ' ' + ticks", null, null)));
        }

        [Fact]
        public void BoundValuesAreConvertedToTheirPropertysType()
        {
            var item = new BoundDataItem(new Context(p_phone.Server.NewClient(), "", null));
            // Each binding name is tied to a property, and that property's type decides how a
            // string assigned to the name is converted.
            item.AddBindingType("color", new MobileUI.BindableProperty(Label.TextColorProperty));
            item.AddBindingType("bold", new MobileUI.BindableProperty(Label.FontAttributesProperty));
            item.AddBindingType("size", new MobileUI.BindableProperty(Label.FontSizeProperty));
            item.AddBindingType("icon", new MobileUI.BindableProperty(Image.SourceProperty));

            item["color"] = "#FF0000";
            item["bold"] = "Bold";
            item["size"] = "12.5";
            item["icon"] = "icons/news";

            // A hex string becomes a Color, a name becomes a FontAttributes value and "12.5"
            // becomes a double.
            Assert.Equal((Color.Red, FontAttributes.Bold, 12.5), ((Color)item["color"], (FontAttributes)item["bold"], (double)item["size"]));
            // A relative image path is resolved against the server's site root and given a scale
            // query.
            Assert.StartsWith(p_phone.Server.SiteRoot + "icons/news?scale=", ((UriImageSource)item["icon"]).Uri.AbsoluteUri);
        }
    }
}
