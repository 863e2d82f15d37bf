// Stand-in for the SegmentedControls package (its iOS SegmentedControlView and its multi-platform
// SegmentControl): each draws its segments as a row of Xamarin.Forms buttons, the selected one
// filled with the tint colour; a tap selects. Not the real package.
using System;
using Xamarin.Forms;

namespace SegmentedControls
{
    static class SegmentRow
    {
        public static StackLayout Create()
        {
            return new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        }

        public static void Add(StackLayout row, string text, Action<int> tapped)
        {
            Button button = new Button { Text = text, HorizontalOptions = LayoutOptions.FillAndExpand, BorderWidth = 1 };
            button.Clicked += (sender, e) => tapped(row.Children.IndexOf(button));
            row.Children.Add(button);
        }

        public static void Paint(StackLayout row, int selected, Color tint)
        {
            for (int i = 0; i < row.Children.Count; i++)
            {
                Button button = (Button)row.Children[i];
                button.BorderColor = tint;
                button.BackgroundColor = i == selected ? tint : Color.Transparent;
                button.TextColor = i == selected ? Color.White : tint;
            }
        }
    }
}

namespace SegmentedControls.iOS
{
    public class SegmentedControlView : ContentView
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(int), typeof(SegmentedControlView), 0, propertyChanged: (bindable, oldValue, newValue) => ((SegmentedControlView)bindable).Paint());

        readonly StackLayout p_row = SegmentRow.Create();
        string[] p_segmentItems = new string[0];
        Color p_tintColor = Color.Default;

        public SegmentedControlView()
        {
            Content = p_row;
        }

        public int SelectedItem
        {
            get { return (int)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public Color TintColor
        {
            get { return p_tintColor; }
            set { p_tintColor = value; Paint(); }
        }

        public string[] SegmentItems
        {
            get { return p_segmentItems; }
            set
            {
                p_segmentItems = value;
                p_row.Children.Clear();
                foreach (string item in value)
                {
                    SegmentRow.Add(p_row, item, index => SelectedItem = index);
                }
                Paint();
            }
        }

        void Paint()
        {
            SegmentRow.Paint(p_row, SelectedItem, TintColor);
        }
    }
}

namespace SegmentedControls.MultiPlatform
{
    public class SegmentControl : ContentView
    {
        public static readonly BindableProperty SelectedSegmentProperty = BindableProperty.Create(nameof(SelectedSegment), typeof(int), typeof(SegmentControl), 0, propertyChanged: (bindable, oldValue, newValue) => ((SegmentControl)bindable).OnSelectedSegmentChanged((int)newValue));

        readonly StackLayout p_row = SegmentRow.Create();
        Color p_tintColor = Color.Default;

        public event EventHandler<int> SelectedSegmentChanged;

        public SegmentControl()
        {
            Content = p_row;
        }

        public int SelectedSegment
        {
            get { return (int)GetValue(SelectedSegmentProperty); }
            set { SetValue(SelectedSegmentProperty, value); }
        }

        public Color TintColor
        {
            get { return p_tintColor; }
            set { p_tintColor = value; Paint(); }
        }

        public void AddSegment(string text)
        {
            SegmentRow.Add(p_row, text, index => SelectedSegment = index);
            Paint();
        }

        public void RemoveAt(int index)
        {
            p_row.Children.RemoveAt(index);
            Paint();
        }

        public void Clear()
        {
            p_row.Children.Clear();
        }

        void OnSelectedSegmentChanged(int segment)
        {
            Paint();
            SelectedSegmentChanged?.Invoke(this, segment);
        }

        void Paint()
        {
            SegmentRow.Paint(p_row, SelectedSegment, TintColor);
        }
    }
}
