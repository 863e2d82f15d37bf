/*
 * Backs a pick list. ListItem pairs display text with a value and optional coordinates, and
 * ListItems keeps those items with the current selection. ListPage lists them in a ListView whose
 * source ShowItems rebuilds whenever the search text changes or a position fix arrives. A picked
 * row's index goes back into the ListItems passed to LoadItems. LoadItems builds the view; closing
 * after a pick only happens when DisplayPopover showed the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Telranix.Grades.Models;

namespace ParentConnectionMobile
{
    public class ListItem
    {
        public string Text { get; set; }
        public object Value { get; set; }
        public DistrictCoords Locations { get; set; }
    }

    /// <summary>
    /// Picker items with the current choice. SelectedIndex is -1 while nothing is chosen; a change
    /// raises SelectedIndexChanged unless FireSelectionEvent is off.
    /// </summary>
    public class ListItems : List<ListItem>
    {
        int p_selectedIndex = -1;

        public event Action SelectedIndexChanged;

        public bool FireSelectionEvent { get; set; } = true;

        public void Add(string text, object value)
        {
            Add(text, value, null);
        }

        public void Add(string text, object value, DistrictCoords locations)
        {
            Add(new ListItem { Text = text, Value = value, Locations = locations });
        }

        public int SelectedIndex
        {
            get { return p_selectedIndex; }
            set
            {
                // Setting the same index again raises nothing, so re-picking the current row does
                // not fire SelectedIndexChanged.
                if (p_selectedIndex != value)
                {
                    p_selectedIndex = value;
                    if (FireSelectionEvent && SelectedIndexChanged != null)
                        SelectedIndexChanged();
                }
            }
        }

        public string SelectedText { get { return p_selectedIndex > -1 ? this[p_selectedIndex].Text : ""; } }

        public object SelectedValue { get { return p_selectedIndex > -1 ? this[p_selectedIndex].Value : null; } }

        /// <summary>
        /// The new modifier hides List.Clear, so this reset runs only through a ListItems
        /// reference; it raises SelectedIndexChanged when the index was not already -1.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            SelectedIndex = -1;
        }
    }

    /// <summary>
    /// Lists ListItems to pick from, optionally with a search bar, grouped by first letter, or
    /// nearest first once the device position is known. Picking a row sets the items'
    /// SelectedIndex and closes the page when DisplayPopover showed it.
    /// </summary>
    public class ListPage : ContentPage
    {
        ListItems p_items;
        ListView p_listView;
        bool p_groupByLetter;
        List<string> p_searchTerms = new List<string>();
        LatLong p_position;
        Popover p_popover;
        Page p_hostPage;

        public void LoadItems(ListItems items, bool allowSearch, bool allowDistance, bool groupByLetter)
        {
            p_items = items;
            p_groupByLetter = groupByLetter;

            p_listView = new ListView(CachingStrategy.DefaultCachingStrategy);
            // Both bindings read the Key of each IGrouping that ShowItems builds when grouping by
            // letter.
            p_listView.GroupDisplayBinding = new Binding("Key");
            p_listView.GroupShortNameBinding = new Binding("Key");
            p_listView.ItemTemplate = new DataTemplate(typeof(TextCell));
            p_listView.ItemTemplate.SetBinding(TextCell.TextProperty, "Text");
            p_listView.ItemSelected += (sender, e) =>
            {
                if (e.SelectedItem != null)
                {
                    // Clearing the selection lets the same row be tapped again; that clear raises
                    // ItemSelected with null, which the check above skips.
                    p_listView.SelectedItem = null;
                    SelectItem((ListItem)e.SelectedItem);
                }
            };

            StackLayout layout = new StackLayout { Spacing = 0 };
            if (allowSearch)
            {
                SearchBar searchBar = new SearchBar();
                searchBar.TextChanged += (sender, e) =>
                {
                    // Each text change rebuilds the terms and refilters the whole list from
                    // p_items.
                    p_searchTerms = SearchUtility.GetSearchTerms(e.NewTextValue);
                    ShowItems();
                };
                layout.Children.Add(searchBar);
            }
            layout.Children.Add(p_listView);
            Content = layout;

            ShowItems();
            if (allowDistance)
                SetPositionAsync();
        }

        void ShowItems()
        {
            // With no search terms every item passes; otherwise SearchTermsMatch decides on the
            // item's Text.
            IEnumerable<ListItem> items = p_items.Where(item => p_searchTerms.Count == 0 || SearchUtility.SearchTermsMatch(item.Text, p_searchTerms));
            if (p_position != null)
            {
                // Items without locations go last.
                p_listView.IsGroupingEnabled = false;
                // Each item sorts by its shortest distance to any of its locations, so position
                // order replaces letter grouping; OrderBy is stable, so equal distances keep the
                // list's order.
                p_listView.ItemsSource = items.OrderBy(item => item.Locations != null && item.Locations.Count > 0 ? LatLong.MinimumDistanceTo(p_position, item.Locations) : double.MaxValue).ToList();
            }
            else if (p_groupByLetter)
            {
                p_listView.IsGroupingEnabled = true;
                // Sorted by Text before grouping, so groups come out in letter order: "apple" and
                // "Ash" both fall under "A", and items with empty text under "".
                p_listView.ItemsSource = items.OrderBy(item => item.Text).GroupBy(item => string.IsNullOrEmpty(item.Text) ? "" : item.Text.Substring(0, 1).ToUpper()).ToList();
            }
            else
                p_listView.ItemsSource = items.ToList();
        }

        /// <summary>
        /// Without a position fix the order stays as it is.
        /// </summary>
        async void SetPositionAsync()
        {
            // An async void method has no caller to receive errors, so failures such as a timeout
            // or denied permission are swallowed here.
            try
            {
                IGeolocator locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;
                Position position = await locator.GetPositionAsync(10000, null, false);
                if (position != null)
                {
                    // The position is kept, so searches typed afterwards stay in distance order.
                    p_position = new LatLong(position.Latitude, position.Longitude);
                    ShowItems();
                }
            }
            catch
            {
            }
        }

        protected virtual void SelectItem(ListItem item)
        {
            // IndexOf compares references, since ListItem does not override Equals, and searches
            // all items, so the index is right even while a search hides rows.
            p_items.SelectedIndex = p_items.IndexOf(item);
            // The index is set first, so SelectedIndexChanged handlers run before the page closes.
            Close();
        }

        /// <summary>
        /// Shows the list in a navigation page, colored like parentNav when there is one, as a
        /// popover at anchor where the platform has popovers, otherwise pushed modally on
        /// hostPage with a Cancel item.
        /// </summary>
        public void DisplayPopover(NavigationPage parentNav, Page hostPage, View anchor)
        {
            p_hostPage = hostPage;
            p_popover = new Popover();
            NavigationPage navigationPage = new NavigationPage(this);
            if (parentNav != null)
            {
                navigationPage.BarBackgroundColor = parentNav.BarBackgroundColor;
                navigationPage.BarTextColor = parentNav.BarTextColor;
            }
            if (!p_popover.Supported())
                ToolbarItems.Add(new ToolbarItem("Cancel", "", Close));
            p_popover.DisplayPopover(hostPage, anchor, navigationPage, new Size(320, 480), null);
        }

        void Close()
        {
            // Close does nothing unless DisplayPopover showed the page.
            if (p_popover != null)
            {
                if (p_popover.Supported())
                    p_popover.Dismiss(true);
                else
                    p_hostPage.Navigation.PopModalAsync();
            }
        }
    }
}
