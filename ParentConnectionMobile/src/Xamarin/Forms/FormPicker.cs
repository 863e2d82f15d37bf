/*
 * Picker field whose form value is its selected index as text.
 */
using System;

using Xamarin.Forms;

namespace Xamarin.Forms
{
	public class FormPicker : Picker, IFormElement
	{
		public bool SetFormValue(string value)
		{
			int index;
			if(int.TryParse(value, out index))
			{
				return SetIndex(index);
			}
			return false;
		}

		/// <summary>
		/// Any negative index clears the selection and succeeds; an index at or past Items.Count is
		/// refused, so 3 with three items returns false.
		/// </summary>
		bool SetIndex(int index)
		{
			if(index < Items.Count)
			{
				if(index > -1)
				{
					this.SelectedIndex = index;
				}
				else
				{
					this.SelectedIndex = -1;
				}
				return true;
			}
			return false;
		}

		public string GetFormValue()
		{
			return this.SelectedIndex.ToString();
		}

		public string Name
		{
			get;
			set;
		}

		public int DefaultValue
		{
			get;
			set;
		}

		public void Reset()
		{
			SetIndex(DefaultValue);
		}
	}
}
