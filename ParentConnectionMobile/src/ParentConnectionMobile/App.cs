using System.Threading.Tasks;

using Xamarin.Forms;

namespace ParentConnectionMobile
{
	/// <summary>
	/// The application the platform loads. It opens on the logo loading page, which asks for the
	/// first real page and then puts it in place.
	/// </summary>
	public class App : Application
	{
		static Task<Page> p_loadedPage;

		public App()
		{
			MainPage = new LogoLoadingPage();
		}

		/// <summary>
		/// The first page is built once; a loading page that appears again gets the same page.
		/// </summary>
		public static Task<Page> GetLoadedPageAsync()
		{
			if (p_loadedPage == null)
			{
				p_loadedPage = LoadFirstPageAsync();
			}
			return p_loadedPage;
		}

		/// <summary>
		/// Config's build flags choose the start: the organization list for a multi-district app,
		/// the branded grades page for a district's own app, else the grades main page.
		/// </summary>
		static Task<Page> LoadFirstPageAsync()
		{
			if (Config.IsMultiDistrictApp)
				return MobileUI.Navigation.GetPageAsync(new MobileUI.Context(Config.GetAPIClient(), "", null), "organizations:");
			if (Config.IsBrandedDistrictApp)
				return MobileUI.Navigation.GetPageAsync(new MobileUI.Context(Config.GetAPIClient(), "", null), "branded:GetBrandedGradeInfo");
			return new GradesMainPage(Config.GetAPIClient()).GetMainPageAsync();
		}

		protected override void OnSleep()
		{
			MobileUI.PageUtilities.OnSleep();
		}

		protected override void OnResume()
		{
			MobileUI.PageUtilities.OnResume();
		}

		public static void ReplaceMainPage(Page page)
		{
			Device.BeginInvokeOnMainThread(() => Current.MainPage = page);
		}
	}
}
