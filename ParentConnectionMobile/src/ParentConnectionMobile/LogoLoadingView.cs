using System;
using Xamarin.Forms;

namespace ParentConnectionMobile
{
	/// <summary>
	/// Displays the loading page which will show the correct picture based on the device and the loading spinner.
	/// </summary>
	public class LogoLoadingView : AbsoluteLayout
	{
		private ActivityIndicator p_loading;
		private Image p_image;

		public LogoLoadingView() : base()
		{
			this.HorizontalOptions = LayoutOptions.FillAndExpand;
			this.VerticalOptions = LayoutOptions.FillAndExpand;
			this.p_image = new Image();
			// Android uses a single image. On iOS the image is chosen from the display's long side
			// in scaled units.
			if (Device.OS == TargetPlatform.Android) {
				this.p_image.Source = "LaunchImage.png";
			} else if (Device.OS == TargetPlatform.iOS) {
				Display dInfo = new Display();
				var vSide = 0;
				// Portrait reads height and landscape reads width, so vSide is the long side
				// either way. A 375x667 portrait screen gives 667.
				var or = dInfo.Orientation;
				if (or == DisplayOrientation.Portrait)
					vSide = Convert.ToInt32(dInfo.ScaledHeight);
				else
					vSide = Convert.ToInt32(dInfo.ScaledWidth);
				// Any long side not listed below falls through to the default image.
				switch (vSide) {
				case 568:
					this.p_image.Source = "LaunchImage-568h.png";
					break;
				case 667:
					//Devices //Pixels
					// iPhone 6: 750x1334 @2x  
					// iPhone 7: 750x1334 @2x  
					// iPhone 8: 750x1334 @2x  
					this.p_image.Source = "LaunchImage-800-667h.png";
					break;
				case 736:
					//Devices
					//  iPhone 6 Plus: 1080x1920 @3x
					//  iPhone 7 Plus: 1080x1920 @3x
					//  iPhone 8 Plus: 1080x1920 @3x
					if (or == DisplayOrientation.Portrait)
						this.p_image.Source = "LaunchImage-800-Portrait-736h.png";
					else
						this.p_image.Source = "LaunchImage-800-Landscape-736h.png";
					break;
				case 1024:
					//Device
					//Portrait: 768x1024 @1x,
					//Portrait: 1536x2048 @2x
					//Landscape: 1024x768 @1x,
					//Landscape: 2048x1536 @2x
					if (or == DisplayOrientation.Portrait)
						this.p_image.Source = "LaunchImage-700-Portrait~ipad.png";
					else
						this.p_image.Source = "LaunchImage-700-Landscape~ipad.png";
					break;
				default:
					//Defaults as iPhone5
					this.p_image.Source = "LaunchImage.png";
					break;
				}
			}

			// Proportional position 0.5,0.5 centres the image at its natural size. The spinner
			// below sits 80% of the way down. It is added after the image so it draws on top.
			AbsoluteLayout.SetLayoutFlags(this.p_image, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutBounds(this.p_image, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			this.Children.Add(this.p_image);

			this.p_loading = new ActivityIndicator()
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				IsRunning = true,
				IsVisible = true,
				IsEnabled = true,
				Color = Color.Black
			};

			AbsoluteLayout.SetLayoutFlags(this.p_loading, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutBounds(this.p_loading, new Rectangle(0.5, 0.8, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			this.Children.Add(this.p_loading);
		}
	}
}
