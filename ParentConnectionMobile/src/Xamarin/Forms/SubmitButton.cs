/*
 * Button that, when clicked, marks itself and calls TrySubmit on its enclosing Form. Only after a
 * click does it post its Text, because a null value is left out of the form data; Reset clears the
 * mark.
 */
using System;

using Xamarin.Forms;

namespace Xamarin.Forms
{
	public class SubmitButton : Button, IFormElement
	{
		bool p_clicked;
		public SubmitButton()
		{
			this.Clicked += ButtonClicked;
		}

		public bool SetFormValue(string value)
		{
			return true;
		}

		public string GetFormValue()
		{
			if(p_clicked)
			{
				return this.Text;
			}
			return null;
		}

		public string Name { get; set; }

		void ButtonClicked(object sender, EventArgs e)
		{
			p_clicked = true;
			var form = Form.GetParentForm(this);
			if(form != null)
			{
				form.TrySubmit();
			}
		}

		public void Reset()
		{
			p_clicked = false;
		}
	}
}
