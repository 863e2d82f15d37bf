using System;
using System.Web;

using Xamarin.Forms;

namespace ParentConnectionMobile
{
	/// <summary>
	/// A web view that also tells the address of the page it shows, runs a script with a callback
	/// for its result and prints. Those go to the platform's renderer, which sets Renderer; until
	/// then they do nothing, as a WebView's own requests do.
	/// </summary>
	public class ExtendedWebView : WebView
	{
		string p_url;

		public IExtendedWebViewRenderer Renderer { get; set; }

		public ExtendedWebView()
		{
			Navigated += (sender, e) => p_url = e.Url;
		}

		/// <summary>The address of the page last loaded; null before the first one.</summary>
		public string GetUrl()
		{
			return p_url;
		}

		/// <summary>Runs the script in the page; the callback gets the script and its result as JSON.</summary>
		public void EvaluateJavascript(string script, Action<string, string> callback)
		{
			if (Renderer != null)
				Renderer.EvaluateJavascript(script, callback);
		}

		public void Print(string title)
		{
			if (Renderer != null)
				Renderer.Print(title);
		}

		/// <summary>
		/// For an address of Google Docs' viewer (docs.google.com/viewer or /gview), true with the
		/// address of the document it shows in remaining; false for any other address.
		/// </summary>
		public static bool DecodeGoogleDocsUrl(string url, ref string remaining)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !string.Equals(uri.Host, "docs.google.com", StringComparison.OrdinalIgnoreCase))
				return false;
			if (uri.AbsolutePath != "/viewer" && uri.AbsolutePath != "/gview")
				return false;
			string document = HttpUtility.ParseQueryString(uri.Query)["url"];
			if (string.IsNullOrEmpty(document))
				return false;
			remaining = document;
			return true;
		}
	}

	/// <summary>What a platform's renderer does for an ExtendedWebView beyond a WebView's requests.</summary>
	public interface IExtendedWebViewRenderer
	{
		void EvaluateJavascript(string script, Action<string, string> callback);
		void Print(string title);
	}
}
