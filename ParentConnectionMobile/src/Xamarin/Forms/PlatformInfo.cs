/*
 * Maps the Device.RuntimePlatform string to a RuntimePlatform value; any name other than iOS,
 * Android or WinPhone gives Unknown.
 */
using Xamarin.Forms;

namespace Xamarin.Forms
{
	public static class PlatformInfo
	{
		public static RuntimePlatform OS
		{
			get
			{
				switch(Device.RuntimePlatform)
				{
					case "iOS":
						return RuntimePlatform.iOS;
					case "Android":
						return RuntimePlatform.Android;
					case "WinPhone":
						return RuntimePlatform.WinPhone;
					default:
						return RuntimePlatform.Unknown;
				}
			}
		}
	}
}
