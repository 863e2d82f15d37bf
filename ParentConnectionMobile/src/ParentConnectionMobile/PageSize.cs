/*
 * Tracks a page's size and orientation, seeding them from the display's scaled width and estimated
 * content height and then following the page's SizeChanged events. SetSize is the single path for
 * changes: it derives orientation from the two dimensions and raises events only when something
 * differs.
 */
namespace ParentConnectionMobile
{
	using Xamarin.Forms;

	/// <summary>
	/// Class to manage pages width and height, and receives notification when they change.
	/// </summary>
	public class PageSize
	{
		double p_width;
		double p_height;
		DisplayOrientation p_orientation;
		Page p_page;
		Display p_display;
		bool p_isSet;

		/// <summary>
		/// Gets the page width.
		/// </summary>
		/// <value>The width.</value>
		public double Width
		{
			get { return p_width; }
		}

		public double Height
		{
			get { return p_height; }
		}

		public bool IsPortrait
		{
			get { return p_orientation == DisplayOrientation.Portrait; }
		}

		public bool IsLandscape
		{
			get { return p_orientation == DisplayOrientation.Landscape; }
		}

		public DisplayOrientation Orientation
		{
			get { return p_orientation; }
		}

		public PageSize(Page page)
		{
			p_page = page;
			p_display = new Display();
			SetSize(p_display.ScaledWidth, p_display.EstimatedContentHeight);
			p_page.SizeChanged += (sender, e) =>
			{
				SetSize(p_page.Width, p_page.Height);
			};
		}

		public Display Display
		{
			get { return p_display; }
		}

		public event OrientationChangedDelegate OnOrientationChanged;

		public event SizeChangedDelegate OnSizeChanged;

		public bool SetSize(double width, double height)
		{
			var oldWidth = p_width;
			var oldHeight = p_height;
			p_width = width;
			p_height = height;

			var oldOrientation = p_orientation;
			// p_isSet makes the first call count as a change even when the size equals the zero
			// starting values.
			if (!p_isSet || width != oldWidth || height != oldHeight)
			{
				DisplayOrientation newOrientation;
				// A square size counts as portrait, so 400 by 400 is Portrait and 401 by 400 is
				// Landscape.
				if (height >= width)
				{
					newOrientation = DisplayOrientation.Portrait;
				}
				else
				{
					newOrientation = DisplayOrientation.Landscape;
				}
				p_orientation  = newOrientation;

				p_isSet = true;
				if (newOrientation != oldOrientation && OnOrientationChanged != null)
				{
					// Orientation is reported before size, and only when it actually flips.
					OnOrientationChanged(oldOrientation, newOrientation);
				}

				if (OnSizeChanged != null)
				{
					OnSizeChanged(oldWidth, oldHeight, width, height);
				}
				return true;
			}
			return false;
		}
	}
}
