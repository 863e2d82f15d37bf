// Stand-in for the phone's own services that the app fetches through DependencyService: a
// keychain and preferences kept in files of the phone's data folder, folders there, a phone's
// display, device and app facts, and messaging, launcher and pasteboard that print what the phone
// would send, open or copy.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using ParentConnectionMobile;
using Xamarin.Auth;
using Xamarin.Forms;

namespace StandIn.Phone
{
    public class PhoneKeychain : IKeychain
    {
        private readonly AccountStore p_store;

        public PhoneKeychain(string dataFolder)
        {
            p_store = new AccountStore(Path.Combine(dataFolder, "keychain.json"));
        }

        public AccountStore GetAccountStore() => p_store;
    }

    /// <summary>Preferences in memory, written to their file on Commit.</summary>
    public class PhonePreferences : IUserPreferences
    {
        private readonly string p_file;
        private readonly Dictionary<string, string> p_values;

        public PhonePreferences(string dataFolder)
        {
            p_file = Path.Combine(dataFolder, "preferences.json");
            p_values = File.Exists(p_file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(p_file)) : new Dictionary<string, string>();
        }

        public object GetContext() => p_values;

        public string GetValue(object context, string key, string defaultValue) => p_values.TryGetValue(key, out var value) ? value : defaultValue;

        public bool SetValue(object context, string key, string value)
        {
            p_values[key] = value;
            return true;
        }

        public bool DeleteValue(object context, string key) => p_values.Remove(key);

        public bool Commit(object context)
        {
            File.WriteAllText(p_file, JsonSerializer.Serialize(p_values));
            return true;
        }

        public ICollection<string> GetAllKeys(object context) => p_values.Keys.ToList();
    }

    public class PhonePaths : IAppPaths
    {
        private readonly string p_dataFolder;

        public PhonePaths(string dataFolder)
        {
            p_dataFolder = dataFolder;
        }

        public string GetPath(AppPathTypes pathType) => Path.Combine(p_dataFolder, pathType.ToString());
    }

    /// <summary>A 1080 x 1920 phone screen at three pixels a point, held upright.</summary>
    public class PhoneDisplay : IDisplay
    {
        /// <summary>
        /// Every size is fixed, so the screen never turns or changes size.
        /// </summary>
        public double ActualWidth => 1080;
        public double ActualHeight => 1920;
        public double ScaledWidth => 360;
        public double ScaledHeight => 640;
        public double DisplayScale => 3;
        public double ImageScale => 3;
        public double StatusBarHeight => 24;
        public double NavigationBarHeight => 56;
        public DisplayOrientation Orientation => DisplayOrientation.Portrait;
    }

    public class PhoneDeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// Each answer is fixed, where a phone reports its own system version, model, maker and
        /// language; IsSimulator answers true whatever machine runs it.
        /// </summary>
        public string GetOSVersion() => "13";
        public string GetDeviceModel() => "Phone stand-in";
        public string GetManufacturer() => "Stand-in";
        public string GetLanguage() => "en-US";
        public bool IsSimulator() => true;
    }

    public class PhoneAppInfo : IAppInfo
    {
        private int p_badgeNumber;

        public string GetPackageName() => Config.AndroidAppId;
        public string GetVersion() => Config.Version;
        public string GetBuild() => "1";
        public int GetBadgeNumber() => p_badgeNumber;
        public void SetBadgeNumber(int badgeNumber) => p_badgeNumber = badgeNumber;
    }

    public class PhoneMessaging : IMessaging
    {
        /// <summary>
        /// Each check answers true whatever the device could do, and the sends and the call below
        /// only print what a phone would hand to its mail, messaging or phone app.
        /// </summary>
        public bool CanSendEmail() => true;
        public bool CanSendText() => true;
        public bool CanMakeCall() => true;

        public void SendEmail(Page page, string[] recipients, string subject, string body, bool isHtml, bool animated)
        {
            Phone.Print("[phone sends e-mail] to: " + string.Join(", ", recipients ?? new string[0]) + "\nsubject: " + subject + "\n" + body);
        }

        public void SendText(Page page, string[] recipients, string body, bool animated)
        {
            Phone.Print("[phone sends text] to: " + string.Join(", ", recipients ?? new string[0]) + "\n" + body);
        }

        public void MakeCall(string phoneNumber) => Phone.Print("[phone calls] " + phoneNumber);
    }

    public class PhoneLauncher : ILauncher
    {
        public bool CanOpenURL(string url) => Uri.IsWellFormedUriString(url, UriKind.Absolute);

        public bool OpenURL(string url)
        {
            Phone.Print("[phone opens] " + url);
            return true;
        }

        public bool CanOpenAppId(string appId) => false;

        public bool OpenAppId(string appId) => false;
    }

    public class PhonePasteboard : IPasteboard
    {
        public bool SetText(string text)
        {
            Phone.Print("[phone copies] " + text);
            return true;
        }
    }
}
