using Xamarin.Forms;
namespace ParentConnectionMobile {
	/// <summary>
	/// Uses the platform IActionSheet when DependencyService has one. Otherwise it falls back to
	/// the page's built-in action sheet.
	/// </summary>
	public class ActionSheet {
		private IActionSheet p_interface;
		/// <summary>
		/// Initializes a new instance of the <see cref="T:ParentConnectionMobile.ActionSheet"/> class.
		/// the interface will only work if xamarin.forms was used so that the dependency services are available
		/// if not available, the ActionSheet will use the native de facto page.
		/// </summary>
		public ActionSheet() {
			// Resolved once. Supported reflects what was registered when this instance was
			// created.
			this.p_interface = DependencyService.Get<IActionSheet>();
		}
		/// <summary>
		/// Gets whether or not the action sheet is supported
		/// </summary>
		/// <returns><c>true</c>, if supported was gotten, <c>false</c> otherwise.</returns>
		public bool Supported() {
			if (this.p_interface != null)
				return true;
			return false;
		}
		/// <summary>
		/// Displays the action sheet
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="title">Title.</param>
		/// <param name="cancel">Cancel.</param>
		/// <param name="destruction">Destruction.</param>
		/// <param name="buttons">Buttons.</param>
		/// <param name="OnSelectAction">On select action.</param>
		public void DisplayActionSheet(Xamarin.Forms.Page sender, string title, string cancel, string destruction, string[] buttons, ActionSheetSelection OnSelectAction) {
			if (this.Supported())
				this.p_interface.DisplayActionSheet(sender, title, cancel, destruction, buttons, OnSelectAction);
			else
				this.DisplayNativeActionSheet(sender, title, cancel, destruction, buttons, OnSelectAction);
		}
		/// <summary>
		/// Displays the native action sheet.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="title">Title.</param>
		/// <param name="cancel">Cancel.</param>
		/// <param name="destruction">Destruction.</param>
		/// <param name="buttons">Buttons.</param>
		/// <param name="OnSelectAction">On select action.</param>
		private async void DisplayNativeActionSheet(Xamarin.Forms.Page sender, string title, string cancel, string destruction, string[] buttons, ActionSheetSelection OnSelectAction) {
			// The index is the chosen text's position in buttons. Cancel or destruction labels are
			// not in buttons, so they give -1. Duplicate labels report the first match. A
			// dismissal reports null and -1.
			var action = await sender.DisplayActionSheet(title, cancel, destruction, buttons);
			if (action != null)
			{
				var index = System.Array.IndexOf(buttons, action);
				OnSelectAction(action, index);
			} else
			{
				OnSelectAction(null, (-1));
			}
		}
	}
}
