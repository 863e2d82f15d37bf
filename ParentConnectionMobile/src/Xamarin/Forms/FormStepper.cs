/*
 * Stepper field that exchanges its Value as text; parsing and ToString use the current culture, so
 * the decimal separator follows device settings.
 */
using Xamarin.Forms;

namespace Xamarin.Forms
{
	public class FormStepper : Stepper, IFormElement
	{
		public bool SetFormValue(string value)
		{
			double d;
			if(double.TryParse(value, out d))
			{
				this.Value = d;
				return true;
			}
			return false;
		}

		public string GetFormValue()
		{
			return this.Value.ToString();
		}

		public string Name
		{
			get;
			set;
		}

		public double DefaultValue
		{
			get;
			set;
		}

		public void Reset()
		{
			this.Value = DefaultValue;
		}
	}
}
