/*
 * XLabs ExtendedEntry acting as a named Form field whose text is the value; Reset restores
 * DefaultValue.
 */
using XLabs.Forms.Controls;

namespace Xamarin.Forms
{
	public class FormExtendedEntry : ExtendedEntry, IFormElement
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
