/*
 * Provides a page and a reusable view that each show only a running black activity indicator
 * centered in the available space; the page hosts the view as its content.
 */
using Xamarin.Forms;

namespace ParentConnectionMobile
{
	public class LoadingPage : ContentPage
	{
		public LoadingPage() : base()
		{
			this.Content = new LoadingView();
		}
	}

	public class LoadingView: StackLayout {
		public LoadingView() : base() {
			var activityIndicator = new ActivityIndicator() {
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				IsRunning = true,
				IsVisible = true,
				IsEnabled = true,
				Color = Color.Black
			};

			this.Children.Add(activityIndicator);
		}
	}
}
