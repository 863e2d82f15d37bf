using Xamarin.Forms;

namespace ParentConnectionMobile
{
    /// <summary>
    /// A TabbedPage whose tab bar colors are set as TabBackgroundColor and TintColor (the selected
    /// tab's color).
    /// </summary>
    public class ExtendedTabbedPage : TabbedPage
    {
        public Color TabBackgroundColor
        {
            get { return BarBackgroundColor; }
            set { BarBackgroundColor = value; }
        }

        public Color TintColor
        {
            get { return SelectedTabColor; }
            set { SelectedTabColor = value; }
        }
    }
}
