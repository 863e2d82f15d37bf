/*
 * Resolves app folder locations and can make sure they exist on disk. GetPath asks the platform
 * IAppPaths service from DependencyService for the base folder, or uses GetPathDefault when none
 * is registered, then appends any extra segments through CombinePath; CreatePath does the same and
 * then creates the directory if it is absent.
 */
using System;
using Xamarin.Forms;
using System.IO;

namespace ParentConnectionMobile {
	public class AppPaths {
		private IAppPaths p_interface;
		public AppPaths() {
			p_interface = DependencyService.Get<IAppPaths>();
		}

        /// <summary>
        /// With no extra segments the base path is returned as is, which is null for a type
        /// GetPathDefault does not handle.
        /// </summary>
        public String GetPath(AppPathTypes pathType, params String[] paths) {
			string path;
			if (p_interface != null)
				path = p_interface.GetPath(pathType);
			else
				path = this.GetPathDefault(pathType);

            return CombinePath(path, paths);
        }

        public String CreatePath(AppPathTypes pathType, params String[] paths) => CreatePath(GetPath(pathType, paths));

        /// <summary>
        /// One to three segments use the fixed Path.Combine overloads; longer lists are copied into
        /// one array with the base first, so "a","b","c","d" becomes base joined with a, b, c and
        /// d.
        /// </summary>
        private String CombinePath(String path, params String[] paths) {
            if (paths == null || paths.Length <= 0)
                return path;
            switch (paths.Length) {
                case 1:
                    return System.IO.Path.Combine(path, paths[0]);
                case 2:
                    return System.IO.Path.Combine(path, paths[0], paths[1]);
                case 3:
                    return System.IO.Path.Combine(path, paths[0], paths[1], paths[2]);
                default:
                    var list = new System.Collections.Generic.List<String>();
                    list.Add(path);
                    foreach (var path2 in paths)
                        list.Add(path2);
                    return System.IO.Path.Combine(list.ToArray());
            }
        }

		/// <summary>
		/// Any exception from the check or creation is swallowed, so the path comes back whether or
		/// not the folder now exists.
		/// </summary>
		private String CreatePath(String path) {
			try
			{
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
			} catch {
				//Simply treat a failure when creating a directory as a failure to really care, 
				//since it is a .NET class that will already do this by nature, 
				//this is simply added to ensure that the directory actually exists.
			}

			return path;
		}

        /// <summary>
        /// Cache maps to a Caches folder under ApplicationData, Documents to the user profile, and
        /// AppRoot and BundlePath both to the profile's parent; other types give null.
        /// </summary>
        private string GetPathDefault(AppPathTypes pathType) {
			string path;
			switch (pathType)
			{
				case AppPathTypes.Cache:
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Caches");
					break;

				case AppPathTypes.Documents:
					path = (Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
					break;

				case AppPathTypes.AppRoot:
				case AppPathTypes.BundlePath:
					var parent = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)).Parent;
					path = (parent.FullName);
					break;

				default:
					return null;
			}
			return path;
        }

        private void Indent(System.Text.StringBuilder output, int indent) {
            for (int i = 0; i < indent; ++i)
                output.Append("   ");
        }
    }
}
