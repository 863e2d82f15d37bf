/*
 * Wraps a root page in navigation; on Android the given title is shown as text, and on other
 * platforms the navigation bar logo image is shown instead.
 */
using Xamarin.Forms;

namespace ParentConnectionMobile
{
    public class LogoNavigationPage : NavigationPage
    {
        public LogoNavigationPage(Page root, string title)
            : base(root)
        {
            if (Device.OS == TargetPlatform.Android)
            {
                root.Title = title;
            }
            else
            {
                NavigationPage.SetTitleIcon(root, "NavigationBarLogo.png");
            }
        }
    }
}
