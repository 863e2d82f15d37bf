/*
 * Holds one page of a grid: its row and column counts, its cell sizes and the slice of the
 * options' items shown on that page. The constructor copies items from startIndex through endIndex
 * inclusive, so both bounds must be valid indices into Items. For example, a start of 6 and an end
 * of 11 gives six icons. When the options have no items, the page has no icons.
 */
using System.Collections.Generic;

using ParentConnectionMobile.Models;

namespace ParentConnectionMobile
{
    /// <summary>
    /// Provides a page based upon size.
    /// </summary>
    public class GridPageChild
    {
        #region Private members
        private GridOptions         p_gridOptions;
        private List<GridIcon>      p_icons;
        #endregion

        #region Properties
        public GridOptions GridOptions
        {
            get { return p_gridOptions; }
        }

        public int Rows { get; private set; }

        public int Columns { get; private set; }

        public double RowHeight { get; private set; }

        public double ColumnWidth { get; private set; }

        /// <summary>
        /// Stored as given; the icon slice comes from the index bounds, not from this count.
        /// </summary>
        public int ItemsPerPage { get; private set; }

        public IReadOnlyList<GridIcon> Icons
        {
            get { return p_icons; }
        }
        #endregion

        #region Constructor
        public GridPageChild(
            GridOptions     gridOptions ,
            int             rows ,
            int             columns ,
            double          rowHeight ,
            double          columnWidth ,
            int             itemsPerPage ,
            int             startIndex ,
            int             endIndex )
        {
            p_gridOptions        = gridOptions;
            this.Rows           = rows;
            this.Columns        = columns;
            this.ColumnWidth    = columnWidth;
            this.RowHeight      = rowHeight;
            this.ItemsPerPage   = itemsPerPage;
            p_icons              = new List<GridIcon>();
            if (gridOptions.Items != null)
            {
                for (var c = startIndex; c <= endIndex; c++)
                {
                    p_icons.Add(gridOptions.Items[c]);
                }
            }
        }
        #endregion
    }
}
