/*
 * Plain name/value pair that a Form sends before its control values; both properties are ordinary,
 * not bindable.
 */
using Xamarin.Forms;


namespace Xamarin.Forms
{
	public class HiddenField : BindableObject
	{
		public string Name { get; set; }
		public string Value { get; set; }

		public HiddenField()
		{
		}

		public HiddenField(string name, string value)
		{
			this.Name = name;
			this.Value = value;
		}
	}
}
