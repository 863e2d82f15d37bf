using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using ParentConnectionMobile.MobileUI;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Net.Security;
using Xamarin.Forms.Xaml;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Galmeza.WebAPIClient;
using System.Net.Http;
using BindableProperty = Xamarin.Forms.BindableProperty;

namespace ParentConnectionMobile
{
    /// <summary>
    /// Dynamic content view.
    /// </summary>
    public class DynamicContentView : ContentView, IReceivesContext
    {
        private Context p_context;
        private bool contentLoaded = false;

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>The source.</value>
        public string Source
        {
            get { return (string) GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the on content loaded script.
        /// </summary>
        /// <value>The on content loaded script.</value>
        public string OnContentLoadedScript
        {
            get { return (string)GetValue(OnContentLoadedScriptProperty); }
            set { SetValue(OnContentLoadedScriptProperty, value); }
        }

        /// <summary>
        /// Sets the context.
        /// </summary>
        /// <param name="context">Context.</param>
        public void SetContext(Context context)
        {

        }


        /// <summary>
        /// Sets the context as an asynchronous operation.
        /// </summary>
        /// <returns>A Task.</returns>
        /// <param name="context">Context.</param>
        public async Task SetContextAsync(Context context)
        {
            p_context = context;
            await LoadContentAsync(context, Source);
        }


        /// <summary>
        /// Called when a property has changed.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == SourceProperty.PropertyName)
            {
                // A new source is loaded even after an earlier one was. Until a context arrives,
                // this call finds context null and clears Content; SetContextAsync then loads the
                // current Source.
                contentLoaded = false;
                LoadContent(p_context, Source);
            }
        }


        /// <summary>
        /// Runs a script.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="script">Script.</param>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected void RunScript(Context context, string script, object sender, object e)
        {
            // Errors are swallowed so that a failing script never escapes into property-change or
            // loading code.
            try
            {
                if (context != null && !String.IsNullOrEmpty(script))
                {
                    context.Scripting.ExecuteScript(script, sender, e);
                }
            }
            catch
            {
                
            }
        }


        /// <summary>
        /// Loads the content.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="source">Source.</param>
        private async void LoadContent(Context context, string source)
        {
            await LoadContentAsync(context, source);
        }

        /// <summary>
        /// Loads the content as an asynchronous operation.
        /// </summary>
        /// <returns>The content async.</returns>
        /// <param name="context">Context.</param>
        /// <param name="source">Source.</param>
        private async Task LoadContentAsync(Context context, string source)
        {
            // Loads each source once: contentLoaded is reset only by a Source change, so setting
            // the context again keeps the loaded content. Content is cleared only while nothing is
            // loaded.
            if ((context != null) && (!String.IsNullOrEmpty(source)) && (!contentLoaded))
            {
                // A failed fetch or build leaves the previous Content and keeps contentLoaded
                // false, so the next call tries again.
                try
                {
                    View view = await PageUtilities.GetViewAsync(context, source);

                    Content = view;
                    contentLoaded = true;

                    // Runs only after Content is set, so the script can reach the new view. Script
                    // errors are swallowed by RunScript.
                    RunScript(p_context, OnContentLoadedScript, this, null);
                }
                catch
                {
                    
                }
            }
            else if (!contentLoaded)
            {
                Content = null;
            }
        }

        /// <summary>
        /// Link the properties.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(string), typeof(DynamicContentView), null);
        /// <summary>
        /// Link the properties.
        /// </summary>
        public static readonly BindableProperty OnContentLoadedScriptProperty = BindableProperty.Create("OnContentLoadedScript", typeof(string), typeof(DynamicContentView), null);

    }


    /// <summary>
    /// Dynamic content page.
    /// </summary>
    public class DynamicContentPage : ExtendedContentPage, IReceivesContext
    {
        private Context p_context;
        private bool contentLoaded = false;
        private string currentCacheKey;

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>The source.</value>
        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the on resume script.
        /// </summary>
        /// <value>The on resume script.</value>
        public string OnResumeScript
        {
            get { return (string)GetValue(OnResumeScriptProperty); }
            set { SetValue(OnResumeScriptProperty, value); }
        }

        /// <summary>
        /// Gets or sets the on sleep script.
        /// </summary>
        /// <value>The on sleep script.</value>
        public string OnSleepScript
        {
            get { return (string)GetValue(OnSleepScriptProperty); }
            set { SetValue(OnSleepScriptProperty, value); }
        }

        /// <summary>
        /// Gets or sets the on dispose script.
        /// </summary>
        /// <value>The on dispose script.</value>
        public string OnDisposeScript
        {
            get { return (string)GetValue(OnDisposeScriptProperty); }
            set { SetValue(OnDisposeScriptProperty, value); }
        }


        /// <summary>
        /// Gets or sets the on appearing script.
        /// </summary>
        /// <value>The on appearing script.</value>
        public string OnAppearingScript
        {
            get { return (string)GetValue(OnAppearingScriptProperty); }
            set { SetValue(OnAppearingScriptProperty, value); }
        }

        /// <summary>
        /// Gets or sets the on disappearing script.
        /// </summary>
        /// <value>The on disappearing script.</value>
        public string OnDisappearingScript
        {
            get { return (string)GetValue(OnDisappearingScriptProperty); }
            set { SetValue(OnDisappearingScriptProperty, value); }
        }

        /// <summary>
        /// Gets or sets the on content loaded script.
        /// </summary>
        /// <value>The on content loaded script.</value>
        public string OnContentLoadedScript
        {
            get { return (string)GetValue(OnContentLoadedScriptProperty); }
            set { SetValue(OnContentLoadedScriptProperty, value); }
        }

        /// <summary>
        /// Sets the context.
        /// </summary>
        /// <param name="context">Context.</param>
        public void SetContext(Context context)
        {
            
        }

        /// <summary>
        /// Sets the context as an asynchronous operation.
        /// </summary>
        /// <returns>A Task.</returns>
        /// <param name="context">Context.</param>
        public async Task SetContextAsync(Context context)
        {
            p_context = context;

            string source = Source;

            // Skipped when OnShow has already loaded content for the current showing.
            if ((!contentLoaded) && (!String.IsNullOrEmpty(source)) && (context != null))
            {
                await LoadContentAsync(context, source);
            }
        }


        /// <summary>
        /// Called when resume.
        /// </summary>
        public void OnResume()
        {
            // Reloads if needed before the resume script runs, in the same order as OnAppearing.
            // OnSleep likewise marks content for reload before its script.
            OnShow();

            RunScript(p_context, OnResumeScript, this, null);
        }

        /// <summary>
        /// Called when sleep.
        /// </summary>
        public void OnSleep()
        {
            OnHide();

            RunScript(p_context, OnSleepScript, this, null);
        }

        /// <summary>
        /// Called when dispose.
        /// </summary>
        public void OnDispose()
        {
            // Only runs the script; no page state is changed.
            RunScript(p_context, OnDisposeScript, this, null);
        }



        /// <summary>
        /// Called when appearing.
        /// </summary>
        protected override void OnAppearing()
        {
            // The base call applies the status-bar settings before content loading and the
            // appearing script start.
            base.OnAppearing();

            OnShow();

            RunScript(p_context, OnAppearingScript, this, null);
        }

        /// <summary>
        /// Called when disappearing.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            OnHide();

            RunScript(p_context, OnDisappearingScript, this, null);
        }


        /// <summary>
        /// Called when show.
        /// </summary>
        private void OnShow()
        {
            Context context = p_context;
            string source = Source;

            if ((!contentLoaded) && (!String.IsNullOrEmpty(source)) && (context != null))
            {
                // Not awaited, so the load runs in the background. The appearing or resume script
                // that follows can run before the new content is in place.
                LoadContent(context, source);
            }
        }

        /// <summary>
        /// Called when hide.
        /// </summary>
        private void OnHide()
        {
            
            // Clearing the flag makes the next OnShow or OnResume fetch again. The cache key check
            // in LoadContentAsync then decides whether the view is rebuilt.
            contentLoaded = false;
        }


        /// <summary>
        /// Runs the script.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="script">Script.</param>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected void RunScript(Context context, string script, object sender, object e)
        {
            // Script errors are written to the console and not rethrown, so a failing lifecycle
            // script does not interrupt appearing, disappearing, sleep or resume.
            try
            {
                if (context != null && !String.IsNullOrEmpty(script))
                {
                    context.Scripting.ExecuteScript(script, sender, e);
                }
            }
            catch (Exception error)
            {
                if (error != null)
                {
                    Console.WriteLine("Script Error: " + error.Message);
                }              
            }          
        }

        /// <summary>
        /// Called when a property has changed.
        /// </summary>
        /// <param name="propertyName">Property name.</param>

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // DynamicContentView.SourceProperty is also named Source, so this matches changes to
            // this page's own Source.
            if (propertyName == DynamicContentView.SourceProperty.PropertyName)
            {
                // With no context yet this clears Content; SetContextAsync loads the content once
                // the context is set.
                LoadContent(p_context, Source);
            }
        }


        /// <summary>
        /// Loads the content.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="source">Source.</param>
        private async void LoadContent(Context context, string source)
        {
            await LoadContentAsync(context, source);
        }

        /// <summary>
        /// Loads the content as an asynchronous operation.
        /// </summary>
        /// <returns>A <see cref="T:System.Threading.Tasks.Task"/> representing the asynchronous operation.</returns>
        /// <param name="context">Context.</param>
        /// <param name="source">Source.</param>

        private async Task LoadContentAsync(Context context, string source)
        {
            if ((context != null) && (!String.IsNullOrEmpty(source)))
            {
                // On failure the error is only logged and contentLoaded keeps its previous value,
                // so the earlier view stays on screen.
                try
                {
                    CachedHttpResponse cache = await context.APIClient.GetAsync(source);
                    string cachekey = cache.CacheKey;

                    // A new or empty cache key rebuilds the view. An unchanged key keeps the
                    // current view, so showing the page again after OnHide does not rebuild it
                    // when the response is unchanged.
                    if (String.IsNullOrEmpty(cachekey) || (cachekey != currentCacheKey))
                    {
                        currentCacheKey = cache.CacheKey;

                        View view = await PageUtilities.GetViewAsync(context, cache);

                        Content = view;
                        contentLoaded = true;

                        // The loaded view, not the page, is passed as the script's sender.
                        RunScript(p_context, OnContentLoadedScript, view, null);
                    }
                    
                    // Set on both paths, so an unchanged response still counts as loaded and
                    // OnShow does not fetch again.
                    contentLoaded = true;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: " + e.Message);
                }
            }
            else
            {
                Content = null;
            }
        }

        /// <summary>
        /// Bind the properties.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(string), typeof(DynamicContentPage), null);
        /// <summary>
        /// Bind the OnResumeScriptProperty.
        /// </summary>
        public static readonly BindableProperty OnResumeScriptProperty = BindableProperty.Create("OnResumeScript", typeof(string), typeof(DynamicContentPage), null);
        /// <summary>
        /// Bind the OnSleepScriptProperty.
        /// </summary>
        public static readonly BindableProperty OnSleepScriptProperty = BindableProperty.Create("OnSleepScript", typeof(string), typeof(DynamicContentPage), null);
        /// <summary>
        /// Bind the OnDisposeScriptProperty.
        /// </summary>
        public static readonly BindableProperty OnDisposeScriptProperty = BindableProperty.Create("OnDisposeScript", typeof(string), typeof(DynamicContentPage), null);
        /// <summary>
        /// Bind the OnAppearingScriptProperty.
        /// </summary>
        public static readonly BindableProperty OnAppearingScriptProperty = BindableProperty.Create("OnAppearingScript", typeof(string), typeof(DynamicContentPage), null);
        /// <summary>
        /// Bind the OnDisappearingScriptProperty.
        /// </summary>
        public static readonly BindableProperty OnDisappearingScriptProperty = BindableProperty.Create("OnDisappearingScript", typeof(string), typeof(DynamicContentPage), null);
        /// <summary>
        /// Bind the OnContentLoadedScriptProperty.
        /// </summary>
        public static readonly BindableProperty OnContentLoadedScriptProperty = BindableProperty.Create("OnContentLoadedScript", typeof(string), typeof(DynamicContentPage), null);
    }


    /// <summary>
    /// An extended content page.
    /// </summary>
    public class ExtendedContentPage : ContentPage, IPageOrientation
    {
        /// <summary>
        /// The properties which can be used to link the different properties.
        /// </summary>
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(PageOrientation), typeof(ExtendedContentPage), PageOrientation.Any);
        /// <summary>
        /// The properties which can be used to link the different properties.
        /// </summary>
        public static readonly BindableProperty StatusBarBackgroundColorProperty = BindableProperty.Create("StatusBarBackgroundColor", typeof(Xamarin.Forms.Color), typeof(ExtendedContentPage), Xamarin.Forms.Color.Default);
        /// <summary>
        /// The properties which can be used to link the different properties.
        /// </summary>
        public static readonly BindableProperty StatusBarStyleProperty = BindableProperty.Create("StatusBarStyle", typeof(StatusBarStyle), typeof(ExtendedContentPage), StatusBarStyle.Unknown);


        private StatusBar p_statusBar;
        private bool p_appeared;

        
        /// <summary>
        /// Gets or sets the orientation.
        /// </summary>
        /// <value>The orientation.</value>
        public PageOrientation Orientation
        {
            get { return (PageOrientation) GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the color of the status bar background.
        /// </summary>
        /// <value>The color of the status bar background.</value>
        public Xamarin.Forms.Color StatusBarBackgroundColor
        {
            get { return (Xamarin.Forms.Color)GetValue(StatusBarBackgroundColorProperty); }
            set { SetValue(StatusBarBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the status bar style.
        /// </summary>
        /// <value>The status bar style.</value>
        public StatusBarStyle StatusBarStyle
        {
            get { return (StatusBarStyle) GetValue(StatusBarStyleProperty); }
            set { SetValue(StatusBarStyleProperty, value); }
        }

        /// <summary>
        /// Gets the status bar.
        /// </summary>
        /// <value>The status bar.</value>
        public StatusBar StatusBar
        {
            get
            {
                // Created on first use and kept for the page's lifetime.
                if (p_statusBar == null)
                {
                    p_statusBar = new StatusBar();
                }

                return p_statusBar;
            }
        }

        /// <summary>
        /// Called when appearing.
        /// </summary>
        protected override void OnAppearing()
        {
            // Set before the base call so that status-bar changes made while appearing are applied
            // at once. The two calls below then apply the current values.
            p_appeared = true;
            base.OnAppearing();
            SetStatusBarBackgroundColor();
            SetStatusBarStyle();
        }

        /// <summary>
        /// Called when disappearing.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // While the page is hidden, status-bar property changes are only stored. They are
            // applied on the next OnAppearing.
            p_appeared = false;
        }

        /// <summary>
        /// Called when the back button is pressed.
        /// </summary>
        /// <returns><c>true</c>, if back button pressed was oned, <c>false</c> otherwise.</returns>
        protected override bool OnBackButtonPressed()
        {
            // Without a back button the press is reported as handled, so the hardware back key
            // cannot pop this page.
            if (NavigationPage.GetHasBackButton(this))
            {
                return base.OnBackButtonPressed();
            }

            return true;
        }

        /// <summary>
        /// Called when a property has changed.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (p_appeared)
            {
                if (propertyName == StatusBarBackgroundColorProperty.PropertyName)
                {
                    SetStatusBarBackgroundColor();
                }
                else if (propertyName == StatusBarStyleProperty.PropertyName)
                {
                    SetStatusBarStyle();
                }
            }
        }

        /// <summary>
        /// Sets the color of the status bar background.
        /// </summary>
        protected void SetStatusBarBackgroundColor()
        {
            try
            {
                Xamarin.Forms.Color color = StatusBarBackgroundColor;

                // Color.Default means not set and leaves the status bar as it is. Failures of the
                // platform call are ignored.
                if (color != Xamarin.Forms.Color.Default)
                {
                    StatusBar.SetBackgroundColor(color);
                }
            }
            catch  { }
        }

        /// <summary>
        /// Sets the status bar style.
        /// </summary>
        protected void SetStatusBarStyle()
        {
            try
            {
                ParentConnectionMobile.StatusBarStyle style = StatusBarStyle;

                // Unknown is the property's default and means not set.
                if (style != StatusBarStyle.Unknown)
                {
                    StatusBar.SetStatusBarStyle(style);
                }
            }
            catch { }
        }
    }


    /// <summary>
    /// Fake navigation bar.
    /// </summary>
    public class FakeNavigationBar : ContentView
    {
        private Display display;
        private double lastStatusBarHeight = 0.0;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentConnectionMobile.FakeNavigationBar"/> class.
        /// </summary>
        public FakeNavigationBar()
        {
            display = new Display();
            HeightRequest = display.NavigationBarHeight;

            // On Android the top padding equals the status bar height, so content is drawn below
            // the status bar. Other platforms get no padding.
            if (Device.RuntimePlatform == Device.Android)
            {
                double statusBarHeight = display.StatusBarHeight;
                Padding = new Thickness(0.0, statusBarHeight, 0.0, 0.0);
                lastStatusBarHeight = statusBarHeight;
            }
            else
            {
                Padding = new Thickness(0.0, 0.0, 0.0, 0.0);
            }
        }

        /// <summary>
        /// Raises the measure event.
        /// </summary>
        /// <returns>The measure.</returns>
        /// <param name="widthConstraint">Width constraint.</param>
        /// <param name="heightConstraint">Height constraint.</param>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                double height = display.NavigationBarHeight;
                double statusBarHeight = display.StatusBarHeight;

                // Padding is reassigned only when the status bar height has changed, because a new
                // Padding invalidates layout and this runs on every measure.
                if (statusBarHeight != lastStatusBarHeight)
                {
                    lastStatusBarHeight = statusBarHeight;

                    Padding = new Thickness(0.0, statusBarHeight, 0.0, 0.0);
                }

                // The height is always the navigation bar height, whatever constraint the parent
                // passes; only the width comes from the base measure.
                heightConstraint = height;
                SizeRequest request = base.OnMeasure(widthConstraint, heightConstraint);

                return new SizeRequest(new Size(request.Request.Width, height), new Size(request.Minimum.Width, height));
            }
            else
            {
                return base.OnMeasure(widthConstraint, heightConstraint);
            }
        }
    }


    /// <summary>
    /// Fake status bar.
    /// </summary>
    public class FakeStatusBar : ContentView
    {
        private Display display;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentConnectionMobile.FakeStatusBar"/> class.
        /// </summary>
        public FakeStatusBar()
        {
            display = new Display();

            // Reserves the status bar height only on Android; elsewhere the view collapses to zero
            // height.
            if (Device.RuntimePlatform == Device.Android)
            {
                double statusBarHeight = display.StatusBarHeight;
                HeightRequest = statusBarHeight;
}
            else
            {
                HeightRequest = 0;
            }
        }

        /// <summary>
        /// Raises the measure event.
        /// </summary>
        /// <returns>The measure.</returns>
        /// <param name="widthConstraint">Width constraint.</param>
        /// <param name="heightConstraint">Height constraint.</param>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                double statusBarHeight = display.StatusBarHeight;

                // Height is pinned to the current status bar height on every measure, so it
                // follows changes in that height.
                heightConstraint = statusBarHeight;
                SizeRequest request = base.OnMeasure(widthConstraint, heightConstraint);

                return new SizeRequest(new Size(request.Request.Width, statusBarHeight), new Size(request.Minimum.Width, statusBarHeight));
            }
            else
            {
                return base.OnMeasure(widthConstraint, heightConstraint);
            }
        }
    }

    /// <summary>
    /// Script Timer
    /// </summary>
    public class ScriptTimer
    {
        /// <summary>
        /// Gets the timer ID.
        /// </summary>
        /// <value>The timer identifier.</value>
        public int TimerId { get; private set; }

        /// <summary>
        /// Gets the callback.
        /// </summary>
        /// <value>The callback.</value>
        public Func<Jint.Native.JsValue, Jint.Native.JsValue[], Jint.Native.JsValue> Callback { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ParentConnectionMobile.ScriptTimer"/> runs once.
        /// </summary>
        /// <value><c>true</c> if run once; otherwise, <c>false</c>.</value>
        public bool RunOnce { get; private set; }

        /// <summary>
        /// Gets the interval.
        /// </summary>
        /// <value>The interval.</value>
        public TimeSpan Interval { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ParentConnectionMobile.ScriptTimer"/> is finished.
        /// </summary>
        /// <value><c>true</c> if finished; otherwise, <c>false</c>.</value>
        public bool Finished { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ParentConnectionMobile.ScriptTimer"/> is cancelled.
        /// </summary>
        /// <value><c>true</c> if cancelled; otherwise, <c>false</c>.</value>
        public bool Cancelled { get; private set; }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public ScriptTimers Parent { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentConnectionMobile.ScriptTimer"/> class.
        /// </summary>
        /// <param name="parent">Parent.</param>
        /// <param name="timerId">Timer identifier.</param>
        /// <param name="callback">Callback.</param>
        /// <param name="interval">Interval.</param>
        /// <param name="runOnce">If set to <c>true</c> run once.</param>
        public ScriptTimer(ScriptTimers parent, int timerId, Func<Jint.Native.JsValue, Jint.Native.JsValue[], Jint.Native.JsValue> callback, TimeSpan interval, bool runOnce)
        {
            Parent = parent;
            TimerId = timerId;
            Callback = callback;
            Interval = interval;
            RunOnce = runOnce;

            // The timer starts as soon as the object is built. The first call comes after one
            // interval, not immediately.
            Device.StartTimer(interval, ExecuteTimer);
        }

        /// <summary>
        /// Executes the timer.
        /// </summary>
        /// <returns><c>true</c>, if timer was executed, <c>false</c> otherwise.</returns>
        public bool ExecuteTimer()
        {
            // A cancelled timer skips its callback but is removed from Parent only at its next
            // tick. It stays in the list until then.
            if (!Cancelled)
            {
                try
                {
                    // The script is called with undefined as this and no arguments. Its errors are
                    // swallowed so that a repeating timer keeps running.
                    Callback.Invoke(Jint.Native.JsValue.Undefined, new Jint.Native.JsValue[] { });
                }
                catch{  }
            }
           
            // Returning false stops Device.StartTimer, and true schedules the next tick. Finished
            // is set before removal, so Cancel returns false from then on.
            if (Cancelled || RunOnce)
            {
                Finished = true;
                Parent.Remove(this);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Cancel this instance.
        /// </summary>
        public bool Cancel()
        {
            if ((!Cancelled) && (!Finished))
            {
                Cancelled = true;

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Script Timers
    /// </summary>
    public class ScriptTimers : List<ScriptTimer>
    {
        /// <summary>
        /// Starts at -1 so the first id handed out is 0. Ids only increase and are not reused
        /// within this list.
        /// </summary>
        private int currentId = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentConnectionMobile.ScriptTimers"/> class.
        /// </summary>
        public ScriptTimers()
        {
        }

        private int GetNewTimerId()
        {
            currentId++;

            return currentId;
        }

        /// <summary>
        /// Adds the timer.
        /// </summary>
        /// <returns>The timer.</returns>
        /// <param name="callback">Callback.</param>
        /// <param name="interval">Interval.</param>
        /// <param name="runOnce">If set to <c>true</c> run once.</param>
        public ScriptTimer AddTimer(Func<Jint.Native.JsValue, Jint.Native.JsValue[], Jint.Native.JsValue> callback, TimeSpan interval, bool runOnce)
        {
            // Added to the list right after construction; the constructor has already scheduled
            // the first tick.
            ScriptTimer timer = new ScriptTimer(this, GetNewTimerId(), callback, interval, runOnce);

            Add(timer);

            return timer;
        }

        /// <summary>
        /// Cancels the timer.
        /// </summary>
        /// <returns><c>true</c>, if timer's was cancelled, <c>false</c> otherwise.</returns>
        /// <param name="timerId">Timer identifier.</param>
        public bool CancelTimer(int timerId)
        {
            bool cancelled = false;

            // Ids are unique per list, so at most one timer matches. False means no matching timer
            // was still active.
            foreach (ScriptTimer timer in this)
            {
                if (timer.TimerId == timerId)
                {
                    if (timer.Cancel())
                    {
                        cancelled = true;
                    }
                }
            }

            return cancelled;
        }

        /// <summary>
        /// Gets the index for timer identifier.
        /// </summary>
        /// <returns>The index for timer identifier.</returns>
        /// <param name="timerId">Timer identifier.</param>
        public int IndexForTimerId(int timerId)
        {
            // Returns -1 when no timer has the id, including timers already removed after
            // finishing.
            int index = 0;

            while (index < Count)
            {
                if (this[index].TimerId == timerId)
                {
                    return index;
                }

                index++;
            }

            return -1;
        }

        /// <summary>
        /// Cancels the timer.
        /// </summary>
        /// <returns><c>true</c>, if timer was cancelled, <c>false</c> otherwise.</returns>
        /// <param name="timerId">Timer identifier.</param>
        /// <param name="runOnce">If set to <c>true</c> run once.</param>
        public bool CancelTimer(int timerId, bool runOnce)
        {
            bool cancelled = false;

            foreach (ScriptTimer timer in this)
            {
                if (timer.TimerId == timerId)
                {
                    // Matches only when the timer kind agrees, so a run-once id cannot cancel a
                    // repeating timer and a repeating id cannot cancel a run-once timer.
                    if (timer.RunOnce == runOnce)
                    {
                        if (timer.Cancel())
                        {
                            cancelled = true;
                        }
                    }
                }
            }

            return cancelled;
        }

        /// <summary>
        /// Cancels the timers.
        /// </summary>
        /// <returns><c>true</c>, if timers were cancelled, <c>false</c> otherwise.</returns>
        /// <param name="runOnce">If set to <c>true</c> run once.</param>
        public bool CancelTimers(bool runOnce)
        {
            bool cancelled = false;

            foreach (ScriptTimer timer in this)
            {
                // Cancels only timers of the given kind. Returns true if at least one of them was
                // still active.
                if (timer.RunOnce == runOnce)
                {
                    if (timer.Cancel())
                    {
                        cancelled = true;
                    }
                }
            }

            return cancelled;
        }

        /// <summary>
        /// Cancels the timers.
        /// </summary>
        /// <returns><c>true</c>, if timers were cancelled, <c>false</c> otherwise.</returns>
        public bool CancelTimers()
        {
            bool cancelled = false;

            foreach (ScriptTimer timer in this)
            {
                if (timer.Cancel())
                {
                    cancelled = true;
                }
            }

            return cancelled;
        }
    }


    /// <summary>
    /// An extended navigation page.
    /// </summary>
    public class ExtendedNavigationPage : NavigationPage
    {
        /// <summary>
        /// The font property.
        /// </summary>
        public static readonly BindableProperty FontProperty = BindableProperty.Create(propertyName: "Font", returnType: typeof(Font), declaringType: typeof(ExtendedNavigationPage), defaultValue: default(Font));
        

        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        /// <value>The font.</value>
        public Font Font
        {
            get { return (Font) GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }

        /// <summary>
        /// Gets or sets the font attributes.
        /// </summary>
        /// <value>The font attributes.</value>
        public FontAttributes FontAttributes
        {
            get { return Font.FontAttributes; }
            set
            {
                // Font is a value that is replaced, not edited, so each setter builds a new Font
                // from the current one and keeps the parts it does not change.
                Font = Font.WithAttributes(value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the font family.
        /// </summary>
        /// <value>The name of the font family.</value>
        public string FontFamily
        {
            get { return Font.FontFamily; }
            set
            {
                // Keeps a named size when the current Font uses one; otherwise the numeric size is
                // kept.
                if (Font.UseNamedSize)
                {
                    Font = FontStyle.GetFont(value, Font.NamedSize, Font.FontAttributes);
                }
                else
                {
                    Font = FontStyle.GetFont(value, Font.FontSize, Font.FontAttributes);
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of the font.
        /// </summary>
        /// <value>The size of the font.</value>
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get { return Font.FontSize; }
            set
            {
                Font = Font.WithSize(value);
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ParentConnectionMobile.ExtendedNavigationPage"/> class.
        /// </summary>
        /// <param name="root">Root.</param>
        public ExtendedNavigationPage(Page root) : base(root)
        {
            
        }
    }
}
