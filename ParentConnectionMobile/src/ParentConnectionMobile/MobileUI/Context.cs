using System;
using System.Threading.Tasks;
using Galmeza.WebAPIClient;
using ParentConnectionMobile.Models;
using Xamarin.Forms;

namespace ParentConnectionMobile.MobileUI
{
	/// <summary>
	/// What a page loaded from an href works with: the district service's client, the href as a
	/// FormsUri, the navigation page it sits in, the page itself, its properties and scripts.
	/// </summary>
	public class Context
	{
		public APIClient APIClient { get; private set; }
		public FormsUri Uri { get; private set; }
		public Xamarin.Forms.NavigationPage NavigationPage { get; set; }
		public Page Page { get; set; }
		public ContextProperties Properties { get; private set; }
		public Scripting Scripting { get; private set; }
		/// <summary>From the district service's answer for the page; images are cached unless it says not to.</summary>
		public bool ImageCachingEnabled { get; set; } = true;
		public TimeSpan ImageCacheValidity { get; set; } = TimeSpan.FromDays(180d);

		public Context(APIClient apiClient, string href, Xamarin.Forms.NavigationPage navigationPage)
		{
			APIClient = apiClient;
			Uri = new FormsUri(href ?? "");
			NavigationPage = navigationPage;
			Properties = new ContextProperties(this);
			Scripting = new Scripting(this);
		}

		/// <summary>A context for another href, in the same client and navigation page.</summary>
		public Context CreateContext(string href)
		{
			return new Context(APIClient, href, NavigationPage);
		}

		/// <summary>Config's header, header text and highlight colours on the bar and the app's style.</summary>
		public void SetColors()
		{
			SetColors(Config.HeaderFooterColor, Config.HeaderTextColor, Config.HighlightColor);
		}

		void SetColors(string barColor, string barTextColor, string highlightColor)
		{
			if (NavigationPage != null)
			{
				if (!string.IsNullOrEmpty(barColor))
					NavigationPage.BarBackgroundColor = Color.FromHex(barColor);
				if (!string.IsNullOrEmpty(barTextColor))
					NavigationPage.BarTextColor = Color.FromHex(barTextColor);
			}
			if (!string.IsNullOrEmpty(highlightColor))
				AppStyle.HighlightColor = highlightColor;
		}

		/// <summary>
		/// Asks the district service for the organization with this code. An unknown code gives
		/// false; a known one becomes the app's organization, and with navigate its start page opens;
		/// its header colours go on the bar that start page is shown in.
		/// </summary>
		public async Task<bool> SetAppInstanceAsync(string code, bool navigate, bool animated)
		{
			var instance = await APIClient.GetObjectAsync<AppInstance>("GetAppInstance?code=" + System.Web.HttpUtility.UrlEncode(code));
			if (instance == null)
				return false;

			Config.OrganizationCode = instance.Code;
			SetColors(null, null, instance.HighlightColor);
			var shown = this;
			if (navigate && !string.IsNullOrEmpty(instance.StartHref))
				shown = await Navigation.OpenAsync(this, instance.StartHref, animated);
			shown.SetColors(instance.HeaderFooterColor, instance.HeaderTextColor, null);
			return true;
		}

		public Task TapNavigateAsync(string url)
		{
			return Navigation.TapNavigateAsync(this, url, "");
		}
	}

	/// <summary>
	/// Page settings that are not the page's own (PageInfo keys other than Title and
	/// BackgroundColor): they go to the page in its navigation page and to that navigation page.
	/// </summary>
	public class ContextProperties
	{
		readonly Context p_context;

		public ContextProperties(Context context)
		{
			p_context = context;
		}

		public void SetPropertyValue(string name, string value)
		{
			var page = p_context.Page;
			var navigationPage = p_context.NavigationPage;
			var extended = navigationPage as ExtendedNavigationPage;
			switch ((name ?? "").ToLower())
			{
				case "backbuttontitle":
					if (page != null) Xamarin.Forms.NavigationPage.SetBackButtonTitle(page, value);
					break;
				case "hasbackbutton":
					if (page != null) Xamarin.Forms.NavigationPage.SetHasBackButton(page, bool.Parse(value));
					break;
				case "titleicon":
					if (page != null) Xamarin.Forms.NavigationPage.SetTitleIconImageSource(page, value);
					break;
				case "hasnavigationbar":
					if (page != null) Xamarin.Forms.NavigationPage.SetHasNavigationBar(page, bool.Parse(value));
					break;
				case "barbackgroundcolor":
					if (navigationPage != null) navigationPage.BarBackgroundColor = Color.FromHex(value);
					break;
				case "bartintcolor":
					if (navigationPage != null) navigationPage.BarTextColor = Color.FromHex(value);
					break;
				case "barfontfamily":
					if (extended != null) extended.FontFamily = value;
					break;
				case "barfontsize":
					if (extended != null) extended.FontSize = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
					break;
				case "barfontnamedsize":
					if (extended != null) extended.FontSize = Device.GetNamedSize((NamedSize)Enum.Parse(typeof(NamedSize), value, true), typeof(Label));
					break;
				case "barfontattributes":
					if (extended != null) extended.FontAttributes = (FontAttributes)Enum.Parse(typeof(FontAttributes), value, true);
					break;
			}
		}
	}

	/// <summary>
	/// A page or view that is handed the context it was loaded for.
	/// </summary>
	public interface IReceivesContext
	{
		void SetContext(Context context);
		Task SetContextAsync(Context context);
	}

	/// <summary>
	/// A page that an href opens: it loads itself for the context it is given.
	/// </summary>
	public interface INavigationContextPage
	{
		Task LoadContextAsync(Context context);
	}
}
