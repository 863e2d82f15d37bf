/*
 * Gives shared code device facts by forwarding to a platform IDeviceInfo service from
 * DependencyService, returning null or false when none is registered. Version checks wrap the OS
 * version string in a VersionInfo, and the platform flags read Device.OS once and cache it.
 */
using Xamarin.Forms;
using System;
namespace ParentConnectionMobile {
    public class DeviceInfo {
		private IDeviceInfo p_interface;
		private TargetPlatform p_platform;
		private bool p_platformInitialized;
		public DeviceInfo() {
			this.p_interface = DependencyService.Get<IDeviceInfo>();
        }

        /// <summary>
        /// Checks the OS version is greater than or equal to the given version
        /// </summary>
        /// <param name="version">Version.</param>
        public bool CheckOSVersion(params int[] version) {
            // The string passed to VersionInfo is null when no service is registered.
            return this.GetOSVersionInfo().CheckVersion(version);
        }
        public VersionInfo GetOSVersionInfo() {
            return new VersionInfo(this.GetOSVersion());
        }

        public String GetOSVersion() {
            if (this.p_interface != null)
				return this.p_interface.GetOSVersion();
			return null;
		}

        public String GetDeviceModel() {
			if (this.p_interface != null)
				return this.p_interface.GetDeviceModel();
			return null;
		}
        public String GetManufacturer() {
			if (this.p_interface != null)
				return this.p_interface.GetManufacturer();
			return null;
		}

        public String GetLanguage() {
			if (this.p_interface != null)
				return this.p_interface.GetLanguage();
			return null;
		}

        public bool IsSimulator() {
            if (this.p_interface != null)
                return this.p_interface.IsSimulator();
            return false;
        }

		/// <summary>
		/// The boolean marks whether p_platform holds a read value, since the enum field's default
		/// alone cannot show that.
		/// </summary>
		private TargetPlatform GetPlatform() { 
			if (!this.p_platformInitialized) {
				this.p_platform = Device.OS;
				this.p_platformInitialized = true;
			}
			return this.p_platform;
        }

		public bool IsiOS { get { return this.GetPlatform() == TargetPlatform.iOS; } }

		public bool IsAndroid { get { return this.GetPlatform() == TargetPlatform.Android; } }
	}
}
