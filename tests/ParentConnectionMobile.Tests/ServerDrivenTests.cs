/*
 * Opens server-described pages by href through MobileUI.Navigation on the shared phone. It covers
 * a branded start with sign-in and account management, the organization list, settings, PageInfo
 * styling and href routing. OpenAsync replaces the first page with the page for an href, clears
 * saved accounts unless told to keep them and resets Navigation.Navigating, so a flag left set
 * cannot block it. Tests that change portal passwords, portal availability or the main thread's
 * unhandled-exception handler restore them in finally, since later tests in the collection share
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ParentConnectionMobile.MobileUI;
using StandIn.Phone;
using Telranix.Grades;
using Xunit;

namespace ParentConnectionMobile.Tests
{
    /// <summary>
    /// The server-driven starts and routes, opened as App opens them and driven through the phone.
    /// </summary>
    [Collection("Phone")]
    public class ServerDrivenTests
    {
        private readonly PhoneFixture p_phone;
        private Phone Phone => p_phone.Phone;

        public ServerDrivenTests(PhoneFixture phone)
        {
            p_phone = phone;
        }

        /// <summary>Opens an href as the app's first page, with no saved account unless kept.</summary>
        private async Task<string> OpenAsync(string href, string shows, bool keepAccounts = false)
        {
            await p_phone.ShowFirstPageAsync(() =>
            {
                if (!keepAccounts)
                    AccountUtilities.ClearCredentials();
                // The Navigating flag is cleared first, because navigation ignores taps while it
                // is set, as the last test shows.
                MobileUI.Navigation.Navigating = false;
                return MobileUI.Navigation.GetPageAsync(new Context(Config.GetAPIClient(), "", null), href);
            });
            return await Phone.WaitForAsync(s => s.Contains(shows));
        }

        [Fact]
        public async Task BrandedStartSignsInListsStudentsAndManagesAccounts()
        {
            await OpenAsync("branded:GetBrandedGradeInfo", "== E-notes for Riverbend ISD ==");
            // Opening the branded start applies the district's highlight color to AppStyle.
            Assert.Equal("#1f6f3f", AppStyle.HighlightColor);
            await p_phone.TypeAsync("Username", "mgarcia");
            await p_phone.TypeAsync("Password", "Riverbend1!");
            await p_phone.TapAsync("toolbar Sign In", "-- Account: mgarcia --");
            await p_phone.TapAsync("row Garcia, Mateo", "tab Grades (selected)");
            await Phone.WaitForAsync(s => s.Contains("Riverbend Middle School"));
            // Back leaves the student's grades and returns to the account list.
            Assert.True(await Phone.CommandAsync("back"));

            await p_phone.TapAsync("toolbar Settings", "row Manage Account | mgarcia");
            // Settings lists one Manage Account row per saved account, and Add account opens a
            // sign-in form.
            await p_phone.TapAsync("row Add account", "[Username: ]");
            await p_phone.TypeAsync("Username", "jlee");
            await p_phone.TypeAsync("Password", "Lee-2026");
            await p_phone.TapAsync("toolbar Sign In", "row Manage Account | jlee");
            Assert.True(await Phone.CommandAsync("back"));
            // After back, the list shows a section for each of the two accounts.
            await Phone.WaitForAsync(s => s.Contains("-- Account: jlee --") && s.Contains("-- Account: mgarcia --"));

            // The portal refuses mgarcia's saved password: her account is dropped, jlee's still shows.
            var portal = p_phone.Server.Service.Portals["gradespeed/"];
            var printUnhandled = Phone.MainThread.UnhandledException;
            Exception unhandled = null;
            // The handler is swapped so that an exception on the main thread is caught into a
            // variable and not printed; the asserts below require that refusing a password throws
            // nothing unhandled.
            Phone.MainThread.UnhandledException = ex => unhandled = ex;
            try
            {
                portal.ChangePassword("mgarcia", "changed");
                // Keeping the accounts makes the branded start sign in with the saved, now stale,
                // password.
                await OpenAsync("branded:GetBrandedGradeInfo", "-- Account: jlee --", keepAccounts: true);
                Assert.Equal(new[] { "jlee" }, await p_phone.SavedUsernamesAsync());
                Assert.Null(unhandled);

                // With the portal down the error shows, and Try Again loads the students once it is back.
                p_phone.Server.Service.PortalsAvailable = false;
                // With the portals down the start shows Try Again; they are back up before the
                // tap, so the retry loads the remaining account.
                await OpenAsync("branded:GetBrandedGradeInfo", "[Try Again]", keepAccounts: true);
                p_phone.Server.Service.PortalsAvailable = true;
                await p_phone.TapAsync("[Try Again]", "-- Account: jlee --");

                // When the last account is refused too, the sign-in shows.
                portal.ChangePassword("jlee", "changed");
                // When no saved account is accepted, the start falls back to the sign-in form and
                // nothing stays saved.
                await OpenAsync("branded:GetBrandedGradeInfo", "[Username: ]", keepAccounts: true);
                Assert.Empty(await p_phone.SavedUsernamesAsync());
                Assert.Null(unhandled);
            }
            finally
            {
                portal.ChangePassword("mgarcia", "Riverbend1!");
                portal.ChangePassword("jlee", "Lee-2026");
                p_phone.Server.Service.PortalsAvailable = true;
                Phone.MainThread.UnhandledException = printUnhandled;
            }
        }

        [Fact]
        public async Task OrganizationListOpensTheChosenOrganization()
        {
            var screen = await OpenAsync("organizations:", "row Lone Pine Academy");
            Assert.Contains("row Riverbend ISD", screen);
            await p_phone.TypeAsync("search ", "cedar");
            await Phone.WaitForAsync(s => !s.Contains("row Lone Pine Academy"));
            // Choosing an organization opens its branded page, sets Config.OrganizationCode and
            // colors the navigation bar; back returns to the list with the bar black again.
            await p_phone.TapAsync("row Cedar Hills CISD", "E-notes for Cedar Hills CISD (North)");
            Assert.Equal("CEDAR", Config.OrganizationCode);
            await Phone.WaitForAsync(s => s.Contains("bar #FF6B2D1A"));
            Assert.True(await Phone.CommandAsync("back"));
            await Phone.WaitForAsync(s => s.Contains("row Cedar Hills CISD") && s.Contains("bar #FF000000"));

            await Phone.MainThread.InvokeAsync(() => Config.NotificationToken = "organization-token");
            // A token set after the choice subscribes under the chosen organization's code.
            await Phone.WaitForAsync(_ => p_phone.Server.Service.Subscriptions.ContainsKey("com.example.district|CEDAR|false|organization-token"));

            await OpenAsync("organizations:?code=PINE", "E-notes for Lone Pine Academy");
            // A code in the query opens that organization directly, and an unknown code falls back
            // to the full list.
            await OpenAsync("organizations:?code=NOPE", "row Lone Pine Academy");
        }

        [Fact]
        public async Task SettingsShowsVersionClearsCacheAndEntersCodes()
        {
            var screen = await OpenAsync("settings:", "Version");
            Assert.Contains("1.0", screen);

            var client = await p_phone.OnMainThreadAsync(() => Config.GetAPIClient());
            // A second request for the cached districts leaves the server's count unchanged, so it
            // was served from the cache.
            await client.GetAsync("GetCachedDistricts");
            var hits = p_phone.Server.Service.Hits["/api/GetCachedDistricts"];
            await client.GetAsync("GetCachedDistricts");
            Assert.Equal(hits, p_phone.Server.Service.Hits["/api/GetCachedDistricts"]);
            await p_phone.TapAsync("row Clear Cache", "Version");
            // Clear Cache empties the cache folder, so the next request reaches the server and
            // adds exactly one hit.
            await Phone.WaitForAsync(_ => System.IO.Directory.GetFiles(Config.GetCachePath(), "*", System.IO.SearchOption.AllDirectories).Length == 0);
            await client.GetAsync("GetCachedDistricts");
            Assert.Equal(hits + 1, p_phone.Server.Service.Hits["/api/GetCachedDistricts"]);

            await p_phone.TapAsync("row Enter Code", "== Enter Code ==");
            await p_phone.TypeAsync("answer", "NOPE");
            // An unknown code shows a not-found message, while a known code opens that
            // organization's page.
            await p_phone.TapAsync("[OK]", "The code NOPE was not found.");
            await p_phone.TapAsync("[OK]", "row Enter Code");
            await p_phone.TapAsync("row Enter Code", "== Enter Code ==");
            await p_phone.TypeAsync("answer", "PINE");
            await p_phone.TapAsync("[OK]", "E-notes for Lone Pine Academy");
        }

        [Fact]
        public async Task PageInfoReachesThePageAndItsNavigationBar()
        {
            await Phone.MainThread.InvokeAsync(() =>
            {
                var page = new Xamarin.Forms.ContentPage();
                var context = new Context(Config.GetAPIClient(), "", new Xamarin.Forms.NavigationPage(page)) { Page = page };
                // PageInfo reads the title, colors and back-button setting from JSON;
                // HasBackButton arrives as the string "false".
                new PageInfo(JObject.Parse("{\"Title\":\"Hello\",\"BackgroundColor\":\"#102030\",\"BarBackgroundColor\":\"#405060\",\"HasBackButton\":\"false\"}")).SetPageInfo(context);

                Assert.Equal("Hello", page.Title);
                Assert.Equal(Xamarin.Forms.Color.FromHex("#102030"), page.BackgroundColor);
                // The bar color is applied to the context's NavigationPage, not to the page
                // itself.
                Assert.Equal(Xamarin.Forms.Color.FromHex("#405060"), context.NavigationPage.BarBackgroundColor);
                Assert.False(Xamarin.Forms.NavigationPage.GetHasBackButton(page));
            });
        }

        [Fact]
        public async Task NavigationRoutesHrefsAndIgnoresTapsWhileNavigating()
        {
            // The settings page is opened first, so the screen must still show it after the
            // ignored tap.
            await OpenAsync("settings:", "Version");
            var context = new Context(await p_phone.OnMainThreadAsync(() => Config.GetAPIClient()), "", null);
            await Phone.MainThread.InvokeAsync(async () =>
            {
                context.Page = Xamarin.Forms.Application.Current.MainPage;
                // mailto and tel hrefs go to the phone's mail and dialer, which print what they
                // did, and the page does not change.
                await MobileUI.Navigation.TapNavigateAsync(context, "mailto:office@riverbend.example", "");
                await MobileUI.Navigation.TapNavigateAsync(context, "tel:555-0100", "");
                MobileUI.Navigation.Navigating = true;
                // While Navigating is set, this tap is ignored and no list opens.
                await MobileUI.Navigation.TapNavigateAsync(context, "organizations:", "");
                MobileUI.Navigation.Navigating = false;
            });
            Assert.True(p_phone.Printed("[phone sends e-mail] to: office@riverbend.example"));
            Assert.True(p_phone.Printed("[phone calls] 555-0100"));
            Assert.Contains("Version", await Phone.ReadScreenAsync());

            // With the flag cleared, the same tap opens the organization list.
            await Phone.MainThread.InvokeAsync(() => MobileUI.Navigation.TapNavigateAsync(context, "organizations:", ""));
            await Phone.WaitForAsync(s => s.Contains("row Lone Pine Academy"));
        }
    }
}
