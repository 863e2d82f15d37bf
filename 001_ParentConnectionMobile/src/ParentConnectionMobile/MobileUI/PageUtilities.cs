using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Galmeza.WebAPIClient;
using Xamarin.Forms;

namespace ParentConnectionMobile.MobileUI
{
	/// <summary>
	/// Pages and views built from the district service's answers, which are Xamarin.Forms XAML;
	/// the app's own controls are reached through clr-namespace prefixes. Whatever in them takes a
	/// context (IReceivesContext, Form) is given the context they were loaded for.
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
			await HandOutContextAsync(pageContext, page);
			if (pageContext.NavigationPage != null)
				await pageContext.NavigationPage.PushAsync(page);
			else
				App.ReplaceMainPage(page);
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

		static async Task HandOutContextAsync(Context context, Element root)
		{
			foreach (var element in new[] { root }.Concat(root.Descendants()))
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
