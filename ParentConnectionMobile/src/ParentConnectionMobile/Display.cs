using Xamarin.Forms;

namespace ParentConnectionMobile
{
	using Xamarin.Forms;

	/// <summary>
	/// Wraps the platform IDisplay service; when no implementation is registered, every value reads
	/// as 0 and the orientation reads as Landscape.
	/// </summary>
	public class Display
	{
		IDisplay p_interface;

		public Display()
		{
			// NewInstance asks for a fresh implementation for each Display instead of the shared
			// one DependencyService would otherwise return.
			p_interface = DependencyService.Get<IDisplay>(DependencyFetchTarget.NewInstance);
		}

		/// <summary>
		/// Actual pixel capacity of the display.
		/// </summary>
		/// <value>The width of the actual display.</value>
		public double ActualWidth
		{
			get
			{
				if (p_interface != null)
				{
					return p_interface.ActualWidth;
				}
				return 0.0;
			}
		}

		/// <summary>
		/// Actual pixel capacity of the display.
		/// </summary>
		/// <value>The height of the actual display.</value>
		public double ActualHeight
		{
			get
			{
				if (p_interface != null)
				{
					return p_interface.ActualHeight;
				}
				return 0.0;
			}
		}

		/// <summary>
		/// Width of the screen with devide scale factored out.
		/// </summary>
		/// <value>The width of the scaled.</value>
		public double ScaledWidth
		{
			get
			{
				if (p_interface != null)
				{
					return p_interface.ScaledWidth;
				}
				return 0.0;
			}
		}

		/// <summary>
		/// Height of the screen with devide scale factored out.
		/// </summary>
		/// <value>The height of the scaled.</value>
		public double ScaledHeight
		{
			get
			{
				if (p_interface != null)
				{
					return p_interface.ScaledHeight;
				}
				return 0.0;
			}
		}

		/// <summary>
		/// Device scale used to convert actual pixels to device-independent display units.
		/// </summary>
		/// <value>The display scale.</value>
		public double DisplayScale
		{
			get
			{
				if (p_interface != null)
				{
					return p_interface.DisplayScale;
				}
				return 0.0;
			}
		}

		/// <summary>
		/// Scale factor used to render images for the current display density.
		/// </summary>
		/// <value>The image scale.</value>
		public double ImageScale
		{
			get
			{
				if (p_interface != null)
				{
					return p_interface.ImageScale;
				}
				return 0.0;
			}
		}

		/// <summary>
		/// Whether the display is in portrait or landscape orientation.
		/// </summary>
		/// <value>The orientation.</value>
		public DisplayOrientation Orientation
		{
			get
			{
				if (p_interface != null)
				{
					return p_interface.Orientation;
				}
				// With no service this fallback makes IsLandscape true and IsPortrait false.
				return DisplayOrientation.Landscape;
			}
		}

		public bool IsPortrait
		{
			get { return Orientation == DisplayOrientation.Portrait; }
		}

		public double StatusBarHeight
		{
			get
			{
				if (p_interface != null)
				{
					return p_interface.StatusBarHeight;
				}
				return 0.0;
			}
		}

		public double NavigationBarHeight
		{
			get
			{
				if (p_interface != null)
				{
					return p_interface.NavigationBarHeight;
				}
				return 0.0;
			}
		}

		public bool IsLandscape
		{
			get { return Orientation == DisplayOrientation.Landscape; }
		}

		public bool IsTablet
		{
			// This reads the idiom Xamarin.Forms reports, not the size values above.
			get { return Device.Idiom == TargetIdiom.Tablet; }
		}

		/// <summary>
		/// Gets an estimated content height taking into consideration the navigation bar, and possibly the status bar.
		/// </summary>
		/// <value>The estimated height of the content.</value>
		public double EstimatedContentHeight
		{
			get
			{
				var content = ScaledHeight - NavigationBarHeight;
				// The status bar is subtracted only when Device.OS is Other. Example: a scaled
				// height of 640, a navigation bar of 48 and a status bar of 24 give 592, or 568
				// when the OS is Other.
				if (Device.OS == TargetPlatform.Other)
				{
					content -= StatusBarHeight;
				}
				return content;
			}
		}
	}
}
