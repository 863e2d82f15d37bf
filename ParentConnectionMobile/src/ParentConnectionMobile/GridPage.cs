/*
 * Shows icons laid out as pages of grids inside a horizontal PagedCarouselLayout, using options
 * fetched from the server. LoadContextAsync must run first: it stores the context whose API client
 * and URI path drive the GridOptions request. A failed request replaces the content with an error
 * view that retries the request. The loaded options become one grid for each GridPageChild that
 * fits the current page size. The layout is rebuilt when the size changes or when the page
 * reappears after being hidden, and it keeps the carousel on its previous page where possible.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;

using Xamarin.Forms;

using ParentConnectionMobile.Models;
using ParentConnectionMobile.MobileUI;

namespace ParentConnectionMobile
{
	/// <summary>
	/// Provides an entire page consisting of grids.
	/// </summary>
	public class GridPage : ContentPage , INavigationContextPage
	{
		#region Private members
		// Using this list avoids a garbage collection issue with not referencing the gesture recognizer
		private List<TapGestureRecognizer>	p_gestureRecognizers;
		/// <summary>
		/// Set by LoadContextAsync, then used for the request, for resolving icon URLs and for tap
		/// navigation.
		/// </summary>
		private Context						p_context;
		/// <summary>
		/// Tracks the page's size and raises OnSizeChanged, which triggers a layout rebuild.
		/// </summary>
		private PageSize					p_pageSize;
		/// <summary>
		/// Set when the page disappears so that OnAppearing rebuilds the layout; every
		/// RefreshLayout clears it.
		/// </summary>
		private bool						refreshLayout;
		/// <summary>
		/// Last options loaded from the server. It stays null until the first successful load, so
		/// RefreshLayout builds nothing before then.
		/// </summary>
		private GridOptions					p_gridOptions;
		#endregion

		#region Properties
		public Context Context
		{
			get { return p_context; }
		}
		#endregion

		#region Constructor
		public GridPage()
		{
			p_pageSize = new PageSize( this );
			// Size changes that arrive before the first load do nothing, because RefreshLayout
			// skips its work while the grid options are null.
			p_pageSize.OnSizeChanged += ( oldWidth , oldHeight , newWidth , newHeight ) =>
				{
					RefreshLayout();
				};
			
			// Set our gesture recognizers to an empty list
			p_gestureRecognizers = new List<TapGestureRecognizer>();
		}
		#endregion

		#region INavigationContextPage implementation
		public bool ShouldCreateNavigationPage()
		{
			return true;
		}

		public async Task LoadContextAsync( Context context )
		{
			p_context = context;

			// The first load goes through the retry handler, so the first attempt and later
			// retries share one code path.
			await OnRetryAsync();
		}
		#endregion

		#region Event handlers
		private async Task OnRetryAsync()
		{
			IsBusy = true;
			try
			{
				// The options are requested at the context URI's path and query, through the
				// context's API client.
				var gridOptions = await p_context.APIClient.GetObjectAsync<GridOptions>( p_context.Uri.PathAndQuery );
				LoadGrid( gridOptions );
			}
			catch
			{
				// Any exception, including one thrown by LoadGrid, is swallowed here and replaced
				// by an error view whose button calls this method again. IsBusy is then cleared
				// either way.
				Content = new ErrorView( "Could not connect to the server.  Please try again later." , "Try Again" , OnRetryAsync ); 
			}
			IsBusy = false;
		}
		#endregion

		#region Override Methods
		protected override void OnAppearing()
		{
			base.OnAppearing();

			// If there's a pending layout refresh, make it before appearing.
			if( refreshLayout )
				RefreshLayout();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Mark the layout for refreshing when we appear.
			refreshLayout = true;
		}
		#endregion

		#region LoadGrid
		private void LoadGrid( GridOptions gridOptions )
		{
			p_gridOptions = gridOptions;
			// Page info from the server, when present, is applied to the context before the layout
			// is built.
			if( gridOptions.PageInfo != null )
				gridOptions.PageInfo.SetPageInfo( p_context );

			// Set the layout
			RefreshLayout();
		}

		private void RefreshLayout()
		{
			if( p_gridOptions != null )
			{
				// Save the old selected index
				var index	= 0;
				if( Content != null )
				{
					// Only a carousel has a selected index; an error view or empty content leaves
					// the index at 0.
					if( Content is PagedCarouselLayout )
						index	= ((PagedCarouselLayout) Content).SelectedIndex;
				}

				// Get the current layout
				var carouselLayout = GetCarouselLayout( p_context , p_gridOptions , p_pageSize.Width , p_pageSize.Height );

				// Set the page index to whatever it was before
				carouselLayout.SelectedIndex	= Math.Min( Math.Max( index , 0 ) , carouselLayout.Children.Count - 1 );
				// The old index was clamped to the new page count just above. For example, being
				// on index 2 when a resize yields two pages selects index 1.
				Content							= carouselLayout;
			}
			refreshLayout = false;
		}
		#endregion

		#region Get page methods
		/// <summary>
		/// Asks the options for the pages that fit the given size, and wraps each page's grid in
		/// its own ContentView as one carousel child.
		/// </summary>
		public PagedCarouselLayout GetCarouselLayout( Context context , GridOptions gridOptions , double width , double height )
		{
			var layout								= new PagedCarouselLayout();
			layout.HorizontalOptions				= LayoutOptions.FillAndExpand;
			layout.VerticalOptions					= LayoutOptions.FillAndExpand;
			foreach( var gridChild in gridOptions.GetChildren( width , height ) )
			{
				var childView						= new ContentView();
				var grid							= GetGridLayout( context , gridOptions , gridChild );
				childView.Content					= grid;
				layout.Children.Add( childView );
			}
			return layout;
		}

		/// <summary>
		/// Packs the page's icons row by row. When a row already holds Columns icons, it is added
		/// if fewer than Rows rows exist, and a new row starts. The last partial row is padded with
		/// spacers. For example, 5 icons with 3 columns and 2 rows give a full row of 3 icons, then
		/// a row of 2 icons plus 1 spacer. A row is not added once Rows rows exist.
		/// </summary>
		public StackLayout GetGridLayout( Context context , GridOptions gridOptions , GridPageChild gridChild )
		{
			// Create the main outer layout
			var outerLayout				= new StackLayout();
			outerLayout.Spacing			= gridOptions.Spacing;
			outerLayout.Padding			= new Thickness( gridOptions.Padding );
			outerLayout.VerticalOptions	= LayoutOptions.StartAndExpand;

			// Create the first layout inside it
			var rowLayout	= GetRowLayout( gridOptions , gridChild );

			// Put the icons into the correct rows
			foreach( var gridIcon in gridChild.Icons )
			{
				if( rowLayout.Children.Count == gridChild.Columns )
				{
					if( outerLayout.Children.Count < gridChild.Rows )
					    outerLayout.Children.Add( rowLayout );
					rowLayout	= GetRowLayout( gridOptions , gridChild );
				}
				rowLayout.Children.Add( GetIconLayout( context , gridIcon , gridOptions , gridChild ) );
			}

			// Fill out the final row if it has something
			if( rowLayout.Children.Count > 0 )
			{
				// Add the spaces
				if( rowLayout.Children.Count < gridChild.Columns )
				{
					var spaceCount = gridChild.Columns - rowLayout.Children.Count;
					for( var c=1 ; c<=spaceCount ; ++c )
						rowLayout.Children.Add( GetSpacer( gridOptions , gridChild ) );
				}

				// Add the row
				if( outerLayout.Children.Count < gridChild.Rows )
				    outerLayout.Children.Add( rowLayout );
			}

			// Return the result
			return outerLayout;
		}

		/// <summary>
		/// An empty placeholder one column wide, used to fill the unused cells of the last row.
		/// </summary>
		public StackLayout GetSpacer( GridOptions gridOptions , GridPageChild gridChild )
		{
			var rowLayout	= new StackLayout();
			rowLayout.WidthRequest				= gridChild.ColumnWidth;
			rowLayout.Spacing					= gridOptions.Padding;
			rowLayout.HorizontalOptions			= LayoutOptions.Center;
			return rowLayout;
		}

		/// <summary>
		/// A horizontal row with the page child's fixed row height and no spacing between cells;
		/// each cell sets its own width.
		/// </summary>
		public StackLayout GetRowLayout( GridOptions gridOptions , GridPageChild gridChild )
		{
			var rowLayout	= new StackLayout() { Spacing = 0 };
			rowLayout.HeightRequest				= gridChild.RowHeight;
			rowLayout.Orientation				= StackOrientation.Horizontal;
			rowLayout.HorizontalOptions			= LayoutOptions.CenterAndExpand;
			return rowLayout;
		}

		/// <summary>
		/// Builds one grid cell: a 70 by 70 image above a name label, and both navigate to the
		/// icon's link when tapped.
		/// </summary>
		public StackLayout GetIconLayout(
			Context				context ,
			GridIcon			gridIcon ,
			GridOptions			gridOptions ,
			GridPageChild		gridChild )
		{
			// Get required icon width and height
			var iconHeight				= 70;
			var iconWidth				= 70;

			// Get the text
			var name					= gridIcon.Name;

			// Get the href
			var href					= gridIcon.Href;
			if( !string.IsNullOrEmpty( href ) )
			{
				// Absolute http and https links are rewritten into a browser: route, with the URL
				// and the name URL-encoded as query values. Other hrefs, including empty ones,
				// pass through unchanged.
				if( href.StartsWith( "http://" , StringComparison.OrdinalIgnoreCase )
					|| href.StartsWith( "https://" , StringComparison.OrdinalIgnoreCase ) )
				{
					href					= "browser:?url="
											+ HttpUtility.UrlEncode( href )
											+ "&title="
											+ HttpUtility.UrlEncode( name );
				}
			}

			// Get the href target
			var hrefTarget				= gridIcon.HrefTarget;

			// Get the icon url
			var iconUrl					= gridIcon.IconUrl;
			// Non-empty icon URLs are resolved through the API client's RelativeUrl before the
			// image source is built.
			if( !string.IsNullOrEmpty( iconUrl ) )
				iconUrl						= p_context.APIClient.RelativeUrl( iconUrl );

			//
			// Create outer layout
			//
			var outerLayout					= new StackLayout();
			outerLayout.WidthRequest		= gridChild.ColumnWidth;
			outerLayout.Spacing				= 5;
			outerLayout.HorizontalOptions	= LayoutOptions.CenterAndExpand;

			//
			// Create icon
			//
			var image						= new Image();
			image.HorizontalOptions			= LayoutOptions.Center;
			image.VerticalOptions			= LayoutOptions.End;
			var uriImageSource				= PathUtilities.GetUriImageSource( context , iconUrl );
			image.Source					= uriImageSource;
			image.WidthRequest				= iconWidth;
			image.HeightRequest				= iconHeight;
			outerLayout.Children.Add( image );

			//
			// Create label
			//
			var label						= new Label();
			label.Text						= name;
			label.HorizontalOptions			= LayoutOptions.CenterAndExpand;
			label.HorizontalTextAlignment	= TextAlignment.Center;
			label.VerticalOptions			= LayoutOptions.Start;

			//
			// Set font properties
			//
			if( !string.IsNullOrEmpty( gridOptions.FontFamily ) )
				label.FontFamily				= gridOptions.FontFamily;
			// A font size of -1 means no size was given, so the label keeps its default size.
			if( gridOptions.FontSize != -1 )
				label.FontSize					= gridOptions.FontSize;
			if( gridOptions.FontAttributes != FontAttributes.None )
				label.FontAttributes			= gridOptions.FontAttributes;

			//
			// Create label gesture recognizer
			//
			var tapG1						= new TapGestureRecognizer();
			// The handler captures href and hrefTarget, so each cell navigates to its own link
			// after this method has returned.
			tapG1.Tapped					+= async (s,e) =>
				{
					await MobileUI.Navigation.TapNavigateAsync( p_context , href , hrefTarget );
				};
			label.GestureRecognizers.Add( tapG1 );
			p_gestureRecognizers.Add( tapG1 );
			outerLayout.Children.Add( label );

			//
			// Create image gesture recognizer
			//
			var tapG2 = new TapGestureRecognizer();
			// The image gets its own recognizer, so tapping either the label or the image
			// navigates the same way.
			tapG2.Tapped				+= async (s,e) =>
				{
					await MobileUI.Navigation.TapNavigateAsync( p_context , href , hrefTarget );
				};
			image.GestureRecognizers.Add( tapG2 );
			p_gestureRecognizers.Add( tapG2 );

			return outerLayout;
		}
		#endregion
	}
}
