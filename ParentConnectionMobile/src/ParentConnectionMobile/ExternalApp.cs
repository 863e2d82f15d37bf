using System;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Galmeza.WebAPIClient;

namespace ParentConnectionMobile
{
	/// <summary>
	/// Holds information about a custom URI Scheme for an external app or device service
	/// This allows us to virtually eliminate any per app or service hard coding in the mobile
	/// app. This also allows us to program the mobile app to take advantage of services from
	/// another app, e.g. to be able open native nav apps on the device.
	/// </summary>
	public class ExternalApp
	{
		public string UrlScheme{ get; set; }
		public string Url{ get; set; }
		public string AppId{ get; set; }

		/// <summary>
		/// Returns whatever the client yields for url. Exceptions from the request reach the caller
		/// through the awaited task.
		/// </summary>
		public static async Task<ExternalApp> Create(APIClient apiClient, string url)
		{
			//the url must point to a single External object
			return await apiClient.GetObjectAsync<ExternalApp>(url);
		}
	}
}
