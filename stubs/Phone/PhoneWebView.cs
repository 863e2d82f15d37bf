// The phone's web view, played plainly (there is no browser engine here): it loads each page over
// HTTP, keeps the back and forward history, raises Navigating and Navigated, and answers
// document.title from the page loaded. No other script runs in it, the page's or the app's; the
// phone prints each one it does not run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using HtmlAgilityPack;
using ParentConnectionMobile;
using Xamarin.Forms;

namespace StandIn.Phone
{
    public class PhoneWebView : IExtendedWebViewRenderer
    {
        private static readonly HttpClient Http = new HttpClient();
        private static readonly ConditionalWeakTable<WebView, PhoneWebView> Rendered = new ConditionalWeakTable<WebView, PhoneWebView>();
        private readonly WebView p_view;
        private readonly List<string> p_history = new List<string>();
        private int p_index = -1;

        public string Url => p_index < 0 ? null : p_history[p_index];
        public string Title { get; private set; }
        /// <summary>The page's headings and paragraphs.</summary>
        public List<string> Texts { get; private set; } = new List<string>();
        public List<(string Text, string Url)> Links { get; private set; } = new List<(string Text, string Url)>();

        /// <summary>The view's renderer; a view gets one the first time it is on screen, which loads its Source.</summary>
        public static PhoneWebView Of(WebView view)
        {
            return Rendered.GetValue(view, v => new PhoneWebView(v));
        }

        private PhoneWebView(WebView view)
        {
            p_view = view;
            view.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName)
                    OpenSource();
            };
            view.GoBackRequested += (sender, e) => Go(p_index - 1, WebNavigationEvent.Back);
            view.GoForwardRequested += (sender, e) => Go(p_index + 1, WebNavigationEvent.Forward);
            view.ReloadRequested += (sender, e) => Go(p_index, WebNavigationEvent.Refresh);
            view.EvalRequested += (sender, e) => Evaluate(e.Script);
            view.EvaluateJavaScriptRequested += script => Task.FromResult(Evaluate(script));
            if (view is ExtendedWebView extended)
                extended.Renderer = this;
            OpenSource();
        }

        private void OpenSource()
        {
            if (p_view.Source is UrlWebViewSource source && !string.IsNullOrEmpty(source.Url))
                Open(source.Url);
        }

        /// <summary>Opens a page after the one shown, as following a link does; the forward history goes.</summary>
        public void Open(string url)
        {
            _ = LoadAsync(url, WebNavigationEvent.NewPage, () =>
            {
                p_history.RemoveRange(p_index + 1, p_history.Count - p_index - 1);
                p_history.Add(url);
                p_index++;
            });
        }

        private void Go(int index, WebNavigationEvent navigationEvent)
        {
            if (index >= 0 && index < p_history.Count)
                _ = LoadAsync(p_history[index], navigationEvent, () => p_index = index);
        }

        private async Task LoadAsync(string url, WebNavigationEvent navigationEvent, Action moved)
        {
            var navigating = new WebNavigatingEventArgs(navigationEvent, p_view.Source, url);
            p_view.SendNavigating(navigating);
            if (navigating.Cancel)
                return;

            var result = WebNavigationResult.Success;
            try
            {
                var document = new HtmlDocument();
                document.LoadHtml(await Http.GetStringAsync(url));
                moved();
                var root = document.DocumentNode;
                Title = HtmlEntity.DeEntitize(root.SelectSingleNode("//title")?.InnerText ?? "");
                Texts = (root.SelectNodes("//body//*[self::h1 or self::h2 or self::h3 or self::p][not(.//a)]") ?? Enumerable.Empty<HtmlNode>())
                    .Select(node => HtmlEntity.DeEntitize(node.InnerText).Trim()).ToList();
                Links = (root.SelectNodes("//a[@href]") ?? Enumerable.Empty<HtmlNode>())
                    .Select(a => (HtmlEntity.DeEntitize(a.InnerText).Trim(), new Uri(new Uri(url), a.GetAttributeValue("href", "")).AbsoluteUri)).ToList();
            }
            catch (HttpRequestException)
            {
                result = WebNavigationResult.Failure;
            }
            ((IWebViewController)p_view).CanGoBack = p_index > 0;
            ((IWebViewController)p_view).CanGoForward = p_index < p_history.Count - 1;
            p_view.SendNavigated(new WebNavigatedEventArgs(navigationEvent, p_view.Source, url, result));
        }

        /// <summary>document.title answered as Android does, as JSON; any other script is not run.</summary>
        private string Evaluate(string script)
        {
            if (script.Trim().TrimEnd(';').Trim() == "document.title")
                return JsonSerializer.Serialize(Title);
            Phone.Print("[web view runs no script] " + script);
            return "null";
        }

        public void EvaluateJavascript(string script, Action<string, string> callback)
        {
            callback(script, Evaluate(script));
        }

        public void Print(string title)
        {
            Phone.Print("[phone prints] " + title + " (" + Url + ")");
        }
    }
}
