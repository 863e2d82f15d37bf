/*
 * Entry cell for table views that acts as a Form field; Form reaches it through TableView
 * sections, and its text passes through unchanged.
 */
using Xamarin.Forms;

namespace Xamarin.Forms
{
	public class FormEntryCell : EntryCell, IFormElement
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
