/*
 * Search bar acting as a named Form field; its text is the value, and Reset restores DefaultValue.
 */
using Xamarin.Forms;

namespace Xamarin.Forms
{
	public class FormSearchBar : SearchBar, IFormElement
	{
		public bool SetFormValue(string value)
		{
			this.Text = value;
			return true;
		}

		public string GetFormValue()
		{
			return this.Text;
		}

		public string Name
		{
			get;
			set;
		}

		public string DefaultValue
		{
			get;
			set;
		}

		public void Reset()
		{
			this.Text = DefaultValue;
		}
	}
}
