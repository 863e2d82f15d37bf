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
		/// The multi-district and branded district starts go through the server-driven part, which
		/// is not written yet, so every build flag starts with the grades main page for now.
		/// </summary>
		static Task<Page> LoadFirstPageAsync()
		{
			return new GradesMainPage(Config.GetAPIClient()).GetMainPageAsync();
		}

		public static void ReplaceMainPage(Page page)
		{
			Device.BeginInvokeOnMainThread(() => Current.MainPage = page);
		}
	}
}
