using System.Collections.Generic;
using Xamarin.Forms;

namespace ParentConnectionMobile.Models
{
	/// <summary>
	/// An icon grid from the district service (the path of a "grid:" href): its page settings, the
	/// spacing and padding of the grid, the labels' font and the icons.
	/// </summary>
	public class GridOptions
	{
		/// <summary>The room an icon with its label needs; cells then stretch to fill the page.</summary>
		const double ItemWidth = 90d;
		const double ItemHeight = 100d;

		public PageInfo PageInfo { get; set; }
		public double Spacing { get; set; }
		public double Padding { get; set; }
		public string FontFamily { get; set; }
		/// <summary>-1 leaves the labels at their default size.</summary>
		public double FontSize { get; set; } = -1d;
		public FontAttributes FontAttributes { get; set; }
		public IList<GridIcon> Items { get; set; }

		/// <summary>
		/// The icons in pages of as many rows and columns as fit a page of this size inside the
		/// padding; the last page holds what is left.
		/// </summary>
		public IEnumerable<GridPageChild> GetChildren(double width, double height)
		{
			var pages = new GridViewPages(Items == null ? 0 : Items.Count, Spacing, Spacing, width - 2 * Padding, height - 2 * Padding, ItemWidth, ItemHeight, 0, 0, 0, 0);
			foreach (var page in pages)
				yield return new GridPageChild(this, pages.Rows, pages.Columns, pages.RowHeight, pages.ColumnWidth, pages.ItemsPerPage, page.StartIndex, page.EndIndex);
		}
	}

	/// <summary>One icon of a grid: its label, what a tap opens and its image.</summary>
	public class GridIcon
	{
		public string Name { get; set; }
		public string Href { get; set; }
		public string HrefTarget { get; set; }
		public string IconUrl { get; set; }
	}
}
