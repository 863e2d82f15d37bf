/*
 * Builds a paged grid of templated item views for ItemsSource and shows it in Content as a
 * PagedCarouselLayout. OnSizeAllocated and LayoutChildren record the size in lastWidth and
 * lastHeight and call RefreshLayout, which keeps the selected page and swaps in a new layout from
 * GetCarouselLayout. GetCarouselLayout asks GridViewPages how to split the items into pages, and
 * GetGridLayout turns each page into a column of rows from GetRowLayout, filled with GetIconView
 * cells and GetSpacer padding. Pager dot settings go straight to the current layout; grid settings
 * apply only at the next rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

namespace ParentConnectionMobile
{
	public class GridCarousel : ContentView
	{
		/// <summary>
		/// The changed callback fires only when a different list is assigned, so items added to or
		/// removed from the same list do not trigger a rebuild.
		/// </summary>
		public static BindableProperty ItemsSourceProperty = BindableProperty.Create ("ItemsSource", typeof(IList), typeof(GridCarousel), 
			                                                     null, 
			                                                     defaultBindingMode: BindingMode.OneWay, 
			                                                     propertyChanged: (bindable, oldValue, newValue) => ((GridCarousel)bindable).ItemsSourceChanged (), 
			                                                     propertyChanging: (bindable, oldValue, newValue) => ((GridCarousel)bindable).ItemsSourceChanging () 
		                                                     );

		/// <summary>
		/// This and the pager properties below it, up to OverlayPager, share one pattern: a change
		/// is copied onto the carousel now in Content, if there is one, and later rebuilds copy the
		/// current value in GetCarouselLayout.
		/// </summary>
		public static readonly BindableProperty ActivePagerDotOpacityProperty = BindableProperty.Create ("ActivePagerDotOpacity", typeof(double), typeof(GridCarousel), PagerIndicatorDots.ActiveDotOpacityProperty.DefaultValue,
			BindingMode.OneWay, null, propertyChanged: (bindable, oldValue, newValue) => {
			                                         GridCarousel control = (GridCarousel)bindable;
			                                         double value = (double)newValue;
			                                         PagedCarouselLayout layout = control.CarouselLayout;
			                                         if (null != layout)
				                                         layout.ActivePagerDotOpacity = value;
		                                         });

		public static readonly BindableProperty InactivePagerDotOpacityProperty = BindableProperty.Create ("InactivePagerDotOpacity", typeof(double), typeof(GridCarousel), PagerIndicatorDots.InactiveDotOpacityProperty.DefaultValue,
			BindingMode.OneWay, null, propertyChanged: (bindable, oldValue, newValue) => {
				GridCarousel control = (GridCarousel)bindable;
				double value = (double)newValue;
				PagedCarouselLayout layout = control.CarouselLayout;
				if (null != layout)
					layout.InactivePagerDotOpacity = value;
			});

		public static readonly BindableProperty ActivePagerDotColorProperty = BindableProperty.Create ("ActivePagerDotColor", typeof(Color), typeof(GridCarousel), PagerIndicatorDots.ActiveDotColorProperty.DefaultValue,
			BindingMode.OneWay, null, propertyChanged: (bindable, oldValue, newValue) => {
				GridCarousel control = (GridCarousel)bindable;
				Color value = (Color)newValue;
				PagedCarouselLayout layout = control.CarouselLayout;
				if (null != layout)
					layout.ActivePagerDotColor = value;
			});

		public static readonly BindableProperty InactivePagerDotColorProperty = BindableProperty.Create ("InactivePagerDotColor", typeof(Color), typeof(GridCarousel), PagerIndicatorDots.InactiveDotColorProperty.DefaultValue,
			BindingMode.OneWay, null, propertyChanged: (bindable, oldValue, newValue) => {
				GridCarousel control = (GridCarousel)bindable;
				Color value = (Color)newValue;
				PagedCarouselLayout layout = control.CarouselLayout;
				if (null != layout)
					layout.InactivePagerDotColor = value;
			});

		public static readonly BindableProperty PagerDotSizeProperty = BindableProperty.Create ("PagerDotSize", typeof(double), typeof(GridCarousel), PagerIndicatorDots.DotSizeProperty.DefaultValue,
			BindingMode.OneWay, null, propertyChanged: (bindable, oldValue, newValue) => {
				GridCarousel control = (GridCarousel)bindable;
				double value = (double)newValue;
				PagedCarouselLayout layout = control.CarouselLayout;
				if (null != layout)
					layout.PagerDotSize = value;
			});

		public static readonly BindableProperty OverlayPagerProperty = BindableProperty.Create ("OverlayPager", typeof(bool), typeof(GridCarousel), true,
			BindingMode.OneWay, null, propertyChanged: (bindable, oldValue, newValue) => {
				GridCarousel control = (GridCarousel)bindable;
				bool value = (bool)newValue;
				PagedCarouselLayout layout = control.CarouselLayout;
				if (null != layout)
					layout.OverlayPager = value;
			});

		/// <summary>
		/// The spacing, item size and row and column limit properties have no change callback, so a
		/// new value is used only when the grid is next rebuilt by a size change or a new
		/// ItemsSource.
		/// </summary>
		public static readonly BindableProperty HorizontalSpacingProperty = BindableProperty.Create ("HorizontalSpacing", typeof(double), typeof(GridCarousel), 16.0,
			BindingMode.OneWay, null);

		public static readonly BindableProperty VerticalSpacingProperty = BindableProperty.Create ("VerticalSpacing", typeof(double), typeof(GridCarousel), 8.0,
			BindingMode.OneWay, null);

		public static readonly BindableProperty ItemWidthProperty = BindableProperty.Create ("ItemWidth", typeof(double), typeof(GridCarousel), 100.0,
			BindingMode.OneWay, null);

		public static readonly BindableProperty ItemHeightProperty = BindableProperty.Create ("ItemHeight", typeof(double), typeof(GridCarousel), 100.0,
			BindingMode.OneWay, null);

		public static readonly BindableProperty MinColumnsProperty = BindableProperty.Create ("MinColumns", typeof(int), typeof(GridCarousel), 0,
			BindingMode.OneWay, null);

		public static readonly BindableProperty MaxColumnsProperty = BindableProperty.Create ("MaxColumns", typeof(int), typeof(GridCarousel), 0,
			BindingMode.OneWay, null);

		public static readonly BindableProperty MinRowsProperty = BindableProperty.Create ("MinRows", typeof(int), typeof(GridCarousel), 0,
			BindingMode.OneWay, null);

		public static readonly BindableProperty MaxRowsProperty = BindableProperty.Create ("MaxRows", typeof(int), typeof(GridCarousel), 0,
			BindingMode.OneWay, null);

		bool p_disableEvents;
		/// <summary>
		/// Set for the length of RefreshLayout, so a nested call made while a rebuild runs returns
		/// without doing anything.
		/// </summary>
		bool p_refreshing;

		public GridCarousel ()
		{

		}

		public IList ItemsSource {
			get { return (IList)GetValue (ItemsSourceProperty); }
			set { SetValue (ItemsSourceProperty, value); }
		}

		void ItemsSourceChanging()
		{
			var value = ItemsSource;
		}

		void OnChildAdded(Object sender, ElementEventArgs e)
		{
			if (p_disableEvents)
				return;

		}

		void OnChildRemoved(Object sender, ElementEventArgs e)
		{
			if (p_disableEvents)
				return;

		}

		/// <summary>
		/// -1 means no size has been seen yet; ItemsSourceChanged waits for a positive size, and
		/// the first size pass then builds the grid.
		/// </summary>
		double lastWidth = -1;
		double lastHeight = -1;

		void ItemsSourceChanged()
		{
			if (lastWidth > 0 && lastHeight > 0)
				RefreshLayout (lastWidth, lastHeight);
		}

		/// <summary>
		/// A plain property with no change handling, so a new template shows only after the next
		/// rebuild.
		/// </summary>
		public DataTemplate ItemTemplate { get; set; }

		public double ActivePagerDotOpacity
		{
			get { return (double)GetValue (ActivePagerDotOpacityProperty); }
			set { SetValue (ActivePagerDotOpacityProperty, value); }
		}

		public double InactivePagerDotOpacity
		{
			get { return (double)GetValue (InactivePagerDotOpacityProperty); }
			set { SetValue (InactivePagerDotOpacityProperty, value); }
		}

		public Color ActivePagerDotColor
		{
			get { return (Color)GetValue (ActivePagerDotColorProperty); }
			set { SetValue (ActivePagerDotColorProperty, value); }
		}

		public Color InactivePagerDotColor
		{
			get { return (Color)GetValue (InactivePagerDotColorProperty); }
			set { SetValue (InactivePagerDotColorProperty, value); }
		}

		public double PagerDotSize
		{
			get { return (double)GetValue (PagerDotSizeProperty); }
			set { SetValue (PagerDotSizeProperty, value); }
		}

		public bool OverlayPager
		{
			get { return (bool)GetValue (OverlayPagerProperty); }
			set { SetValue (OverlayPagerProperty, value); }
		}

		public double HorizontalSpacing
		{
			get { return (double)GetValue (HorizontalSpacingProperty); }
			set { SetValue (HorizontalSpacingProperty, value); }
		}

		public double VerticalSpacing
		{
			get { return (double)GetValue (VerticalSpacingProperty); }
			set { SetValue (VerticalSpacingProperty, value); }
		}

		public double ItemWidth
		{
			get { return (double)GetValue (ItemWidthProperty); }
			set { SetValue (ItemWidthProperty, value); }
		}

		public double ItemHeight
		{
			get { return (double)GetValue (ItemHeightProperty); }
			set { SetValue (ItemHeightProperty, value); }
		}

		public int MinColumns
		{
			get { return (int)GetValue (MinColumnsProperty); }
			set { SetValue (MinColumnsProperty, value); }
		}

		public int MaxColumns
		{
			get { return (int)GetValue (MaxColumnsProperty); }
			set { SetValue (MaxColumnsProperty, value); }
		}

		public int MinRows
		{
			get { return (int)GetValue (MinRowsProperty); }
			set { SetValue (MinRowsProperty, value); }
		}

		public int MaxRows
		{
			get { return (int)GetValue (MaxRowsProperty); }
			set { SetValue (MaxRowsProperty, value); }
		}

		/// <summary>
		/// Returns Content only when it is a PagedCarouselLayout; until the first rebuild there is
		/// none, so earlier pager changes reach the layout only through GetCarouselLayout.
		/// </summary>
		PagedCarouselLayout CarouselLayout
		{
			get {
				var c = this.Content;
				if (null == c)
					return null;
				if (c is PagedCarouselLayout)
					return (PagedCarouselLayout)c;
				return null;
			}
		}

		void RefreshLayout(double width, double height)
		{
			if (!p_refreshing)
			{
				p_refreshing = true;

				// The current page is read before Content is replaced so the same page stays
				// selected after a resize or a new list.
				var originalPage = 0;
				if (null != this.Content && this.Content is PagedCarouselLayout)
				{
					originalPage = ((PagedCarouselLayout)this.Content).SelectedIndex;
				}

				var carouselLayout = GetCarouselLayout (width, height);
				// Clamps the old page into the new range: old page 4 with 3 new pages gives 2.
				// With no pages, Count - 1 is -1, so the index becomes -1.
				carouselLayout.SelectedIndex = Math.Min (Math.Max(originalPage, 0), carouselLayout.Children.Count - 1);
				this.Content = carouselLayout;

				p_refreshing = false;
			}
		}

		/// <summary>
		/// Each call makes a new layout carrying the current pager settings; with no ItemsSource or
		/// no ItemTemplate it has no pages. Otherwise each page from GridViewPages becomes a
		/// ContentView wrapping that page's grid, added in page order.
		/// </summary>
		public PagedCarouselLayout GetCarouselLayout(double width, double height)
		{
			var carouselLayout = new PagedCarouselLayout 
			{ 
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				ActivePagerDotOpacity = this.ActivePagerDotOpacity,
				InactivePagerDotOpacity = this.InactivePagerDotOpacity,
				ActivePagerDotColor = this.ActivePagerDotColor,
				InactivePagerDotColor = this.InactivePagerDotColor,
				PagerDotSize = this.PagerDotSize,
				OverlayPager = this.OverlayPager
			};

			var itemsSource = ItemsSource;
			var dataTemplate = ItemTemplate;

			if (null != itemsSource && null != dataTemplate)
			{
				// GridViewPages gets the item count, spacing, available size, item size and row
				// and column limits; its pages supply the index range and the column count, row
				// count, column width and row height used below.
				var pages = new GridViewPages (itemsSource.Count, this.HorizontalSpacing, this.VerticalSpacing, 
					width, height, this.ItemWidth, this.ItemHeight,
					MinColumns, MaxColumns, MinRows, MaxRows);
				foreach (var page in pages)
				{
					var carouselPage = new ContentView();

					var stackLayout = this.GetGridLayout (dataTemplate, itemsSource, page);

					carouselPage.Content = stackLayout;
					carouselLayout.Children.Add (carouselPage);
				}
			}

			return carouselLayout;
		}

		/// <summary>
		/// Builds one page as a vertical stack of horizontal rows holding items StartIndex through
		/// EndIndex inclusive.
		/// </summary>
		public StackLayout GetGridLayout(DataTemplate dataTemplate, 
			IList itemsSource, GridViewPage page
		)
		{
			var table = new StackLayout 
			{ 
				Spacing = page.Pages.VerticalSpacing, 
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.StartAndExpand,
			};

			var row = this.GetRowLayout (page);
			// With Columns 3, Rows 2, StartIndex 0, EndIndex 4 and five items: items 0 to 2 fill
			// the first row; at i = 3 that row is full, so it is added and a new row takes items 3
			// and 4; after the loop that row gets one spacer and is added.
			for (var i = page.StartIndex; i <= page.EndIndex; i++)
			{
				// A row is closed only when the next item arrives, so the last row, full or not,
				// is handled after the loop.
				if (row.Children.Count == page.Pages.Columns)
				{
					// Rows beyond page.Pages.Rows are not added, so their items do not appear on
					// this page.
					if (table.Children.Count < page.Pages.Rows)
						table.Children.Add(row);
					row = GetRowLayout (page);
				}

				// Indices outside the list add no cell, leaving the row short so it is padded
				// after the loop.
				if (i >= 0 && i < itemsSource.Count)
				{
					var item = itemsSource [i];
					row.Children.Add( GetIconView(dataTemplate, page, item) );
				}
			}

			if (row.Children.Count > 0)
			{
				// Spacers one column wide fill the last row up to the full column count, so its
				// cells line up with the full, centered rows above.
				if (row.Children.Count < page.Pages.Columns)
				{
					var columnsCount = page.Pages.Columns - row.Children.Count;
					for (var c = 1; c <= columnsCount; c++)
					{
						row.Children.Add (GetSpacer (page));
					}
				}
				if (table.Children.Count < page.Pages.Rows)
					table.Children.Add(row);
			}

			return table;
		}

		/// <summary>
		/// Makes a new view from the template for each cell, binds it to the item and gives it the
		/// column width; its height comes from the row.
		/// </summary>
		View GetIconView(DataTemplate dataTemplate, GridViewPage page, 
			object item
		)
		{
			var view = (View)dataTemplate.CreateContent ();
			if (null != view)
				view.BindingContext = item;
			view.WidthRequest = page.Pages.ColumnWidth;
			return view;
		}

		public View GetSpacer(GridViewPage page)
		{
			var spacer = new ContentView{};
			spacer.WidthRequest = page.Pages.ColumnWidth;
			return spacer;
		}

		public StackLayout GetRowLayout(GridViewPage page)
		{
			// Cells are separated by the horizontal spacing, and the row is centered so a grid
			// narrower than the control sits in the middle.
			var row = new StackLayout { Spacing = page.Pages.HorizontalSpacing };
			row.HeightRequest = page.Pages.RowHeight;
			row.Orientation = StackOrientation.Horizontal;
			row.HorizontalOptions = LayoutOptions.CenterAndExpand;

			return row;
		}

		/// <summary>
		/// A size different from the last one seen triggers a rebuild; an equal size does nothing.
		/// </summary>
		protected override void LayoutChildren (double x, double y, double width, double height)
		{
			base.LayoutChildren (x, y, width, height);

			if (width != lastWidth || lastHeight != height)
			{
				lastWidth = width;
				lastHeight = height;
				RefreshLayout (width, height);
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated (width, height);

			// Padding is subtracted so the grid fits the area inside it; the result is compared
			// with and stored in the same fields LayoutChildren uses.
			width = width - Padding.HorizontalThickness;
			height = height - Padding.VerticalThickness;

			if (width != lastWidth || lastHeight != height)
			{
				lastWidth = width;
				lastHeight = height;
				RefreshLayout (width, height);
			}
		}
	}
}
