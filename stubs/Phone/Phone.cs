// The phone stand-in as one object: it installs the platform services and the phone's services,
// starts the app on the main thread, shows each new page (sending it Appearing, as a platform
// does) and takes typed commands.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ParentConnectionMobile;
using Plugin.Geolocator;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Maps = Xamarin.Forms.Maps;

namespace StandIn.Phone
{
    public class PhoneOptions
    {
        /// <summary>The phone's data folder: keychain, preferences, app folders, the app's personal folder, contacts.json.</summary>
        public string DataFolder { get; set; } = "phone-data";
        /// <summary>Where the phone is; null when it has no fix.</summary>
        public (double Latitude, double Longitude)? Location { get; set; }
    }

    public class Phone
    {
        private static readonly object OutputLock = new object();
        private Page p_shownPage;
        private string p_shownScreen;

        /// <summary>Where the phone writes its screen and what it sends; the console by default.</summary>
        public static Action<string> Output { get; set; } = Console.WriteLine;

        public MainThread MainThread { get; } = new MainThread();
        public Screen Screen { get; } = new Screen();
        public Application App { get; private set; }

        /// <summary>Called with the screen each time it changes.</summary>
        public Action<string> ScreenChanged { get; set; }

        public static void Print(string text)
        {
            lock (OutputLock)
                Output(text);
        }

        public static async Task<Phone> StartAsync(PhoneOptions options, Func<Application> createApp)
        {
            var phone = new Phone();
            var data = Path.GetFullPath(options.DataFolder);
            Directory.CreateDirectory(data);
            // As on a phone, the app's personal folder is its own: here Environment.SpecialFolder.Personal is read from XDG_DOCUMENTS_DIR.
            Directory.CreateDirectory(Path.Combine(data, "Personal"));
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(data, "Personal"));

            Device.PlatformServices = new PhonePlatformServices(phone.MainThread, Path.Combine(data, "IsolatedStorage"));
            Device.Info = new PhoneScreen();
            Device.SetIdiom(TargetIdiom.Phone);
            RegisterServices(data);

            CrossGeolocator.Current = new GeolocatorImplementation();
            if (options.Location.HasValue)
                ((GeolocatorImplementation)CrossGeolocator.Current).Position = new Plugin.Geolocator.Abstractions.Position(options.Location.Value.Latitude, options.Location.Value.Longitude);
            var addresses = Path.Combine(AppContext.BaseDirectory, "addresses.json");
            if (File.Exists(addresses))
                Maps.Geocoder.Addresses = JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, double[]>>(File.ReadAllText(addresses))
                    .ToDictionary(a => a.Key, a => new Maps.Position(a.Value[0], a.Value[1]));
            Xamarin.Contacts.AddressBook.ContactsFile = Path.Combine(data, "contacts.json");

            MessagingCenter.Subscribe<Page, AlertArguments>(phone, Page.AlertSignalName, (page, alert) =>
            {
                var dialog = new Dialog { Title = alert.Title, Message = alert.Message, Choose = button => alert.SetResult(button == alert.Accept) };
                dialog.Buttons.AddRange(new[] { alert.Cancel, alert.Accept }.Where(b => b != null));
                phone.Screen.Dialog = dialog;
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(phone, Page.ActionSheetSignalName, (page, sheet) =>
            {
                var dialog = new Dialog { Title = sheet.Title, Choose = sheet.SetResult };
                dialog.Buttons.AddRange(new[] { sheet.Destruction }.Concat(sheet.Buttons ?? new string[0]).Concat(new[] { sheet.Cancel }).Where(b => b != null));
                phone.Screen.Dialog = dialog;
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(phone, Page.PromptSignalName, (page, prompt) =>
            {
                var dialog = new Dialog { Title = prompt.Title, Message = prompt.Message, Choose = button => prompt.SetResult(button == prompt.Accept ? phone.Screen.DialogText : null) };
                dialog.Buttons.AddRange(new[] { prompt.Cancel, prompt.Accept });
                dialog.Typable = true;
                phone.Screen.Dialog = dialog;
            });
            phone.MainThread.Idle = phone.OnIdle;
            await phone.MainThread.InvokeAsync(() =>
            {
                phone.App = createApp();
                phone.App.SendStart();
            });
            return phone;
        }

        /// <summary>
        /// The phone's own services, reading what the data folder holds, as at each start of the app.
        /// </summary>
        public static void RegisterServices(string data)
        {
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new PhoneSystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PhoneProperties(Path.Combine(data, "properties.json")));
            DependencyService.RegisterSingleton<IKeychain>(new PhoneKeychain(data));
            DependencyService.RegisterSingleton<IUserPreferences>(new PhonePreferences(data));
            DependencyService.RegisterSingleton<IAppPaths>(new PhonePaths(data));
            DependencyService.Register<IDisplay, PhoneDisplay>();
            DependencyService.RegisterSingleton<IDeviceInfo>(new PhoneDeviceInfo());
            DependencyService.RegisterSingleton<IAppInfo>(new PhoneAppInfo());
            DependencyService.RegisterSingleton<IMessaging>(new PhoneMessaging());
            DependencyService.RegisterSingleton<ILauncher>(new PhoneLauncher());
            DependencyService.RegisterSingleton<IPasteboard>(new PhonePasteboard());
        }

        /// <summary>
        /// After each run of work: the pages on screen are live (as their renderers would make them), a
        /// page that came on screen appears, and a changed screen is shown.
        /// </summary>
        private void OnIdle()
        {
            if (App?.MainPage == null)
                return;
            var page = Screen.CurrentPage(App);
            foreach (var shown in Screen.Containers(App).Append(page))
                shown.IsPlatformEnabled = true;
            if (page != p_shownPage)
            {
                p_shownPage?.SendDisappearing();
                p_shownPage = page;
                App.MainPage.SendAppearing();
                page?.SendAppearing();
            }
            var screen = Screen.Render(App);
            if (screen != p_shownScreen)
            {
                p_shownScreen = screen;
                ScreenChanged?.Invoke(screen);
            }
        }

        /// <summary>The screen as it is now.</summary>
        public Task<string> ReadScreenAsync()
        {
            string screen = null;
            return MainThread.InvokeAsync(() => screen = Screen.Render(App)).ContinueWith(_ => screen);
        }

        /// <summary>Waits until the screen shows what the test looks for, or the time is up.</summary>
        public async Task<string> WaitForAsync(Func<string, bool> shows, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            string screen;
            while (!shows(screen = await ReadScreenAsync()))
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("The screen never showed it:\n" + screen);
                await Task.Delay(50);
            }
            return screen;
        }

        /// <summary>
        /// Runs one typed command: "N" or "tap N", "type N text", "back", "menu". False when it
        /// named nothing on the screen.
        /// </summary>
        public Task<bool> CommandAsync(string command)
        {
            var words = (command ?? "").Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            bool result = false;
            return MainThread.InvokeAsync(async () =>
            {
                Screen.Render(App);
                if (words.Length == 1 && int.TryParse(words[0], out var n) || words.Length == 2 && words[0] == "tap" && int.TryParse(words[1], out n))
                    result = await Screen.TapAsync(n);
                else if (words.Length >= 2 && words[0] == "type" && int.TryParse(words[1], out n))
                    result = Screen.Type(n, words.Length == 3 ? words[2] : "");
                else if (words.Length == 1 && words[0] == "back")
                    result = await Screen.BackAsync(App);
                else if (words.Length == 1 && words[0] == "menu")
                    result = Screen.ToggleMenu(App);
            }).ContinueWith(t => { t.Wait(); return result; });
        }
    }

    /// <summary>The screen size Forms asks the device for.</summary>
    public class PhoneScreen : Xamarin.Forms.Internals.DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }
}
