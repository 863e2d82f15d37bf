/*
 * Shows a web page inside the app, with an optional bottom toolbar for back, forward, refresh and
 * stop, and an optional share menu. LoadContextAsync reads the start URL and options from an http,
 * https or "browser:" link and passes them to Load, which builds the layout and wires the web view
 * events. Navigating and Navigated keep p_navigating current. A one-second timer calls
 * RefreshButtons to update the buttons and poll document.title, since the web view raises no title
 * event. The timer stops while the page is hidden, and OnAppearing restarts it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using Xamarin.Forms;
using ParentConnectionMobile.MobileUI;
using ParentConnectionMobile.Pages;
using Galmeza.WebAPIClient.Utilities;

namespace ParentConnectionMobile
{
	public class WebBrowser : ContentPage, INavigationContextPage
	{
        StackLayout p_layout;
        BottomToolbar p_toolbar;
        NavigationPage p_navigationPage;
        ExtendedWebView p_webView;
        BottomToolbarButton p_backButton;
        BottomToolbarButton p_forwardButton;
        BottomToolbarButton p_stopButton;
        BottomToolbarButton p_refreshButton;
        /// <summary>
        /// True between the Navigating and Navigated events; it decides whether refresh or stop is
        /// shown and acts.
        /// </summary>
        bool p_navigating = false;
        /// <summary>
        /// Set when an explicit title is given, which turns off title polling.
        /// </summary>
        bool p_overrideTitle = false;
        bool p_shown = true;
        /// <summary>
        /// Starts true because Load starts the timer. OnAppearing starts a new timer only when this
        /// is false, so two never run together.
        /// </summary>
        bool p_timerRunning = true;
        Jint.Engine p_scriptEngine;
        /// <summary>
        /// Script run after each navigation to a page with the same origin as p_onLoadUrl.
        /// </summary>
        string p_onLoadScript = "";
        string p_onLoadUrl = "";
        string p_lastTitle;

		public bool ShouldCreateNavigationPage()
		{
			return true;
		}

		public async Task LoadContextAsync(Context context)
		{
			// Any other protocol leaves url empty and every option at its default.
			FormsUri formsUri = context.Uri;
            string url = "";
            string title = "";
            bool hideToolbar = false;
            bool disableSharing = false;
            string onLoad = "";

            switch ( formsUri.Protocol )
            {
                case "http://":
                case "https://":
					// Page is already a web resource
					url = formsUri.OriginalString;
					title = "";
					hideToolbar = false;
					disableSharing = false;
					break;
                
				case "browser:":
					// Browser settings are carried in the query string
					url = formsUri.QueryString[ "url" ];
					title = formsUri.QueryString[ "title" ];
					hideToolbar = TryConvert.GetBoolean ( formsUri.QueryString[ "hideToolbar" ] ) ;
					disableSharing = TryConvert.GetBoolean ( formsUri.QueryString[ "disableSharing" ] );
                    onLoad = TryConvert.GetString(formsUri.QueryString["onLoad"]);
					break;
            }

			Load(context.NavigationPage, url, title, hideToolbar, disableSharing, onLoad);

			// Completes at once; the await only satisfies the Task signature.
			await Task.FromResult(0);
		}

        public void Load(NavigationPage navigationPage, string url, string title, bool hideToolbar, bool disableSharing, string onLoadScript)
        {
            // A blank or whitespace title leaves the document's own title in charge.
            if ( !string.IsNullOrWhiteSpace ( title ) )
            {
				this.Title = title;
				p_overrideTitle = true;
            }

            p_onLoadScript = onLoadScript;
            p_onLoadUrl = url;
            p_navigationPage = navigationPage;
            p_layout = new StackLayout();
            p_layout.Orientation = StackOrientation.Vertical;
            p_layout.VerticalOptions = LayoutOptions.FillAndExpand;
            p_layout.Spacing = 0;
            p_layout.Padding = new Thickness(0);

            p_webView = new ExtendedWebView();
            p_webView.HorizontalOptions = LayoutOptions.FillAndExpand;
            p_webView.VerticalOptions = LayoutOptions.FillAndExpand;
            p_layout.Children.Add(p_webView);

            // Without a toolbar, p_toolbar stays null and the button fields stay unset;
            // RefreshButtons checks p_toolbar before touching them.
            if ( !hideToolbar )
            {
				p_toolbar = new BottomToolbar(p_navigationPage.BarTextColor, p_navigationPage.BarBackgroundColor);
                p_layout.Children.Add ( p_toolbar ) ;

				p_backButton = p_toolbar.AddButton("Previous.png");
				p_forwardButton = p_toolbar.AddButton("Next.png");
                p_toolbar.AddSpacer();
				p_refreshButton = p_toolbar.AddButton("Refresh.png");
				p_stopButton = p_toolbar.AddButton("Stop.png");

				p_backButton.Clicked += () =>
				{
					if ( p_webView.CanGoBack )
						p_webView.GoBack();
				};
				p_forwardButton.Clicked += () =>
				{
					if ( p_webView.CanGoForward )
						p_webView.GoForward();
				};
				p_refreshButton.Clicked += () =>
				{
					// Refresh does nothing while a navigation is in progress; the stop button
					// covers that state.
					if (!p_navigating)
					{
						// Reload from cache
						p_webView.Eval ( "window.location.reload(true);" );
					}
				};
				p_stopButton.Clicked += () =>
				{
					if (p_navigating)
					{
						// Stop all network access
						p_webView.Eval ( "window.stop();" );
					}
				};
            }

            if ( !disableSharing )
			{
				ToolbarItems.Add(new ToolbarItem("", "Share.png", () =>
				{
					try
					{
						// Detect Google redirect
						string googleUrl = p_webView.GetUrl();
						// Google Docs redirect URLs are unwrapped to the target they carry before
						// sharing. An empty URL shares nothing.
						if (!string.IsNullOrEmpty(googleUrl))
						{
							string remainingUrl = null;
							if (ExtendedWebView.DecodeGoogleDocsUrl(googleUrl, ref remainingUrl))
								googleUrl = remainingUrl;

							ShareLink(googleUrl);
						}
					}
					catch
					{
					}
				}));
			}

			// Load the web view
			p_webView.Source = url;

			// Handle navigating / navigated events
			p_webView.Navigating += (sender, e) =>
			{
				p_navigating = true;
				IsBusy = true;
                RefreshButtons();
			};
			p_webView.Navigated += (sender, e) =>
			{
				p_navigating = false;
				IsBusy = false;

                // Runs the onLoad script after each completed navigation, but only when the page
                // shares scheme, host and port with the start URL.
                if (!String.IsNullOrWhiteSpace(p_onLoadScript) && IsOnLoadOrigin(p_webView.GetUrl()))
                    p_webView.Eval(p_onLoadScript);

                RefreshButtons();
            };

            // Detect changes in the page title using a timer since WebView doesn't provide any events for it
            Device.StartTimer(new TimeSpan(0, 0, 1), TimerElapsed);

            // Use the layout as the page contents
            Content = p_layout;

            // Sets the starting button states before any navigation event arrives.
            RefreshButtons();
        }

        /// <summary>
        /// Compares only scheme, host and port, ignoring case, so paths and queries may differ. If
        /// either URL fails to parse as absolute, the result is false.
        /// </summary>
        bool IsOnLoadOrigin(string pageUrl)
        {
            Uri start, page;
            if (!Uri.TryCreate(p_onLoadUrl, UriKind.Absolute, out start) || !Uri.TryCreate(pageUrl, UriKind.Absolute, out page))
                return false;
            return Uri.Compare(start, page, UriComponents.SchemeAndServer, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// The title timer stops while the page is not shown; OnAppearing starts it again.
        /// </summary>
        bool TimerElapsed()
        {
            try
            {
                // Returning false ends the Device.StartTimer loop; this happens once the page is
                // hidden or RefreshButtons fails.
                p_timerRunning = p_shown && RefreshButtons();
            }
            catch
            {
                p_timerRunning = false;
            }
            return p_timerRunning;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            p_shown = true;
            if (!p_timerRunning)
            {
                p_timerRunning = true;
                Device.StartTimer(new TimeSpan(0, 0, 1), TimerElapsed);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            p_shown = false;
        }

        /// <summary>
        /// Builds the share menu from the platform and device features. iOS offers Safari, plus
        /// Chrome when its scheme can be opened. Android offers one browser entry. Email, text and
        /// copy appear only when supported, and Print is always listed.
        /// </summary>
        void ShareLink(string url)
        {
			var launcher = new Launcher();
			var messaging = new Messaging();
            var pasteboard = new Pasteboard();

            var buttons = new List<string>();
			string title = null;
			string cancel = "Cancel";
			string destructive = null;
            switch (PlatformInfo.OS)
            {
                case RuntimePlatform.iOS:
                    {
                        buttons.Add("Open in Safari");
                        if (launcher.CanOpenURL("googlechrome://"))
                            buttons.Add("Open in Chrome");
                    }
                    break;
                    
                case RuntimePlatform.Android:
                    {
                        buttons.Add("Open in browser");
                    }
                    break;
            }
            if (messaging.CanSendEmail())
                buttons.Add("Email link");
            if (messaging.CanSendText())
                buttons.Add("Text link");
            if (pasteboard.CanSetText())
                buttons.Add("Copy link");
            buttons.Add("Print");

            var actionSheet = new ActionSheet();
            actionSheet.DisplayActionSheet(this, title, cancel, destructive, buttons.ToArray(), (button, index) =>
            {
                try
                {
                    // Actions match on the button label text, so these labels must stay identical
                    // to the ones added above.
                    switch (button)
                    {
                        case "Open in Safari":
                        case "Open in browser":
                            launcher.OpenURL(url);
                            break;

                        case "Open in Chrome":
                            // Chrome is opened by swapping the scheme: https becomes googlechromes
                            // and http becomes googlechrome. Any other scheme opens nothing.
                            var builder = new UriBuilder(new Uri(url));
							if (!string.IsNullOrEmpty(builder.Scheme))
							{
								switch (builder.Scheme.ToLower())
								{
									case "https":
										builder.Scheme = "googlechromes";
										launcher.OpenURL(builder.ToString());
										break;

									case "http":
										builder.Scheme = "googlechrome";
										launcher.OpenURL(builder.ToString());
										break;
								}
							}
							break;

						case "Email link":
							messaging.SendEmail(this, new string[0], "", url, false);
							break;

						case "Text link":
							messaging.SendText(this, new string[0], url);
							break;

						case "Copy link":
						    pasteboard.SetText ( url ) ;
							break;

						case "Print":
							p_webView.Print(Title);
							break;
                    }
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Returns false only on an exception, which stops the title timer. With no toolbar it
        /// changes nothing and returns true, so a page without a toolbar never polls its title.
        /// </summary>
        bool RefreshButtons()
        {
            try
            {
                if (p_toolbar != null)
                {
                    p_backButton.Enabled = p_webView.CanGoBack;
                    p_forwardButton.Enabled = p_webView.CanGoForward;
                    if (p_navigating)
                    {
                        p_stopButton.IsVisible = true;
                        p_refreshButton.IsVisible = false;
                    }
                    else
                    {
                        p_stopButton.IsVisible = false;
                        p_refreshButton.IsVisible = true;
                    }
                    if (!p_overrideTitle)
                        p_webView.EvaluateJavascript("document.title", OnTitleReceived);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        object DecodeJavaScript(string script)
        {
            // Creates the script engine on first use and keeps it for later titles.
            if (p_scriptEngine == null)
                p_scriptEngine = new Jint.Engine();
            return p_scriptEngine.Execute(script).GetCompletionValue().ToObject();
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back button steps back through web history before it leaves the page.
            if (p_webView.CanGoBack)
            {
                p_webView.GoBack();
                return true;
            }
            return base.OnBackButtonPressed();
        }

        void OnTitleReceived(string script, string result)
        {
            string title = "";
            // On Android the result is a script value that DecodeJavaScript evaluates into a
            // string. On other platforms the title stays empty.
            switch (PlatformInfo.OS)
            {
                case RuntimePlatform.iOS:
                    title = result;
                    break;

                case RuntimePlatform.Android:
                    title = (string)DecodeJavaScript(result);
                    break;
            }  
            // Title is assigned only when it changed, so the one-second poll does not rewrite it
            // on every tick.
            if (p_lastTitle != title)
            {
                p_lastTitle = title;
                Title = title;
            }
        }
	}
}
