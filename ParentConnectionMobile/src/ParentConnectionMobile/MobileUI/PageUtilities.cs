using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Galmeza.WebAPIClient;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace ParentConnectionMobile.MobileUI
{
	/// <summary>
	/// Pages and views built from the district service's answers, which are Xamarin.Forms XAML;
	/// the app's own controls are reached through clr-namespace prefixes. Whatever in them takes a
	/// context (IReceivesContext, Form) is given the context they were loaded for; a page's
	/// settings and toolbar items come as PageInfo JSON in the answer's PageInfo header.
	/// </summary>
	public static class PageUtilities
	{
		const string FormsNamespace = "http://xamarin.com/schemas/2014/forms";

		public static async Task<View> GetViewAsync(Context context, string source)
		{
			return await GetViewAsync(context, await context.APIClient.GetAsync(source));
		}

		public static async Task<View> GetViewAsync(Context context, CachedHttpResponse response)
		{
			SetImageCaching(context, response);
			var view = (View)Load(response.ResponseString);
			await HandOutContextAsync(context, view);
			return view;
		}

		/// <summary>Shows the page the answer describes, in the context's navigation page.</summary>
		public static async Task GetPageAsync(Context context, string url, CachedHttpResponse response)
		{
			var pageContext = context.CreateContext(url);
			SetImageCaching(pageContext, response);
			var page = (Page)Load(response.ResponseString);
			pageContext.Page = page;
			var pageInfo = response.GetResponseHeader("PageInfo");
			if (!string.IsNullOrEmpty(pageInfo))
				new PageInfo(JObject.Parse(pageInfo)).SetPageInfo(pageContext);
			await HandOutContextAsync(pageContext, page);
			if (pageContext.NavigationPage != null)
				await pageContext.NavigationPage.PushAsync(page);
			else
				App.ReplaceMainPage(page);
		}

		/// <summary>
		/// The app goes to sleep (App's OnSleep calls this): a page built from a district service's
		/// answer that is on screen runs its OnSleep script.
		/// </summary>
		public static void OnSleep()
		{
			var page = GetShownPage() as DynamicContentPage;
			if (page != null)
				page.OnSleep();
		}

		/// <summary>
		/// The app wakes (App's OnResume calls this): that page reloads if its answer changed and
		/// runs its OnResume script.
		/// </summary>
		public static void OnResume()
		{
			var page = GetShownPage() as DynamicContentPage;
			if (page != null)
				page.OnResume();
		}

		/// <summary>The page on top: the last modal page, else the main page, into its containers.</summary>
		static Page GetShownPage()
		{
			var navigation = Application.Current.MainPage.Navigation;
			var page = navigation.ModalStack.Count > 0 ? navigation.ModalStack[navigation.ModalStack.Count - 1] : Application.Current.MainPage;
			while (true)
			{
				if (page is Xamarin.Forms.NavigationPage)
					page = ((Xamarin.Forms.NavigationPage)page).CurrentPage;
				else if (page is FlyoutPage)
					page = ((FlyoutPage)page).Detail;
				else if (page is TabbedPage)
					page = ((TabbedPage)page).CurrentPage;
				else
					return page;
			}
		}

		static void SetImageCaching(Context context, CachedHttpResponse response)
		{
			context.ImageCachingEnabled = response.ImageCachingEnabled;
			context.ImageCacheValidity = response.ImageCacheValidity;
		}

		/// <summary>Creates the XAML's root element by its type, then lets Xamarin.Forms load the rest.</summary>
		static object Load(string xaml)
		{
			var type = GetType(XDocument.Parse(xaml).Root.Name);
			var element = Activator.CreateInstance(type);
			typeof(Xamarin.Forms.Xaml.Extensions).GetMethods()
				.First(m => m.Name == "LoadFromXaml" && m.GetParameters()[1].ParameterType == typeof(string))
				.MakeGenericMethod(type)
				.Invoke(null, new[] { element, xaml });
			return element;
		}

		static Type GetType(XName name)
		{
			if (name.NamespaceName == FormsNamespace)
				return typeof(View).Assembly.GetType("Xamarin.Forms." + name.LocalName, true);

			// clr-namespace:Name.Space;assembly=Assembly
			var parts = name.NamespaceName.Substring("clr-namespace:".Length).Split(';');
			var assembly = parts.Length > 1 ? parts[1].Substring("assembly=".Length) : typeof(PageUtilities).Assembly.GetName().Name;
			return Type.GetType(parts[0] + "." + name.LocalName + ", " + assembly, true);
		}

		/// <summary>
		/// The elements are those of the XAML as loaded: content that a receiver loads gets its
		/// context when it is built.
		/// </summary>
		static async Task HandOutContextAsync(Context context, Xamarin.Forms.Element root)
		{
			foreach (var element in new[] { root }.Concat(root.Descendants()).ToList())
			{
				if (element is Form form)
					form.Context = context;
				if (element is IReceivesContext receiver)
				{
					receiver.SetContext(context);
					await receiver.SetContextAsync(context);
				}
			}
		}
	}
}
