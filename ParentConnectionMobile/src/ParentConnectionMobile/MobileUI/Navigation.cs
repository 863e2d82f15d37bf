using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ParentConnectionMobile.MobileUI
{
	/// <summary>
	/// Opens what an href names. Routes: "settings:" the settings page, "branded:PATH" the branded
	/// grades page for the district service's PATH, "organizations:" the organization list (a
	/// "code" in its query selects one); "clearcache:", "districtcode:", "mailto:" and "tel:" act
	/// at once.
	/// Also "grid:PATH" the icon grid of the GridOptions at the district service's PATH; "map:" with
	/// the query keys addr, ll ("LAT,LNG"; without it the address is geocoded), zoom and title, a
	/// map of one place; "http://", "https://" and "browser:" with the query keys url, title,
	/// hideToolbar, disableSharing and onLoad, the in-app browser; and a plain relative PATH, the
	/// page that the district service's XAML answer for it describes.
	/// </summary>
	public static class Navigation
	{
		/// <summary>True while a navigation runs; a tap then is ignored.</summary>
		public static bool Navigating { get; set; }

		public static async Task TapNavigateAsync(Context context, string href, string hrefTarget)
		{
			if (Navigating || string.IsNullOrEmpty(href))
				return;
			Navigating = true;
			try
			{
				await OpenAsync(context, href, true);
			}
			finally
			{
				Navigating = false;
			}
		}

		/// <summary>Opens the href; gives the context of the page shown, else the given one.</summary>
		internal static async Task<Context> OpenAsync(Context context, string href, bool animated)
		{
			var uri = new FormsUri(href);
			switch (uri.Protocol.ToLower())
			{
				case "clearcache:":
					ClearCache();
					return context;
				case "districtcode:":
					await EnterCodeAsync(context);
					return context;
				case "mailto:":
					new Messaging().SendEmail(context.Page, new[] { uri.Path }, "", "", false);
					return context;
				case "tel:":
					new Messaging().MakeCall(uri.Path);
					return context;
			}

			if (uri.Protocol == "")
			{
				await PageUtilities.GetPageAsync(context, href, await context.APIClient.GetAsync(href));
				return context;
			}

			var page = CreatePage(uri.Protocol.ToLower());
			if (page == null)
				return context;
			return await ShowAsync(context.CreateContext(href), page, animated);
		}

		static INavigationContextPage CreatePage(string protocol)
		{
			switch (protocol)
			{
				case "settings:":
					return new SettingsPage();
				case "branded:":
					return new BrandedGradePage();
				case "organizations:":
					return new OrganizationListPage();
				case "grid:":
					return new GridPage();
				case "map:":
					return new MapPage();
				case "http://":
				case "https://":
				case "browser:":
					return new WebBrowser();
				default:
					return null;
			}
		}

		/// <summary>
		/// Builds the page an href opens, as the first page of the app: in its own navigation page
		/// when it asks for one.
		/// </summary>
		public static async Task<Page> GetPageAsync(Context context, string href)
		{
			var page = CreatePage(new FormsUri(href).Protocol.ToLower());
			var pageContext = context.CreateContext(href);
			var shown = Wrap(pageContext, page);
			await page.LoadContextAsync(pageContext);
			return shown;
		}

		/// <summary>
		/// A page that asks for a navigation page gets its own; the context then refers to it.
		/// </summary>
		static Page Wrap(Context context, INavigationContextPage page)
		{
			context.Page = (Page)page;
			var create = page.GetType().GetMethod("ShouldCreateNavigationPage");
			if (create != null && (bool)create.Invoke(page, null))
			{
				context.NavigationPage = new ExtendedNavigationPage((Page)page);
				return context.NavigationPage;
			}
			return (Page)page;
		}

		/// <summary>
		/// Pushes the page on the context's navigation page, or makes it the app's page where there
		/// is none yet, then lets it load.
		/// </summary>
		static async Task<Context> ShowAsync(Context context, INavigationContextPage page, bool animated)
		{
			var navigationPage = context.NavigationPage;
			var shown = Wrap(context, page);
			if (navigationPage == null)
				App.ReplaceMainPage(shown);
			else if (shown is Xamarin.Forms.NavigationPage)
				await navigationPage.Navigation.PushModalAsync(shown, animated);
			else
				await navigationPage.PushAsync(shown, animated);
			await page.LoadContextAsync(context);
			return context;
		}

		/// <summary>Empties the folder the district service's answers are cached in.</summary>
		static void ClearCache()
		{
			var path = Config.GetCachePath();
			foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
				File.Delete(file);
		}

		static async Task EnterCodeAsync(Context context)
		{
			var page = context.Page ?? Application.Current.MainPage;
			var code = await page.DisplayPromptAsync("Enter Code", "Enter the code of your school or district.");
			if (string.IsNullOrEmpty(code))
				return;
			if (!await context.SetAppInstanceAsync(code, true, true))
				await page.DisplayAlert("Enter Code", "The code " + code + " was not found.", "OK");
		}
	}
}
