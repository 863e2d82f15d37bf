using Xamarin.Forms;
namespace ParentConnectionMobile {
    /// <summary>
    /// An Information file in controling information about the Application 
    /// </summary>
    public class AppInfo {
        private string p_packagename;
        private string p_version;
        private string p_build;
        /// <summary>
        /// Each value is fetched once and cached. A null from the platform is not cached, so it is
        /// asked again on the next read.
        /// </summary>
        private IAppInfo p_instance;

        /// <summary>
        /// Gets the Package Name of the Application
        /// </summary>
        /// <value>The name of the package.</value>
        public string PackageName { get { if (this.p_packagename == null && this.p_instance != null) this.p_packagename = this.p_instance.GetPackageName(); return this.p_packagename; } }
        /// <summary>
        /// Gets the application version number.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get { if (this.p_version == null && this.p_instance != null) this.p_version = this.p_instance.GetVersion(); return this.p_version; } }
        /// <summary>
        /// Gets the application build number
        /// </summary>
        /// <value>The build.</value>
        public string Build { get { if (this.p_build == null && this.p_instance != null) this.p_build = this.p_instance.GetBuild(); return this.p_build; } }


        /// <summary>
        /// Returns 0 when no platform service is registered. SetBadgeNumber then does nothing.
        /// </summary>
        public int GetBadgeNumber() {
            if(this.p_instance != null)
                return this.p_instance.GetBadgeNumber();
            return 0;
        }

        public void SetBadgeNumber(int badgeNumber) { 
            if(this.p_instance != null)
                this.p_instance.SetBadgeNumber(badgeNumber);
        }
        
		public AppInfo() {
			this.p_instance = DependencyService.Get<IAppInfo>();
		}
	}
}
