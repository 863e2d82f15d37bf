/*
 * Switch field whose value is True or False; bool.TryParse accepts either word in any case, and
 * other text leaves the switch unchanged and returns false.
 */
using Xamarin.Forms;

namespace Xamarin.Forms
{
	public class FormSwitch : Switch, IFormElement
	{
		public bool SetFormValue(string value)
		{
			bool b;
			if(bool.TryParse(value, out b))
			{
				this.IsToggled = b;
				return true;
			}
			return false;
		}

		public string GetFormValue()
		{
			return IsToggled.ToString();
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
			this.IsToggled = DefaultValue;
		}
	}
}
