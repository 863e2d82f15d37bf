/*
 * Time picker field; the time passes as TimeSpan text, for example 14:30:00, and Reset returns to
 * DefaultValue, which is midnight unless set.
 */
using System;

using Xamarin.Forms;

namespace Xamarin.Forms
{
	public class FormTimePicker : TimePicker, IFormElement
	{
		public bool SetFormValue(string value)
		{
			TimeSpan t;
			if(TimeSpan.TryParse(value, out t))
			{
				this.Time = t;
				return true;
			}
			return false;
		}

		public string GetFormValue()
		{
			return this.Time.ToString();
		}

		public string Name
		{
			get;
			set;
		}

		public TimeSpan DefaultValue
		{
			get;
			set;
		}

		public void Reset()
		{
			this.Time = DefaultValue;
		}
	}
}
