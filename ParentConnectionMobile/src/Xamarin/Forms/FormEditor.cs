/*
 * Multi-line editor exposed to a Form under Name; its text is the form value as is, and Reset
 * restores DefaultValue, which starts null.
 */
using Xamarin.Forms;

namespace Xamarin.Forms
{
	public class FormEditor : Editor, IFormElement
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
