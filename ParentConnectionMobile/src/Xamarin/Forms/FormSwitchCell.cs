/*
 * Switch cell for table views whose On state is posted as True or False; unparsable text is
 * refused.
 */
using Xamarin.Forms;

namespace Xamarin.Forms
{
	public class FormSwitchCell : SwitchCell, IFormElement
	{
		public bool SetFormValue(string value)
		{
			bool b;
			if(bool.TryParse(value, out b))
			{
				this.On = b;
				return true;
			}
			return false;
		}

		public string GetFormValue()
		{
			return this.On.ToString();
		}

		public string Name
		{
			get;
			set;
		}

		public bool DefaultValue
		{
			get;
			set;
		}

		public void Reset()
		{
			this.On = DefaultValue;
		}
	}
}
