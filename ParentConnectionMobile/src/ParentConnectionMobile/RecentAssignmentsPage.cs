/*
 * Shows a student's recent or upcoming assignments, switched with a two-segment control. The
 * layout is built on the first OnShow. Picking a segment stores its index and asks GradeAPIManager
 * for that kind of assignment, passing callbacks for the result, errors and failed logins. The
 * result callbacks drop data for a segment that is no longer selected. Kept data is grouped by
 * RecentAssignmentDataGroups and shown in a ListView, which takes the place of the loading view
 * below the header and segments.
 */
using System;
using Xamarin.Forms;
using ParentConnectionMobile.MobileUI;
using Telranix.Grades;
using Telranix.Utilities;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ParentConnectionMobile;
using System.Collections.Generic;
using System.Collections;

namespace ParentConnectionMobile
{
	/// <summary>
	/// Recent assignments page.
	/// </summary>
	public class RecentAssignmentsPage : ContentPage, IStudentPage
	{
		private Student p_student;
		private GradeAPIManager p_gradeAPI;
		private LoginCredentials p_credentials;
		private StackLayout p_layout;
		private SegmentView p_segmentView;
		private LoadingView p_loading;
		private View p_contentView;
		/// <summary>
		/// Remembered by GetAssignmentsAsync so both refresh methods fetch the same kind of list
		/// again.
		/// </summary>
		private AssignmentSelection p_lastAssignmentType;
		// -1 means it hasn't been selected yet
		private int p_selectedIndex = -1;

		public RecentAssignmentsPage(LoginCredentials credentials, GradeAPIManager gradeAPI, Student student)
		{ 
			this.Title = "Assignments";
			this.p_student = student;
			this.p_gradeAPI = gradeAPI;
			this.p_credentials = credentials;
		}
		public async void OnShow()
		{
			// Only the first showing builds the page; later showings keep the list already loaded.
			if (p_layout == null) {
				await InitLayoutAsync ();
			}
		}

		public bool IsCurrentPage { get; set; }

		public bool IsNextPage { get; set; }

		public bool IsPreviousPage { get; set; }

		public bool IsInitialized()
		{
			return true;
		}

		public void OnDefer()
		{
		}

		public bool IsDeferred()
		{
			return false;
		}


		public async Task InitLayoutAsync ()
		{
			p_layout = new StackLayout ();
			p_layout.Children.Add (new StudentHeader (p_student));
			p_segmentView = new SegmentView();
			p_segmentView.TintColor = Color.FromHex (AppStyle.HighlightColor);
			p_segmentView.Segments.Add ("Recent");
			p_segmentView.Segments.Add ("Upcoming");
			// The segment index goes straight to SelectIndexAsync, so index 0 loads "Recent" and 1
			// loads "Upcoming".
			p_segmentView.ItemSelected += async (object sender, int e) => {
				await SelectIndexAsync(e);
			};
			p_layout.Children.Add (p_segmentView);
			this.Content = p_layout;
			// Loads the first segment at once, so the page never sits with only the header and
			// segments.
			await SelectIndexAsync (0);
		}

		private async Task ToolbarRefreshAsync()
		{
			await GetAssignmentsAsync (p_lastAssignmentType, true);
		}

		private async Task RefreshAsync()
		{
			// Pull-to-refresh skips the loading view, so the old list stays visible until
			// DisplayAssignments replaces it.
			await GetAssignmentsAsync (p_lastAssignmentType, false);
		}

		private void SetupLoading ()
		{
			if (p_contentView != null) {
				try
				{
					// A failed removal is ignored; the reference is cleared either way, so the
					// next list is added fresh.
					p_layout.Children.Remove (p_contentView);
				} catch {
				}
				p_contentView = null;
			}
			// The loading view is created only once per load, and DisplayAssignments removes it
			// and nulls it again.
			if (p_loading == null) {
				p_loading = new LoadingView ();
				p_loading.HorizontalOptions = LayoutOptions.FillAndExpand;
				p_loading.Padding = new Thickness(10, 100);
				p_layout.Children.Add (p_loading);
			}
		}

		public async Task SelectIndexAsync(int index)
		{
			// The index is stored before the fetch so the result callbacks can check it when data
			// arrives.
			p_selectedIndex = index;
			AssignmentSelection assignmentType = GetAssignmentType (index);
			await GetAssignmentsAsync (assignmentType, true);
		}

		public AssignmentSelection GetAssignmentType(int index)
		{
			// A plain cast: the enum's numeric values must match the segment order, with Recent at
			// 0 and Upcoming at 1.
			return (AssignmentSelection)index;
		}

		public async Task GetAssignmentsAsync(AssignmentSelection assignmentType, bool displayLoading)
		{
			p_lastAssignmentType = assignmentType;
			// Any other value fetches nothing, but it is still stored in p_lastAssignmentType.
			switch (assignmentType) {
			case AssignmentSelection.Recent:
				await GetRecentAssignmentsAsync (displayLoading);
				break;
			case AssignmentSelection.Upcoming:
				await GetUpcomingAssignmentsAsync (displayLoading);
				break;
			}
		}
		public async Task GetRecentAssignmentsAsync(bool displayLoading)
		{
			if (displayLoading) {
				SetupLoading ();
			}
			// The GradeAPIManager reports back only through these callbacks, so the list is
			// updated inside them and not after this await.
			await p_gradeAPI.GetRecentAssignmentsAsync (p_credentials, this, p_student, 
				new AssignmentsReceivedCallback (RecentAssignmentsReceived), 
				new OnErrorCallback (OnError), new LoginFailedCallback (OnLoginFailed));
		}
		public async Task GetUpcomingAssignmentsAsync(bool displayLoading)
		{
			if (displayLoading) {
				SetupLoading ();
			}
			await p_gradeAPI.GetUpcomingAssignmentsAsync (p_credentials, this, p_student, 
				new AssignmentsReceivedCallback (UpcomingAssignmentsReceived), 
				new OnErrorCallback (OnError), new LoginFailedCallback (OnLoginFailed));
		}

		public void RecentAssignmentsReceived(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Student student, Assignments assignments)
		{
			AssignmentSelection type = GetAssignmentType (p_selectedIndex);
			// Drops a response that arrives after the user switched to "Upcoming", so a slow
			// request cannot overwrite the newer list.
			if (type != AssignmentSelection.Recent) {
				return;
			}
			DisplayAssignments (assignments);
		}

		public void UpcomingAssignmentsReceived(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Student student, Assignments assignments)
		{
			AssignmentSelection type = GetAssignmentType (p_selectedIndex);
			if (type != AssignmentSelection.Upcoming) {
				return;
			}
			DisplayAssignments (assignments);
		}

		public void DisplayAssignments(Assignments assignments)
		{
			// Both the loading view and any earlier list are removed, so the layout ends with the
			// header, the segments and exactly one new list.
			if (p_loading != null) {
				p_layout.Children.Remove (p_loading);
				p_loading = null;
			}
			if (p_contentView != null) {
				p_layout.Children.Remove (p_contentView);
				p_contentView = null;
			}
			RecentAssignmentDataGroups groups = new RecentAssignmentDataGroups(assignments);
			p_contentView = GetListView (groups);
			p_layout.Children.Add (p_contentView);
		}


		private ListView GetListView(RecentAssignmentDataGroups assignmentGroups)
		{
			ListView listView = new ListView (CachingStrategy.DefaultCachingStrategy);
			listView.HasUnevenRows = true;

			// Without due dates the groups always hold exactly one untitled group, so the list is
			// shown flat. Otherwise each group gets a header bound to GroupTitle.
			if (!assignmentGroups.HasDueDate && assignmentGroups.Count == 1) {
				listView.IsGroupingEnabled = false;
				listView.ItemsSource = assignmentGroups [0];
			} else {
				listView.IsGroupingEnabled = true;
				listView.GroupDisplayBinding = new Binding("GroupTitle");
				listView.ItemsSource = assignmentGroups;
			}
			listView.IsPullToRefreshEnabled = true;
			listView.Refreshing += async (object sender, EventArgs e) =>
			{
				await RefreshAsync ();
			};
			listView.ItemTemplate = new DataTemplate(() => {
				return GetBoundAssignmentCell();
			});
			// Clearing the selection raises ItemSelected again with null; the null check stops
			// that second event from looping.
			listView.ItemSelected += (sender, e) => {
				if (e.SelectedItem != null) {
					listView.SelectedItem = null;
				}
			};
			return listView;		
		}

		private Cell GetBoundAssignmentCell()
		{
			var lhsStack = new StackLayout(); 
			lhsStack.Orientation = StackOrientation.Vertical;
			lhsStack.HorizontalOptions = LayoutOptions.FillAndExpand; 
			// The cell binds by property name (Title, DetailText, DetailTextVisible,
			// GradeReceived, GradeReceivedVisible), so each item must expose those names, or the
			// labels stay empty without any error.
			lhsStack.Children.Add (AppStyle.BoundLabel(LabelStyle.LargeTitle, "Title"));
			Label detailTxt = AppStyle.BoundLabel (LabelStyle.Details, "DetailText");
			detailTxt.SetBinding (Label.IsVisibleProperty, "DetailTextVisible");
			lhsStack.Children.Add (detailTxt);
			Label gradeReceived = AppStyle.BoundLabel (LabelStyle.MedChar, "GradeReceived");
			gradeReceived.SetBinding (Label.IsVisibleProperty, "GradeReceivedVisible");

			return new ViewCell () { View = HorizontalGridLayout (lhsStack, gradeReceived)};
		}

		private Grid HorizontalGridLayout (View leftSide, View rightSide)
		{
			Grid grid = new Grid ();
			grid.Padding = new Thickness (15, 5, 15, 5);
			grid.MinimumHeightRequest = 40;
			grid.VerticalOptions = LayoutOptions.Center;
			grid.HorizontalOptions = LayoutOptions.FillAndExpand; 

			// The star column takes all width not used by the auto column, so the grade stays at
			// its natural width on the right and the text fills the rest.
			grid.ColumnDefinitions.Add (
				new ColumnDefinition {Width = new GridLength (1, GridUnitType.Star)});
			grid.ColumnDefinitions.Add (
				new ColumnDefinition { Width = GridLength.Auto });
				
			grid.Children.Add (leftSide);
			grid.Children.Add (rightSide, 1, 0);

			return grid;
		}

		public void OnError(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Exception ex)
		{
			// Replaces the whole page content, header and segments included, with the error view.
			this.Content = new ErrorView (ex);
		}

		public void OnLoginFailed(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Exception ex)
		{
			this.Content = new ErrorView (ex);
		}
	}

	/// <summary>
	/// Recent assignment data groups.
	/// </summary>
	public class RecentAssignmentDataGroups: IReadOnlyList<RecentAssignmentDataGroup>
	{
		private bool p_hasDueDate;
		private List<RecentAssignmentDataGroup> p_items;

		/// <summary>
		/// Gets a value indicating whether this <see cref="ParentConnectionMobile.RecentAssignmentDataGroups"/>
		/// has due date.
		/// </summary>
		/// <value><c>true</c> if has due date; otherwise, <c>false</c>.</value>
		public bool HasDueDate {
			get { return p_hasDueDate; }
		}

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="ParentConnectionMobile.RecentAssignmentDataGroups"/> class.
		/// </summary>
		/// <param name="assignments">Assignments.</param>
		public RecentAssignmentDataGroups(Assignments assignments)
		{
			// Without due dates, every assignment goes into one untitled group. With due dates,
			// the assignments are split by GroupByDate.
			p_hasDueDate = assignments.HasDueDate;
			p_items = new List<RecentAssignmentDataGroup> ();
			if (p_hasDueDate) {
				GroupByDate (assignments);
			} else {
				List<RecentAssignmentData> assignmentData = new List<RecentAssignmentData>();
				foreach (Assignment a in assignments) {
					assignmentData.Add (new RecentAssignmentData (a, true));
				}
				p_items.Add (new RecentAssignmentDataGroup ("", assignmentData));
			}
		}

		private void GroupByDate(Assignments assignments)
		{
			List<RecentAssignmentData> assignmentData;
			string prevTitle = "";
			assignmentData = null;
			foreach (Assignment a in assignments) {
				string title = a.GetDueDateGroup ();
				// Only neighbouring assignments with the same title are merged, so input order
				// matters: titles A, A, B, A give three groups of sizes 2, 1 and 1.
				if (assignmentData == null || prevTitle != title) {
					if (assignmentData != null) {
						p_items.Add (
							new RecentAssignmentDataGroup (prevTitle, assignmentData)
						);
					}
					assignmentData = new List<RecentAssignmentData> ();
					prevTitle = title;

				}
				assignmentData.Add (new RecentAssignmentData (a, false));
			}
			// Adds the last group still being filled. With no assignments nothing is added, so
			// Count is 0.
			if (assignmentData != null) {
				p_items.Add (new RecentAssignmentDataGroup (prevTitle, 
					assignmentData
				));
			}
		}

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		/// <returns>The enumerator.</returns>
		public IEnumerator<RecentAssignmentDataGroup> GetEnumerator()
		{
			return p_items.GetEnumerator ();
		}

		/// <summary>
		/// Gets the enumerator which implements IEnumerable.
		/// </summary>
		/// <returns>The enumerator.</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return p_items.GetEnumerator ();
		}

		/// <summary>
		/// Gets the <see cref="ParentConnectionMobile.RecentAssignmentDataGroup"/> at the specified index.
		/// </summary>
		/// <param name="index">Index.</param>
		public RecentAssignmentDataGroup this[int index]  {
			get { return p_items[index]; }
		}

		/// <summary>
		/// Gets the count.
		/// </summary>
		/// <value>The count.</value>
		public int Count {
			get { return p_items.Count; }
		}
	}

	/// <summary>
	/// Recent assignment data group.
	/// </summary>
	public class RecentAssignmentDataGroup: IReadOnlyList<RecentAssignmentData>
	{
		private string p_groupTitle;
		private List<RecentAssignmentData> p_items;

		/// <summary>
		/// Gets the title of the group.
		/// </summary>
		/// <value>The title of the group.</value>
		public string GroupTitle {
			get { return p_groupTitle; }
		}

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="ParentConnectionMobile.RecentAssignmentDataGroup"/> class.
		/// </summary>
		/// <param name="groupTitle">Group title.</param>
		/// <param name="items">Items.</param>
		public RecentAssignmentDataGroup(string groupTitle, List<RecentAssignmentData> items)
		{
			this.p_groupTitle = groupTitle;
			// The list passed in is kept as-is, not copied, so later changes to it show up in this
			// group.
			this.p_items = items;

		}

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		/// <returns>The enumerator.</returns>
		public IEnumerator<RecentAssignmentData> GetEnumerator()
		{
			return p_items.GetEnumerator ();
		}

		/// <summary>
		/// Gets the enumerator which implements IEnumerable.
		/// </summary>
		/// <returns>The enumerator.</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return p_items.GetEnumerator ();
		}

		/// <summary>
		/// Gets the <see cref="ParentConnectionMobile.RecentAssignmentData"/> at the specified index.
		/// </summary>
		/// <param name="index">Index.</param>
		public RecentAssignmentData this[int index]  {
			get { return p_items[index]; }
		}

		/// <summary>
		/// Gets the count.
		/// </summary>
		/// <value>The count.</value>
		public int Count {
			get { return p_items.Count; }
		}
	}
}
