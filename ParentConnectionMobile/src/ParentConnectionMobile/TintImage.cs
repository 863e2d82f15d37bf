using Xamarin.Forms;

namespace ParentConnectionMobile
{
	/// <summary>
	/// An image drawn in one colour, such as a toolbar icon; the platform's renderer applies the tint.
	/// </summary>
	public class TintImage : Image
	{
		public static readonly BindableProperty TintColorProperty = BindableProperty.Create("TintColor", typeof(Color), typeof(TintImage), Color.Default);

		public Color TintColor
		{
			get { return (Color)GetValue(TintColorProperty); }
			set { SetValue(TintColorProperty, value); }
		}
	}
}
