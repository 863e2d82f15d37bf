using System;
using Xamarin.Forms;
using System.Collections.Generic;
using ParentConnectionMobile.MobileUI;
using Newtonsoft.Json;
using Xamarin.Forms.PlatformConfiguration;

namespace ParentConnectionMobile
{
    /// <summary>
    /// Toolbar item information.
    /// </summary>
    public class ToolbarItemInfo
    {
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public string Icon { get; set; }

        /// <summary>
        /// Gets or sets the on click.
        /// </summary>
        /// <value>The on click.</value>
        public string OnClick { get; set; }

        /// <summary>
        /// Gets or sets the href.
        /// </summary>
        /// <value>The href.</value>
        public string Href { get; set; }

        /// <summary>
        /// Gets or sets the href target.
        /// </summary>
        /// <value>The href target.</value>
        public string HrefTarget { get; set; }

        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>The priority.</value>
        public int Priority { get; set; }

        /// <summary>
        /// Gets or sets the order.
        /// </summary>
        /// <value>The order.</value>
        public ToolbarItemOrder Order { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:ParentConnectionMobile.ToolbarItemInfo"/> is destructive.
        /// </summary>
        /// <value><c>true</c> if is destructive; otherwise, <c>false</c>.</value>
        public bool IsDestructive { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentConnectionMobile.ToolbarItemInfo"/> class.
        /// </summary>
        public ToolbarItemInfo()
        {
            // Data that omits these keys gets default ordering and a non-destructive item.
            Order = ToolbarItemOrder.Default;
            IsDestructive = false;
        }

        /// <summary>
        /// Gets the toolbar item.
        /// </summary>
        /// <returns>The toolbar item.</returns>
        /// <param name="context">Context.</param>
        public ToolbarItem GetToolbarItem(Context context)
        {
            // Each call builds a new item bound to the given context, and its clicks run through
            // that context's scripting.
            return new ExtendedToolbarItem(context, this);
        }
    }

    /// <summary>
    /// Extended toolbar item.
    /// </summary>
    public class ExtendedToolbarItem : ToolbarItem
    {
        /// <summary>
        /// Gets or sets the on click.
        /// </summary>
        /// <value>The on click.</value>
        public string OnClick;

        /// <summary>
        /// Gets or sets the href.
        /// </summary>
        /// <value>The href.</value>
        public string Href;

        /// <summary>
        /// Gets or sets the href target.
        /// </summary>
        /// <value>The href target.</value>
        public string HrefTarget;

        private Context p_context;

        /// <summary>
        /// Gets the context.
        /// </summary>
        /// <value>The context.</value>
        public Context Context
        {
            get { return p_context; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentConnectionMobile.ExtendedToolbarItem"/> class.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="item">Item.</param>
        public ExtendedToolbarItem(Context context, ToolbarItemInfo item)
        {
            p_context = context;
            
            // Empty text, empty icon, zero priority and false destructive count as not set and
            // leave the ToolbarItem defaults in place. Order is always copied.
            if (!String.IsNullOrEmpty(item.Text))
            {
                Text = item.Text;
            }

            if (!String.IsNullOrEmpty(item.Icon))
            {
                Icon = item.Icon;
            }

            if (item.Priority != 0)
            {
                Priority = item.Priority;
            }

            Order = item.Order;

            if (item.IsDestructive)
            {
                IsDestructive = item.IsDestructive;
            }

            OnClick = item.OnClick;
            Href = item.Href;
            HrefTarget = item.HrefTarget;
        }


        /// <summary>
        /// Called When Clicked.
        /// </summary>
        protected override void OnClicked()
        {
            // The base call raises the Clicked event first, so handlers attached to the item run
            // before the link or script is processed.
            base.OnClicked();
            p_context.Scripting.ProcessElementClick(p_context, Href, HrefTarget, OnClick, this);
        }
    }

    /// <summary>
    /// Represents the name and value of an item in a list.
    /// </summary>
    public class PageInfoValue
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentConnectionMobile.PageInfoValue"/> class.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="value">Value.</param>
        public PageInfoValue(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public PageInfoValue()
        {
        }
    }

    public class PageInfoValues : List<PageInfoValue>
    {
        public string GetValue(string name)
        {
            return GetValue(name, null);
        }

        public string GetValue(string name, string defaultValue)
        {
            int index = IndexOf(name);

            if (index > -1)
            {
                return this[index].Value;
            }

            return defaultValue;
        }

        public void SetValue(string name, string value)
        {
            int index = IndexOf(name);

            if (index > -1)
            {
                this[index].Value = value;
            }
            else
            {
                // SetValue never creates a duplicate, while AddValue always appends, even for a
                // name already present.
                AddValue(name, value);
            }
        }

        public void AddValue(string name, string value)
        {
            Add(new PageInfoValue(name, value));
        }

        public bool Contains(string name)
        {
            return IndexOf(name) > -1;
        }

        /// <summary>
        /// Searches from the end and ignores case. When AddValue has stored the same name twice,
        /// GetValue and SetValue act on the most recently added entry. A null name matches only
        /// entries whose Name is null.
        /// </summary>
        public int IndexOf(string name)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                if (String.Equals(name, this[i].Name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }
    }

    public class GridViewPage
    {
        public GridViewPages Pages { get; private set; }

        public int PageIndex { get; private set; }
        public int StartIndex { get; private set; }
        public int EndIndex { get; private set; }

        public GridViewPage(GridViewPages pages, int pageIndex, int startIndex, int endIndex)
        {
            Pages = pages;
            PageIndex = pageIndex;
            StartIndex = startIndex;
            EndIndex = endIndex;
        }
    }


    public class GridViewPages : List<GridViewPage>
    {
        public int ItemsPerPage { get; private set; }

        public double RowHeight { get; private set; }
        public double ColumnWidth { get; private set; }
        public int Rows { get; private set; }
        public int Columns { get; private set; }
        public double HorizontalSpacing { get; private set; }
        public double VerticalSpacing { get; private set; }

        public GridViewPages(int itemCount, double horizontalSpacing, double verticalSpacing, double width, double height, double itemWidth, double itemHeight, int minColumns, int maxColumns, int minRows, int maxRows)
        {
            HorizontalSpacing = horizontalSpacing;
            VerticalSpacing = verticalSpacing;

            // Counts the columns whose total width (items plus the gaps between them) stays
            // strictly under the available width. At least one column is kept even if a single
            // item is wider than the space. Example: width 100, item 30, spacing 5 gives 30 and
            // 65, both under 100. Then 100 ends the loop, so Columns is 2.
            int cols = 1;
            Columns = 1;
            double totalWidth = 0.0;
            do
            {
                totalWidth = (cols * itemWidth) + (cols - 1) * horizontalSpacing;

                if (totalWidth < width)
                {
                    Columns = cols;
                    cols++;
                }                
            }
            while (totalWidth < width);

            // Rows are counted the same way from the item height, vertical spacing and available
            // height.
            int rows = 1;
            Rows = 1;
            double totalHeight = 0.0;
            do
            {
                totalHeight = (rows * itemHeight) + (rows - 1) * verticalSpacing;

                if (totalHeight < height)
                {
                    Rows = rows;
                    rows++;
                }
            }
            while (totalHeight < height);

            // A minimum or maximum of zero or less means no limit. The maximum is applied after
            // the minimum, so it wins when the minimum is larger.
            if ((minColumns > 0) && (Columns < minColumns))
            {
                Columns = minColumns;
            }

            if ((maxColumns > 0) && (Columns > maxColumns))
            {
                Columns = maxColumns;
            }

            if ((minRows > 0) && (Rows < minRows))
            {
                Rows = minRows;
            }

            if ((maxRows > 0) && (Rows > maxRows))
            {
                Rows = maxRows;
            }

            // Cells are stretched to fill the space left after the gaps, so they can differ from
            // the requested item size. Example: width 100, spacing 5 and 2 columns give (100 - 5)
            // / 2 = 47.5.
            ColumnWidth = (width - (Columns - 1) * horizontalSpacing) / Columns;
            RowHeight = (height - (Rows - 1) * verticalSpacing) / Rows;
            ItemsPerPage = Rows * Columns;

            int pages = 1;


            // At least one page is always produced, even with no items. Example: 10 items at 4 per
            // page gives ceil(2.5) = 3 pages.
            if ((itemCount > ItemsPerPage) && (ItemsPerPage > 0))
            {
                pages = (int) Math.Ceiling((decimal)itemCount / (decimal)ItemsPerPage);
            }

            for (int p = 0; p < pages; p++)
            {
                int startingIndex = p * ItemsPerPage;
                // EndIndex is inclusive and the last page stops at the final item. For 10 items at
                // 4 per page the pages span 0-3, 4-7 and 8-9. With zero items the single page
                // spans 0 to -1.
                int finalIndex = Math.Min(startingIndex + (ItemsPerPage - 1), itemCount - 1);

                Add(new GridViewPage(this, p, startingIndex, finalIndex));
            }
        }
    }
}
