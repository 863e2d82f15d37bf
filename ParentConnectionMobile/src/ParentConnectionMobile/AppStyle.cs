/*
 * Central styling for labels: picks per-platform fonts, holds the app's colors as hex strings, and
 * builds labels that are either bound to a property or given fixed text. Every label factory goes
 * through ApplyStyle, which sets font, colors, alignment and wrapping according to a LabelStyle.
 * FontOfSize decides how bold or italic is expressed. On iOS it is folded into a font face name;
 * elsewhere it is passed as attributes alongside the size. The color fields are read when
 * ApplyStyle runs, so changing one affects only labels styled after the change.
 */
using Xamarin.Forms;
using System.Runtime.CompilerServices;

namespace ParentConnectionMobile
{
    static public class AppStyle
    {
        /// <summary>
        /// Maps FontAttributes flags to an iOS face name. Single flags and None have their own
        /// cases, and Bold combined with Italic is reached only through default. Any other value
        /// falls back to the light face, the same as None.
        /// </summary>
        static private string iOSFontName(FontAttributes attributes)
        {
            switch (attributes)
            {
                case FontAttributes.Bold:
                    return "HelveticaNeue-Bold";

                case FontAttributes.Italic:
                    return "HelveticaNeue-Italic";

                case FontAttributes.None:
                    return "HelveticaNeue-Light";

                default:
                    if (attributes == (FontAttributes.Bold | FontAttributes.Italic))
                    {
                        return "HelveticaNeue-BoldItalic";
                    }
                    else
                    {
                        return "HelveticaNeue-Light";
                    }
            }
        }

        static public string RefreshToolbarImage()
        {
            return "Refresh.png";
        }

        /// <summary>
        /// Shorthand for a plain weight at a named size; on iOS this selects the light face.
        /// </summary>
        static public FontStyle FontOfSize(NamedSize size)
        {
            return FontOfSize(size, FontAttributes.None);
        }

        /// <summary>
        /// On iOS the attributes become part of the face name, so FontStyle gets no separate
        /// attribute value. Android and every other platform get the size and attributes unchanged.
        /// </summary>
        static public FontStyle FontOfSize(NamedSize size, FontAttributes attributes)
        {
            switch (Device.OS)
            {
                case TargetPlatform.iOS:
                    return new FontStyle(iOSFontName(attributes), size);

                case TargetPlatform.Android:
                    return new FontStyle(size, attributes);

                default:
                    return new FontStyle(size, attributes);
            }
        }

        static public FontStyle FontOfSize(double size)
        {
            return FontOfSize(size, FontAttributes.None);
        }

        /// <summary>
        /// Same platform split as the NamedSize overload, but for an explicit point size such as
        /// the 52, 28 and 12 used in ApplyStyle.
        /// </summary>
        static public FontStyle FontOfSize(double size, FontAttributes attributes)
        {
            switch (Device.OS)
            {
                case TargetPlatform.iOS:
                    return new FontStyle(iOSFontName(attributes), size);

                case TargetPlatform.Android:
                    return new FontStyle(size, attributes);

                default:
                    return new FontStyle(size, attributes);
            }
        }

        /// <summary>
        /// Text is bound to bindingName on whatever BindingContext the label later receives, such
        /// as a list row's item, and the label is then styled.
        /// </summary>
        static public Label BoundLabel(LabelStyle labelStyle, string bindingName)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, bindingName);
            return ApplyStyle(labelStyle, label);
        }

        /// <summary>
        /// Horizontal options are set after styling, so they override any alignment the style
        /// chose, for example the Center that BigChar sets.
        /// </summary>
        static public Label BoundLabel(LabelStyle labelStyle, string bindingName, LayoutOptions horizontalOptions)
        {
            var label = BoundLabel(labelStyle, bindingName);
            label.HorizontalOptions = horizontalOptions;
            return label;
        }

        /// <summary>
        /// Same as BoundLabel, but with fixed text instead of a binding.
        /// </summary>
        static public Label TextLabel(LabelStyle labelStyle, string text)
        {
            var label = new Label { Text = text };
            return ApplyStyle(labelStyle, label);
        }

        /// <summary>
        /// As with the bound overload, the alignment given here wins over the style's.
        /// </summary>
        static public Label TextLabel(LabelStyle labelStyle, string text, LayoutOptions horizontalOptions)
        {
            var label = TextLabel(labelStyle, text);
            label.HorizontalOptions = horizontalOptions;
            return label;
        }

        /// <summary>
        /// Colors are hex strings parsed with Color.FromHex each time a label is styled. They are
        /// public mutable fields, not constants.
        /// </summary>
        static public string HighlightColor = "#017afe";
        static public string StudentHeaderBackgroundColor = "#efeff4";
        static public string StudentHeaderTextColor = "#000000";
        static public string LoginMessageTextColor = "#808080";
        static public string TextColor = "#000000";
        static public string DetailTextColor = "#444444";
        static public string ValueTextColor = "#808080";
        static public string EmailLinkTextColor = "#007aff";
        static public string StudentListBackgroundColor = "#3e4046";
        static public string StudentSidebarSectionBackgroundColor = "#383A3F";
        static public string StudentSidebarSectionTextColor = "#979797";
        static public string StudentSidebarSelectedTextColor = "#ffffff";
        static public string StudentSidebarSelectedDetailColor = "#ABABAB";
        static public string StudentSidebarUnselectedTextColor = "#808080";
        static public string StudentSidebarUnselectedDetailColor = "#777777";

        // Use this function to intercept label creation and set special styles per platform for labels
        static public Label ApplyStyle(LabelStyle labelStyle, Label label)
        {
            // Modifies and returns the same label instance. The header styles use the light header
            // background, while SectionHeader, UserLabel and UserDetailLabel use the darker
            // sidebar backgrounds. A style with no case leaves the label untouched.
            switch (labelStyle)
            {
                // Uses an explicit 52-point size instead of a named size, and centers the label
                // horizontally.
                case LabelStyle.BigChar:
                    FontOfSize(52).SetFont(label);
                    label.HorizontalOptions = LayoutOptions.Center;
                    label.TextColor = Xamarin.Forms.Color.FromHex(HighlightColor);
                    break;


                // NoWrap keeps the grade on a single line instead of wrapping it onto a second
                // one.
                case LabelStyle.AssignmentGrade:
                    FontOfSize(NamedSize.Large).SetFont(label);
                    label.TextColor = Xamarin.Forms.Color.FromHex(HighlightColor);
                    label.VerticalOptions = LayoutOptions.Center;
                    label.LineBreakMode = LineBreakMode.NoWrap;
                    break;


                case LabelStyle.Details:
                    FontOfSize(NamedSize.Micro).SetFont(label);
                    label.TextColor = Xamarin.Forms.Color.FromHex(DetailTextColor);
                    break;


                case LabelStyle.LargeTitle:
                    FontOfSize(NamedSize.Medium).SetFont(label);
                    label.TextColor = Xamarin.Forms.Color.FromHex(TextColor);
                    break;


                case LabelStyle.MedChar:
                    FontOfSize(28).SetFont(label);
                    label.TextColor = Xamarin.Forms.Color.FromHex(HighlightColor);
                    label.VerticalOptions = LayoutOptions.Center;
                    label.LineBreakMode = LineBreakMode.NoWrap;
                    break;


                // StudentHeaderTitle, StudentName and SubDetails share the header background color
                // and centered expanding alignment; they differ only in font size and text color.
                case LabelStyle.StudentHeaderTitle:
                    FontOfSize(NamedSize.Medium).SetFont(label);
                    label.BackgroundColor = Xamarin.Forms.Color.FromHex(AppStyle.StudentHeaderBackgroundColor);
                    label.TextColor = Xamarin.Forms.Color.FromHex(AppStyle.StudentHeaderTextColor);
                    label.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    break;


                case LabelStyle.StudentName:
                    FontOfSize(NamedSize.Small).SetFont(label);
                    label.BackgroundColor = Xamarin.Forms.Color.FromHex(AppStyle.StudentHeaderBackgroundColor);
                    label.TextColor = Xamarin.Forms.Color.FromHex(AppStyle.DetailTextColor);
                    label.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    break;


                case LabelStyle.SubDetails:
                    FontOfSize(NamedSize.Micro).SetFont(label);
                    label.BackgroundColor = Xamarin.Forms.Color.FromHex(AppStyle.StudentHeaderBackgroundColor);
                    label.TextColor = Xamarin.Forms.Color.FromHex(AppStyle.DetailTextColor);
                    label.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    break;


                // Sidebar styles fill the available width and truncate at the tail instead of
                // wrapping, so long text stays on one line.
                case LabelStyle.SectionHeader:
                    FontOfSize(NamedSize.Micro).SetFont(label);
                    label.BackgroundColor = Xamarin.Forms.Color.FromHex(AppStyle.StudentSidebarSectionBackgroundColor);
                    label.TextColor = Xamarin.Forms.Color.FromHex(AppStyle.StudentSidebarSectionTextColor);
                    label.HorizontalOptions = LayoutOptions.FillAndExpand;
                    label.VerticalOptions = LayoutOptions.Center;
                    label.LineBreakMode = LineBreakMode.TailTruncation;
                    break;


                // UserLabel sets no text color, so the label keeps whatever color it already had.
                case LabelStyle.UserLabel:
                    FontOfSize(NamedSize.Small).SetFont(label);
                    label.BackgroundColor = Xamarin.Forms.Color.FromHex(AppStyle.StudentListBackgroundColor);
                    label.HorizontalOptions = LayoutOptions.FillAndExpand;
                    label.VerticalOptions = LayoutOptions.Center;
                    label.LineBreakMode = LineBreakMode.TailTruncation;
                    break;


                // Bold goes through FontOfSize here, so on iOS it becomes the bold face name.
                case LabelStyle.UserDetailLabel:
                    FontOfSize(12, FontAttributes.Bold).SetFont(label);
                    label.BackgroundColor = Xamarin.Forms.Color.FromHex(AppStyle.StudentListBackgroundColor);
                    label.HorizontalOptions = LayoutOptions.FillAndExpand;
                    label.VerticalOptions = LayoutOptions.Center;
                    label.LineBreakMode = LineBreakMode.TailTruncation;
                    break;


                default:
                    break;
            }
            return label;
        }


        /// <summary>
        /// Returns a new Thickness on each read: 2 units top and bottom, none left and right.
        /// </summary>
        static public Thickness StudentHeaderPadding { get { return new Thickness(0, 2, 0, 2); } }
    }
}
