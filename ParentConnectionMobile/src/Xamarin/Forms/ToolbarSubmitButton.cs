/*
 * Toolbar item that marks itself clicked and asks its enclosing Form, found through Parent links,
 * to TrySubmit; its Text is its value only after a click, until Reset.
 */
using Xamarin.Forms;

namespace Xamarin.Forms
{
	public class ToolbarSubmitButton : ToolbarItem, IFormElement
	{
		bool p_clicked;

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

		protected override void OnClicked()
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
