// Stand-in for the XLabs packages (XLabs.Platform, XLabs.Forms): only the network check and the
// ExtendedEntry base that the app uses. Not the real package.
using System.Linq;
using System.Net.NetworkInformation;

namespace XLabs.Platform.Services
{
    public class Network
    {
        /// <summary>
        /// True when any network interface other than loopback is up.
        /// </summary>
        public bool IsReachable()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Any(networkInterface =>
                networkInterface.OperationalStatus == OperationalStatus.Up &&
                networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }
    }
}

namespace XLabs.Forms.Controls
{
    public class ExtendedEntry : Xamarin.Forms.Entry
    {
    }
}
