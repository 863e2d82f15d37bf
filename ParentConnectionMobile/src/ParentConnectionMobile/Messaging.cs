using Xamarin.Forms;

namespace ParentConnectionMobile
{
	using Xamarin.Forms;

	/// <summary>
	/// Wraps the platform IMessaging service. The Can checks return false both when no service is
	/// registered and when the check throws, so false does not tell which case occurred.
	/// </summary>
	public class Messaging
	{
		IMessaging p_interface;

		public Messaging()
		{
			p_interface = DependencyService.Get<IMessaging>();
		}

		/// <summary>
		/// Determines whether email is configured on the device.
		/// </summary>
		/// <returns><c>true</c> if this instance can send email; otherwise, <c>false</c>.</returns>
		public bool CanSendEmail()
		{
			try
			{
				if (p_interface != null)
				{
					return p_interface.CanSendEmail();
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether SMS texting is configured on the device.
		/// </summary>
		/// <returns><c>true</c> if this instance can send text; otherwise, <c>false</c>.</returns>
		public bool CanSendText()
		{
			try
			{
				if (p_interface != null)
				{
					return p_interface.CanSendText();
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns true if device is configured to handle making phone calls.
		/// </summary>
		/// <returns><c>true</c>, if can make call was caned, <c>false</c> otherwise.</returns>
		public bool CanMakeCall()
		{
			try
			{
				if (p_interface != null)
				{
					return p_interface.CanMakeCall();
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Sends an email to the specified list of recipients - the method returns immediately.
		/// </summary>
		/// <param name="recipients">Recipients.</param>
		/// <param name="subject">Subject.</param>
		/// <param name="body">Body.</param>
		/// <param name="isHtml">If set to <c>true</c> is html.</param>
		public void SendEmail(Page page, string[] recipients, string subject, string body, bool isHtml)
		{
			// Animation defaults to true.
			SendEmail(page, recipients, subject, body, isHtml, true);
		}

		/// <summary>
		/// Sends the email to the list of recipients - the method returns immediately.
		/// </summary>
		/// <param name="page">The current application page.</param>
		/// <param name="recipients">Recipients.</param>
		/// <param name="subject">Subject.</param>
		/// <param name="body">Body.</param>
		/// <param name="isHtml">If set to <c>true</c> is html.</param>
		/// <param name="animated">If set to <c>true</c> animated.</param>
		public void SendEmail(Page page, string[] recipients, string subject, string body, bool isHtml, bool animated)
		{
			try
			{
				if (p_interface != null)
				{
					// Failures are swallowed and nothing is returned, so the caller cannot tell
					// whether the compose screen opened; check CanSendEmail first.
					p_interface.SendEmail(page, recipients, subject, body, isHtml, animated);
				}
			}
			catch
			{
				// do nothing
			}
		}

		/// <summary>
		/// Sends a test message to the list of recipients - the method returns immediately.
		/// </summary>
		/// <param name="page">The current application page.</param>
		/// <param name="recipients">Recipients.</param>
		/// <param name="body">Body.</param>
		public void SendText(Page page, string[] recipients, string body)
		{
			SendText(page, recipients, body, true);
		}

		/// <summary>
		/// Sends a test message to the list of recipients - the method returns immediately.
		/// </summary>
		/// <param name="page">The current application page.</param>
		/// <param name="recipients">Recipients.</param>
		/// <param name="body">Body.</param>
		/// <param name="animated">If set to <c>true</c> animated.</param>
		public void SendText(Page page, string[] recipients, string body, bool animated)
		{
			try
			{
				if (p_interface != null)
				{
					// Failures are swallowed with no result, as in SendEmail; check CanSendText
					// first.
					p_interface.SendText(page, recipients, body, animated);
				}
			}
			catch
			{
				// do nothing
			}
		}

		/// <summary>
		/// Treat the specified string as a phone number and launch the phone dialer to call it.
		/// </summary>
		/// <param name="phonenumber">Phone number.</param>
		public void MakeCall(string phonenumber)
		{
			try
			{
				if (p_interface != null)
				{
					// The number is passed through unchanged, with no format check here.
					p_interface.MakeCall(phonenumber);
				}
			}
			catch
			{
				// do nothing
			}
		}
	}
}
