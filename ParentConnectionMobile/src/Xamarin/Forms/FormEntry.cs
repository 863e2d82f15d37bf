/*
 * Single-line entry exposed to a Form under Name; SetFormValue always succeeds and Reset restores
 * DefaultValue, null unless set.
 */
using Xamarin.Forms;

namespace Xamarin.Forms
{
	public class FormEntry : Entry, IFormElement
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
