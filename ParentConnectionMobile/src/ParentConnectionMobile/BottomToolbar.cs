using Xamarin.Forms;

namespace ParentConnectionMobile
{
	/// <summary>
	/// A bar of image buttons along the bottom of a page, tinted in the text colour on the
	/// background colour (a navigation bar's colours).
	/// </summary>
	public class BottomToolbar : ContentView
	{
		StackLayout p_layout;
		Color p_textColor;

		public BottomToolbar(Color textColor, Color backgroundColor)
		{
			p_textColor = textColor;
			BackgroundColor = backgroundColor;
			p_layout = new StackLayout();
			p_layout.Orientation = StackOrientation.Horizontal;
			p_layout.Padding = new Thickness(10, 0);
			p_layout.Spacing = 20;
			p_layout.HeightRequest = 44;
			Content = p_layout;
		}

		public BottomToolbarButton AddButton(string image)
		{
			var button = new BottomToolbarButton(image, p_textColor);
			p_layout.Children.Add(button);
			return button;
		}

		/// <summary>Takes the free room, so the buttons added after it sit at the far end.</summary>
		public void AddSpacer()
		{
			p_layout.Children.Add(new ContentView { HorizontalOptions = LayoutOptions.FillAndExpand });
		}
	}
}
