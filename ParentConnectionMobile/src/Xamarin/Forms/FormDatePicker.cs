/*
 * Date picker used as a named Form field: values pass as text through DateTime parsing and the
 * default ToString, which includes a time part, and Reset returns to DefaultValue, the
 * construction date unless changed.
 */
using System;

using Xamarin.Forms;

namespace Xamarin.Forms
{
	public class FormDatePicker : DatePicker, IFormElement
	{
		public bool SetFormValue(string value)
		{
			DateTime dateTime;
			if(DateTime.TryParse(value, out dateTime))
			{
				this.Date = dateTime;
				return true;
			}
			return false;
		}

		public string GetFormValue()
		{
			return this.Date.ToString();
		}

		public string Name
		{
			get;
			set;
		}

		public DateTime DefaultValue
		{
			get;
			set;
		}

		public void Reset()
		{
			this.Date = DefaultValue;
		}

		public FormDatePicker()
		{
			DefaultValue = DateTime.Today;
		}

	}
}
