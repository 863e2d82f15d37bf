using System;

using Xamarin.Forms;

namespace ParentConnectionMobile
{
	public class LogoLoadingPage : ContentPage
	{
		public LogoLoadingPage()
		{
			// The colour includes an alpha byte, fully opaque. If FromHex throws, the page keeps
			// its default background.
			const String backgroundColorLoading = Config.SplashScreenBackgroundColor;
			this.IsBusy = true; //Start as busy while we load the configuration information.
            this.Content = new LogoLoadingView();

            if (!String.IsNullOrEmpty(backgroundColorLoading))
            {
                try
                {
                    this.BackgroundColor = Color.FromHex(backgroundColorLoading);
                }
                catch { }
            }
            
		}

		/// <summary>
		/// Runs again each time the page appears. Once the loaded page is ready, it replaces the
		/// app's main page.
		/// </summary>
		protected override void OnAppearing()
		{
			this.LoadContent();
		}

		protected async void LoadContent()
		{
			var page = await App.GetLoadedPageAsync();

			this.IsBusy = false; //We may already be loaded, but there is no rush for this thread.

			App.ReplaceMainPage(page);
		}
	}
}
