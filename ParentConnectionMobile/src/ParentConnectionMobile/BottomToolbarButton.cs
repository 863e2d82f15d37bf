using System;

using Xamarin.Forms;

namespace ParentConnectionMobile
{
	/// <summary>
	/// Represents a custom image element usually a single unsaturated image file
	/// with a tint color applied. These are used typically as button controls, but
	/// because they are image based they can contain text (numerals) and be made to
	/// overlay images or be added to the focus order (i.e. like a label control)
	/// </summary>
	public class BottomToolbarButton : TintImage
	{
		private TapGestureRecognizer p_tapped;
		/// <summary>
		/// This is a public field, so = replaces any earlier handler. It is null until assigned.
		/// </summary>
		public Action Clicked;

		public BottomToolbarButton(string imagePath, Color tintColor)
		{
			TintColor = tintColor;
			// The path string converts implicitly to an ImageSource.
			Source = imagePath;
			VerticalOptions = LayoutOptions.CenterAndExpand;

			//setup the click handler
			p_tapped = new TapGestureRecognizer();
			p_tapped.Tapped += (sender, e) => {
				if(Clicked != null)
				{
					Clicked();
				}
			};

			GestureRecognizers.Add(p_tapped);
		}

		private bool p_enabled = true;
		/// <summary>
		/// Only the opacity reflects Enabled. Taps still raise Clicked while disabled.
		/// </summary>
		public bool Enabled
		{
			get{ return p_enabled; }
			set{
				p_enabled = value;
				if(p_enabled)
				{
					Opacity = 1.0f;
				}
				else
				{
					Opacity = 0.65f;
				}
			}
		}

	}// BottomToolbarButton : TintImage

}// namespace ParentConnectionMobile
