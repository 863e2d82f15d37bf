/*
 * SegmentView field whose form value is the selected index as text.
 */
using System;

using Xamarin.Forms;

namespace Xamarin.Forms
{
	public class FormSegmentView : SegmentView, IFormElement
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
		/// Unlike FormPicker, this refuses a negative index too, so the selection cannot be
		/// cleared, and Reset with an out-of-range DefaultValue leaves the selection unchanged.
		/// </summary>
		bool SetIndex(int index)
		{
			if(index > -1 && index < Segments.Count)
			{
				this.SelectedIndex = index;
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
