/*
 * Holds the app's build settings and the helpers that turn them into a configured web API client,
 * a stable device id, a user-agent string and push-notification subscriptions. GetAPIClient
 * records the last client it built. Both that call and setting NotificationToken trigger a
 * subscribe request, which is sent only once a token and a client both exist, so whichever arrives
 * second sends it. A notification request is skipped when its URL equals the last one tried. The
 * device id lives in the keychain, and the user agent is built once and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Xamarin.Forms;
using Galmeza.WebAPIClient;


namespace ParentConnectionMobile
{
    static public class Config
    {
        // Configuration options

        // Required Districts configuration
        // DISTRICT_SITE_ROOT, when set, points the app at another district web service.
        public static readonly string DistrictSiteRoot = Environment.GetEnvironmentVariable("DISTRICT_SITE_ROOT") ?? "https://district.example/api/";
        /// <summary>
        /// This key pair is copied onto every client built by the parameterless GetAPIClient.
        /// </summary>
        public const string PublicAPIKey = "YOUR_PUBLIC_API_KEY";
        public const string PrivateAPIKey = "YOUR_PRIVATE_API_KEY";

        // Required configuration strings
        public const string ProductName = "E-notes for Example School District";
        public const string AndroidLauncherName = "Example School District";

        // Optional
        public const string DownloadUrl = "https://district.example/api/download";

        public const string SupportEmail = "";
        public const string SupportWebsite = "";
        public const string SupportPhone = "";


        // If your app is a district branded app, set this to true
        public static bool IsBrandedDistrictApp = true;
        // You can have multiple districts sharing one built package by setting the next line to true
        public static bool IsMultiDistrictApp = false;

        // Package names
        public const string AndroidAppId = "com.example.district";
        public const string iOSAppId = "com.example.district";

        public const bool IsDevelopment = false;

        public const string UrlScheme = "exampledistrict";
        public const string UrlSchemeHost = "com.example.district";

        public const string HeaderFooterColor = "#000000";
		public const string HeaderTextColor = "#ffffff";

        public const string SplashScreenBackgroundColor = "#FFbc140f";

        public const string HighlightColor = "#bc140f";

        public const string Version = "1.0";
        public const string BaseVersion = "1.6.4";

        /// <summary>
        /// URL of the last notification request tried. It is used to skip an identical repeat,
        /// including after a failed attempt.
        /// </summary>
        static private string p_lastManageUrl = null;
        static string p_notificationToken = null;
        /// <summary>
        /// Replaced by every GetAPIClient call; notification requests use whichever client was
        /// built last.
        /// </summary>
        static APIClient p_lastAPIClient = null;

        static public string NotificationToken
		{
			get {
				return p_notificationToken;
			}
			// Assigning a token immediately tries to subscribe it. If no client has been built
			// yet, nothing is sent until GetAPIClient runs.
			set {
				p_notificationToken = value;
                SendNotificationToken();
			}
		}

		/// <summary>
		/// When set, this is added as the code parameter of later notification requests, which also
		/// makes their URL differ from earlier ones.
		/// </summary>
		static public string OrganizationCode { get; set; }

		static private async void SendNotificationToken()
		{
			await ManageNotificationsAsync("subscribe", p_notificationToken);
		}

		/// <summary>
		/// Unsubscribes the token passed in, not the stored one, and is subject to the same
		/// duplicate-URL check.
		/// </summary>
		static public async void UnregisterNotifications(string notificationToken)
		{
			await ManageNotificationsAsync("unsubscribe", notificationToken);
		}

		/// <summary>
		/// Does nothing without a non-empty token and a client. Example: method subscribe, token
		/// abc and no OrganizationCode give ManageNotifications?appid=&lt;encoded app
		/// id&gt;&amp;dev=false&amp;method=subscribe&amp;token=abc, which is compared after passing
		/// through the client's RelativeUrl.
		/// </summary>
		static private async Task ManageNotificationsAsync(string method, string notificationToken)
		{
			if (!string.IsNullOrEmpty(notificationToken) && p_lastAPIClient != null) {
				string appID = "";
				// dev is not changed anywhere in this method, so every request carries dev=false.
				bool dev = false;

				switch (Device.OS) {
					case TargetPlatform.iOS:
						appID = iOSAppId;
						break;

					case TargetPlatform.Android:
						appID = AndroidAppId;
						break;

					// Platforms other than iOS and Android send the iOS package id.
					default:
						appID = iOSAppId;
						break;
				}

				var sb = new System.Text.StringBuilder();
				sb.Append("ManageNotifications");
				sb.Append("?appid=");
				sb.Append(System.Web.HttpUtility.UrlEncode(appID));

				if (!string.IsNullOrEmpty(OrganizationCode)) {
					sb.Append("&code=");
					sb.Append(System.Web.HttpUtility.UrlEncode(OrganizationCode));
				}

				sb.Append("&dev=");
				if (dev) {
					sb.Append("true");
				} else {
					sb.Append("false");
				}

				sb.Append("&method=");
				sb.Append(System.Web.HttpUtility.UrlEncode(method));
				sb.Append("&token=");
				sb.Append(System.Web.HttpUtility.UrlEncode(notificationToken));

				var url = p_lastAPIClient.RelativeUrl(sb.ToString());
				// The URL is recorded before the request. A repeat call with the same parameters
				// is therefore skipped while the first is still running, and also after it has
				// failed.
				if (!string.Equals(url, p_lastManageUrl)) {
					p_lastManageUrl = url;
					try {
						await p_lastAPIClient.GetAsync(sb.ToString());
					}
					catch {
						// Ignore all errors
					}
				}
			}
		}

        /// <summary>
        /// Uses the configured site root and key pair; the three-argument overload sets everything
        /// else.
        /// </summary>
        static public APIClient GetAPIClient()
        {
            return GetAPIClient(DistrictSiteRoot, PublicAPIKey, PrivateAPIKey);
        }

        /// <summary>
        /// Each call builds a new client with the cache path, user agent, device id and device
        /// language. It then makes that client the one used for notification requests and sends the
        /// current token, if there is one.
        /// </summary>
        static public APIClient GetAPIClient(string url, string publicKey, string privateKey)
        {
            var client = new APIClient(GetCachePath());
            client.PublicKey = publicKey;
            client.PrivateKey = privateKey;
            client.NetworkReachabilityDelegate = IsNetworkReachable;
            client.SiteRootUrl = url;
            client.UserAgent = GetUserAgent();
            client.DeviceId = GetDeviceId();

            var deviceInfo = new DeviceInfo();
            client.Language = deviceInfo.GetLanguage();

            p_lastAPIClient = client;

            SendNotificationToken();

            return client;
        }

        static public string GetCachePath()
        {
            var appPaths = new AppPaths();
            return appPaths.CreatePath(AppPathTypes.Cache);
        }

        static public bool IsNetworkReachable()
        {
            var network = new XLabs.Platform.Services.Network();
            return network.IsReachable();
        }

        /// <summary>
        /// The result is stable once stored. A device id left in the application properties is
        /// moved into the keychain and removed from the properties. Otherwise the keychain value is
        /// returned, and only when neither exists is a new GUID created and stored.
        /// </summary>
        static public string GetDeviceId()
        {
            // Check if we have a stored device id, if not create and save one
            var keychain = new Keychain();
            var accounts = keychain.FindAccountsForService("PersistentStorage");

            if (Application.Current.Properties.ContainsKey("DeviceId"))
            {
                var deviceId = (string)Application.Current.Properties["DeviceId"];
                accounts.SetAccountProperty("DeviceInfo", "DeviceId", deviceId);
                Application.Current.Properties.Remove("DeviceId");
                // Saving is not awaited, so the id is returned before the properties are written.
                Application.Current.SavePropertiesAsync();
                return deviceId;
            }
            else if (accounts.ContainsAccountProperty("DeviceInfo", "DeviceId"))
            {
                return accounts.GetAccountProperty("DeviceInfo", "DeviceId");
            }
            else
            {
                var deviceId = System.Guid.NewGuid().ToString();
                accounts.SetAccountProperty("DeviceInfo", "DeviceId", deviceId);
                return deviceId;
            }
        }

        static string p_userAgent;

        /// <summary>
        /// Built on the first call and cached, so display size and the other values reflect the
        /// device at that moment. The result is a prefix followed by a parenthesized list, such as
        /// (OS=...;Idiom=...;Version=1.0;...;Manufacturer=...;), with one name=value; pair per
        /// non-empty value.
        /// </summary>
        static public string GetUserAgent()
        {
            if (p_userAgent==null)
            {
                var sb = new System.Text.StringBuilder();
                sb.Append("Telranix");
            
                sb.Append(" (");

                AppendValue(sb, "OS", Device.RuntimePlatform);
                AppendValue(sb, "Idiom", Device.Idiom.ToString());

                var appInfo = new AppInfo();
                AppendValue(sb, "Version", Config.Version);
                AppendValue(sb, "BaseVersion", Config.BaseVersion);
                AppendValue(sb, "AppId", appInfo.PackageName);

                var display = new Display();
                AppendValue(sb, "Width", display.ActualWidth.ToString());
                AppendValue(sb, "Height", display.ActualHeight.ToString());
                // Both scales are sent only when they differ; when they are equal, a single Scale
                // entry takes their place.
                if (display.ImageScale != display.DisplayScale) {
                    AppendValue(sb, "ImageScale", display.ImageScale.ToString());
                    AppendValue(sb, "DisplayScale", display.DisplayScale.ToString());
                } else {
                    AppendValue(sb, "Scale", display.DisplayScale.ToString());
                }

                var devInfo = new DeviceInfo();
                AppendValue(sb, "OSVersion", devInfo.GetOSVersion());
                AppendValue(sb, "Device", devInfo.GetDeviceModel());
                AppendValue(sb, "Manufacturer", devInfo.GetManufacturer());
                
                sb.Append(")");

                p_userAgent = sb.ToString() ;
            }
            return p_userAgent;
        }

        /// <summary>
        /// Separator characters (semicolon, equals sign and both parentheses) become spaces, runs
        /// of spaces collapse to one, and the result is trimmed; an empty result is dropped.
        /// Example: Model (A; B) becomes Model A B and is appended as Device=Model A B;.
        /// </summary>
        static void AppendValue(System.Text.StringBuilder sb, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Scrub semicolons from text, and multiple space converted to single space.
                value = value.Replace(";", " ");
                value = value.Replace("=", " ");
                value = value.Replace("(", " ");
                value = value.Replace(")", " ");
                while (value.Contains("  ")) {
                    value = value.Replace("  ", " ");
                }
                value = value.Trim();

                if (!string.IsNullOrEmpty(value)) {
                    // Ignore any empty entries
                    sb.Append(name);
                    sb.Append("=");
                    sb.Append(value);
                    sb.Append(";");
                }
            }
        }
    }
}
