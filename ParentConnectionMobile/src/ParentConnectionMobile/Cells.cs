using System.Collections.Generic;
using Xamarin.Forms;

namespace ParentConnectionMobile
{
    /// <summary>
    /// The app's list templates bind every value they show, so their cells can be recycled.
    /// </summary>
    public static class CachingStrategy
    {
        public static ListViewCachingStrategy DefaultCachingStrategy = ListViewCachingStrategy.RecycleElement;
    }

    public enum CellAccessoryType
    {
        DisclosureIndicator
    }

    /// <summary>
    /// A ViewCell with the separator, background and accessory settings the platform renderer
    /// applies.
    /// </summary>
    public class ExtendedViewCell : ViewCell
    {
        public Color SeparatorColor { get; set; }
        public Color BackgroundColor { get; set; }
        public bool ShowAccessory { get; set; }
        public CellAccessoryType AccessoryType { get; set; }
    }

    /// <summary>
    /// A name on the left and its value on the right in the value color, given as text or as
    /// binding paths.
    /// </summary>
    public class NameValueCell : ViewCell
    {
        Label p_name;
        Label p_value;

        public NameValueCell()
        {
            p_name = new Label { VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.NoWrap };
            AppStyle.FontOfSize(NamedSize.Medium).SetFont(p_name);
            p_value = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.EndAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
            AppStyle.FontOfSize(NamedSize.Medium).SetFont(p_value);
            p_value.TextColor = Color.FromHex(AppStyle.ValueTextColor);
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 0),
                Children = { p_name, p_value }
            };
        }

        public NameValueCell(string name, string value) : this()
        {
            p_name.Text = name;
            p_value.Text = value;
        }

        public void SetNameBinding(string path)
        {
            p_name.SetBinding(Label.TextProperty, path);
        }

        public void SetValueBinding(string path)
        {
            p_value.SetBinding(Label.TextProperty, path);
        }
    }

    /// <summary>
    /// The settings page's two kinds of rows, as their own types so a platform renderer can style each.
    /// </summary>
    public class DetailCell : ViewCell
    {
    }

    public class ButtonCell : ViewCell
    {
    }

    public class ListViewItems : List<ListViewItem>
    {
    }

    /// <summary>
    /// Values by key, bound through indexer paths such as "[Name]", and the object the row
    /// stands for.
    /// </summary>
    public class ListViewItem : Dictionary<string, string>
    {
        public object Context { get; set; }
    }
}
