using Xamarin.Forms;

namespace ParentConnectionMobile
{
	using Xamarin.Forms;

	public class Pasteboard
	{
		IPasteboard p_interface;

		public Pasteboard()
		{
			p_interface = DependencyService.Get<IPasteboard>();
		}

		/// <summary>
		/// Gets a value indicating whether this instance can set text to the device pasteboard.
		/// </summary>
		/// <value><c>true</c> if this instance can set text; otherwise, <c>false</c>.</value>
		public bool CanSetText()
		{
			// This only checks that a platform service is registered; SetText can still return
			// false.
			return p_interface != null;
		}

		/// <summary>
		/// Sets the device pasteboard text to the specified text, if possible.
		/// </summary>
		/// <returns><c>true</c>, if successul otherwise, <c>false</c>.</returns>
		/// <param name="text">Text.</param>
		public bool SetText(string text)
		{
			if (p_interface != null)
			{
				try
				{
					// Exceptions from the platform are reported as false.
					return p_interface.SetText(text);
				}
				catch
				{
				}
			}
			return false;
		}
	}
}
