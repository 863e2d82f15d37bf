/*
 * Hosts the one running app for every test in the "Phone" collection and gives those tests taps,
 * typing and waits that match screen text. The same file checks the app's start, what survives a
 * restart, the API client's identity and notification subscription. InitializeAsync starts the
 * test server, points DISTRICT_SITE_ROOT at it and hooks the output callback before the phone
 * starts, so the app's first requests and prints are captured. Preferences, credentials and cache
 * for the app all live under one temporary DataFolder, shared by all tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ParentConnectionMobile;
using StandIn.Phone;
using Telranix.Grades;
using Xamarin.Forms;
using Xunit;

namespace ParentConnectionMobile.Tests
{
    /// <summary>
    /// The app started as the phone stand-in starts it, against the stand-in district service.
    /// Xamarin.Forms keeps one platform and one application per process, so there is one phone.
    /// </summary>
    public sealed class PhoneFixture : IAsyncLifetime
    {
        /// <summary>
        /// Not usable until InitializeAsync has awaited its own initialization.
        /// </summary>
        public StandInServer Server { get; } = new StandInServer();
        public Phone Phone { get; private set; }
        /// <summary>
        /// The folder name carries a new GUID written as 32 hex digits, so each run gets fresh app
        /// data.
        /// </summary>
        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "pcm-phone-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The first entry is the type name of the app's first main page; every later entry is a
        /// full screen text from ScreenChanged.
        /// </summary>
        public List<string> Screens { get; } = new List<string>();
        public List<string> Outputs { get; } = new List<string>();

        public async Task InitializeAsync()
        {
            await Server.InitializeAsync();
            Environment.SetEnvironmentVariable("DISTRICT_SITE_ROOT", Server.SiteRoot);
            // Output is set before the phone starts so that nothing printed during start is lost;
            // the lock guards against tests reading the list while it is added to.
            Phone.Output = text => { lock (Outputs) Outputs.Add(text); };
            Phone = await Phone.StartAsync(new PhoneOptions { DataFolder = DataFolder }, () =>
            {
                var app = new App();
                // This runs while the app is being built, before ScreenChanged is hooked, which is
                // why Screens[0] is a page type name and not screen text.
                Screens.Add(app.MainPage.GetType().Name);
                return app;
            });
            Phone.ScreenChanged = screen => { lock (Screens) Screens.Add(screen); };
            // Tests start only once the sign-in form has appeared, so the app has settled first.
            await Phone.WaitForAsync(s => s.Contains("[Username: ]"));
        }

        public Task DisposeAsync()
        {
            // The main thread is stopped before the server goes away, so the app makes no requests
            // to a server that has been disposed.
            Phone.MainThread.Stop();
            return Server.DisposeAsync();
        }

        /// <summary>
        /// Puts a new first page in place, as the app's start does, after clearing what earlier
        /// tests left open (dialogs, modal pages).
        /// </summary>
        public Task ShowFirstPageAsync(Func<Task<Xamarin.Forms.Page>> build)
        {
            return Phone.MainThread.InvokeAsync(async () =>
            {
                Phone.Screen.Dialog = null;
                var app = Xamarin.Forms.Application.Current;
                // Modal pages are popped one at a time until the stack is empty, so a page opened
                // by an earlier test cannot cover the new one.
                while (app.MainPage.Navigation.ModalStack.Count > 0)
                    await app.MainPage.Navigation.PopModalAsync();
                // A LoadingPage shows while build runs, and the built page then goes through
                // App.ReplaceMainPage; all of it runs on the main thread.
                app.MainPage = new LoadingPage();
                App.ReplaceMainPage(await build());
            });
        }

        /// <summary>Touches the numbered element showing the text, then waits for the screen to show another.</summary>
        public async Task<string> TapAsync(string element, string shows)
        {
            // Elements appear as numbered lines such as "4) row Clear Cache", so matching ") "
            // before the element picks a numbered line, and the command becomes "tap 4".
            await CommandAsync(") " + element, "tap ", "");
            return await Phone.WaitForAsync(s => s.Contains(shows));
        }

        /// <summary>Types into the field with that placeholder.</summary>
        public Task TypeAsync(string field, string text)
        {
            // Fields appear as "[placeholder: value]", which gives a command like "type 3 text".
            return CommandAsync("[" + field + ":", "type ", " " + text);
        }

        /// <summary>Runs the command on the numbered line showing the text, once the screen holds still.</summary>
        private async Task CommandAsync(string shows, string command, string rest)
        {
            for (int tries = 0; ; tries++)
            {
                // Takes the first line of the screen that contains the text and, from it, the
                // number before ')'.
                var line = (await Phone.WaitForAsync(s => s.Contains(shows))).Split('\n').First(l => l.Contains(shows));
                // The phone can refuse when the screen changes between reading it and the command,
                // so the command is retried every 100 ms; on the 21st refusal, about two seconds
                // in, the assertion fails.
                if (await Phone.CommandAsync(command + line.Trim().Split(')')[0] + rest))
                    return;
                Assert.True(tries < 20, "Nothing to " + command + "at " + shows);
                await Task.Delay(100);
            }
        }

        /// <summary>Whether the phone printed the text (what it sent, opened or copied).</summary>
        public bool Printed(string text)
        {
            lock (Outputs)
                return Outputs.Any(o => o.Contains(text));
        }

        /// <summary>The usernames of the accounts the app has saved, read as the app reads them.</summary>
        public async Task<string[]> SavedUsernamesAsync()
        {
            var districts = new Districts();
            await districts.LoadDistrictsAsync(Server.NewClient());
            // Credentials are loaded on the main thread against freshly loaded districts, just as
            // the app loads them.
            return (await OnMainThreadAsync(() => AccountUtilities.LoadCredentials(districts))).Select(c => c.Username).ToArray();
        }

        public Task<T> OnMainThreadAsync<T>(Func<T> work)
        {
            T result = default;
            // The work's result is captured in a closure. t.Wait() rethrows a failure in the work,
            // wrapped in an AggregateException, so no default value is returned silently.
            return Phone.MainThread.InvokeAsync(() => { result = work(); }).ContinueWith(t => { t.Wait(); return result; });
        }
    }

    /// <summary>
    /// Ties PhoneFixture to the "Phone" collection: xUnit creates one fixture for the collection
    /// and does not run its tests in parallel with each other.
    /// </summary>
    [CollectionDefinition("Phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }

    [Collection("Phone")]
    public class PhoneTests
    {
        private readonly PhoneFixture p_phone;

        public PhoneTests(PhoneFixture phone)
        {
            p_phone = phone;
        }

        [Fact]
        public async Task StartShowsTheLoadingPageThenSignIn()
        {
            Assert.Equal("LogoLoadingPage", p_phone.Screens[0]);
            // Some screen recorded since start must have shown both sign-in fields.
            Assert.Contains(p_phone.Screens, s => s.Contains("[Username: ]") && s.Contains("[Password: ]"));
        }

        [Fact]
        public async Task DeviceIdPreferencesAndAccountsSurviveARestart()
        {
            var districts = new Districts();
            await districts.LoadDistrictsAsync(p_phone.Server.NewClient());
            // The device id and the saved account are produced on the main thread, before the
            // restart.
            var (deviceId, saved) = await p_phone.OnMainThreadAsync(() =>
            {
                UserPrefs.SetValue("LastUserId", "someone");
                var credentials = new LoginCredentialsCollection(districts);
                credentials.Add(new LoginCredentials(credentials, districts[0].Urls[0], "mgarcia", "Riverbend1!", "", ""));
                AccountUtilities.SaveCredentials(credentials);
                return (Config.GetDeviceId(), credentials[0].UserId);
            });

            // Registering services again over the same data folder acts as a restart; the values
            // below are read back through the new services.
            Phone.RegisterServices(p_phone.DataFolder);
            var (deviceIdAfter, lastUser, loaded) = await p_phone.OnMainThreadAsync(() =>
                (Config.GetDeviceId(), UserPrefs.GetValue("LastUserId"), AccountUtilities.LoadCredentials(districts)));

            Assert.Equal(deviceId, deviceIdAfter);
            Assert.Equal("someone", lastUser);
            Assert.Equal(saved, loaded.Single().UserId);
            Assert.Equal("Riverbend1!", loaded.Single().Password);
        }

        [Fact]
        public async Task APIClientCarriesTheDeviceAndLoadsDistricts()
        {
            var client = await p_phone.OnMainThreadAsync(() => Config.GetAPIClient());

            // The user agent begins with platform, app and screen details and ends with OS and
            // device details; only the two ends are checked.
            Assert.StartsWith("Telranix (OS=Android;Idiom=Phone;Version=1.0;BaseVersion=1.6.4;AppId=com.example.district;Width=1080;Height=1920;Scale=3;", client.UserAgent);
            Assert.EndsWith("OSVersion=13;Device=Phone stand-in;Manufacturer=Stand-in;)", client.UserAgent);
            Assert.Equal("en-US", client.Language);
            var districts = new Districts();
            await districts.LoadDistrictsAsync(client);
            // The test server lists three districts.
            Assert.Equal(3, districts.Count);
        }

        [Fact]
        public async Task NotificationTokenSubscribesOnce()
        {
            // The client is created first so that the request count taken next is a baseline for
            // the token change alone.
            await p_phone.OnMainThreadAsync(() => Config.GetAPIClient());
            var before = p_phone.Server.Service.Hits.GetValueOrDefault("/api/ManageNotifications");

            await p_phone.OnMainThreadAsync(() => Config.NotificationToken = "token-1");
            // Setting the same token twice should post one subscription; the delay gives the
            // asynchronous post time to reach the server.
            await p_phone.OnMainThreadAsync(() => Config.NotificationToken = "token-1");
            await Task.Delay(500);

            Assert.Equal(before + 1, p_phone.Server.Service.Hits.GetValueOrDefault("/api/ManageNotifications"));
            // The subscription key joins the app id, the organization code, a flag and the token
            // with '|'.
            Assert.Contains("com.example.district|" + Config.OrganizationCode + "|false|token-1", p_phone.Server.Service.Subscriptions.Keys);
        }
    }
}
