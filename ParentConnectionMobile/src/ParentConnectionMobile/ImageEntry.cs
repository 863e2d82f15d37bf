/*
 * Builds two look-alike white, padded rows of an icon and text. ImageEntry wraps an editable Entry
 * that callers reach directly. ImageEntryButton shows a read-only label instead, switching between
 * the chosen Text and a grey Placeholder, and turns taps into its Clicked event.
 */
using System;
using Xamarin.Forms;

namespace ParentConnectionMobile
{
    /// <summary>
    /// An icon followed by a text entry, on a white row.
    /// </summary>
    public class ImageEntry : ContentView
    {
        public Entry Entry { get; }

        /// <summary>
        /// Text is read-only here and reads straight from the Entry, so callers set text through
        /// Entry.
        /// </summary>
        public string Text { get { return Entry.Text; } }

        public ImageEntry(string imageSource, string placeholder, bool isPassword)
        {
            Entry = new Entry { Placeholder = placeholder, IsPassword = isPassword, HorizontalOptions = LayoutOptions.FillAndExpand };
            BackgroundColor = Color.White;
            Padding = new Thickness(10, 5);
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { new Image { Source = imageSource, VerticalOptions = LayoutOptions.Center }, Entry }
            };
        }
    }

    /// <summary>
    /// Looks like an ImageEntry but shows a chosen Text, or the grey Placeholder while there is
    /// none; a tap raises Clicked so the owner can open a picker anchored at ButtonView.
    /// </summary>
    public class ImageEntryButton : ContentView
    {
        Image p_image;
        Label p_label;
        string p_imageSource;
        string p_placeholder;
        string p_text;

        public event EventHandler Clicked;

        public View ButtonView { get; }

        public ImageEntryButton()
        {
            p_image = new Image { VerticalOptions = LayoutOptions.Center };
            p_label = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
            AppStyle.FontOfSize(NamedSize.Medium).SetFont(p_label);
            StackLayout layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { p_image, p_label }
            };
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // Taps while IsEnabled is false, or with no Clicked handler, are dropped; the
                // sender passed on is this view, not the inner layout.
                if (IsEnabled && Clicked != null)
                    Clicked(this, e);
            };
            layout.GestureRecognizers.Add(tap);
            BackgroundColor = Color.White;
            Padding = new Thickness(10, 5);
            // ButtonView is the same layout as Content, so a picker anchored to it lines up with
            // the whole row.
            ButtonView = layout;
            Content = layout;
        }

        public string ImageSource
        {
            get { return p_imageSource; }
            set { p_imageSource = value; p_image.Source = value; }
        }

        public string Placeholder
        {
            get { return p_placeholder; }
            set { p_placeholder = value; ShowText(); }
        }

        public string Text
        {
            get { return p_text; }
            set { p_text = value; ShowText(); }
        }

        void ShowText()
        {
            // Both setters call this, so the label reflects whichever values are current: Text ""
            // with Placeholder "School" shows "School" in gray, and Text "Lincoln" shows "Lincoln"
            // in the default color.
            bool empty = string.IsNullOrEmpty(p_text);
            p_label.Text = empty ? p_placeholder : p_text;
            p_label.TextColor = empty ? Color.Gray : Color.Default;
        }
    }
}
