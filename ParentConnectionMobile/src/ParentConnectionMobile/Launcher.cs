using Xamarin.Forms;

namespace ParentConnectionMobile
{
	using Xamarin.Forms;

	/// <summary>
	/// Thin wrapper over the platform ILauncher service; every method returns false when no
	/// implementation is registered.
	/// </summary>
	public class Launcher
	{
		ILauncher p_interface;

		public Launcher()
		{
			p_interface = DependencyService.Get<ILauncher>();
		}

		/// <summary>
		/// Returns whether device can open the specified url.
		/// </summary>
		/// <param name="url">URL.</param>
		public bool CanOpenURL(string url)
		{
			if (p_interface != null)
			{
				return p_interface.CanOpenURL(url);
			}
			return false;
		}

		/// <summary>
		/// Launches the specified url.
		/// </summary>
		/// <param name="url">URL.</param>
		public bool OpenURL(string url)
		{
			if (p_interface != null)
			{
				// The result is whatever the platform reports, and exceptions from the platform
				// call reach the caller.
				return p_interface.OpenURL(url);
			}
			return false;
		}

		/// <summary>
		/// Specifies whether the application associated with the specified application opt to open.
		/// </summary>
		/// <param name="appId">App identifier.</param>
		public bool CanOpenAppId(string appId)
		{
			if (p_interface != null)
			{
				return p_interface.CanOpenAppId(appId);
			}
			return false;
		}

		/// <summary>
		/// Opens the application associated with the specified app id.
		/// </summary>
		/// <param name="appId">App identifier.</param>
		public bool OpenAppId(string appId)
		{
			if (p_interface != null)
			{
				return p_interface.OpenAppId(appId);
			}
			return false;
		}
	}
}
