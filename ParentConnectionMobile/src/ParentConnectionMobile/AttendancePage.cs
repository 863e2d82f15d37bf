/*
 * Shows one student's attendance events as a list under a student header, fetching them through
 * the grade API when none were supplied. The page starts on a loading view and loads nothing until
 * OnShow, one of its IStudentPage members. OnShow either renders the events passed to the
 * constructor or requests them, with success and failure callbacks that replace Content. Refresh
 * clears the initialized flag and the cached events so that OnShow fetches again. Rows come from a
 * template bound to each event item's Title, DetailText, DetailTextVisible and AttendanceCode
 * properties.
 */
using System;

using Xamarin.Forms;
using Telranix.Grades;

namespace ParentConnectionMobile
{
    public class AttendancePage : ContentPage, IStudentPage
    {
        private LoginCredentials p_credentials;
        private GradeAPIManager p_gradeAPI;
        private Student p_currentStudent;
        /// <summary>
        /// Events to show; null means they must be fetched on the next OnShow.
        /// </summary>
        private AttendanceEvents p_attendanceEvents;
        /// <summary>
        /// Set at the start of OnShow, so the page loads once until Refresh clears it.
        /// </summary>
        private bool p_initialized;

        public AttendancePage(
            LoginCredentials credentials,
            GradeAPIManager gradeAPI,
            Student currentStudent, 
            AttendanceEvents events) {

            p_credentials = credentials;
            Title = "Attendance";
            p_gradeAPI = gradeAPI;
            p_currentStudent = currentStudent;
            Content = new LoadingView();
            p_attendanceEvents = events;
        }

        /// <summary>
        /// Shows the loading view before refetching. Pull-to-refresh calls Refresh directly
        /// instead, leaving the current list on screen while it loads.
        /// </summary>
        void ToolbarRefresh()
        {
            Content = new LoadingView();
            Refresh();
        }

        /// <summary>
        /// Both resets must happen before OnShow; otherwise it would skip loading or redisplay the
        /// old events.
        /// </summary>
        void Refresh()
        {
            p_initialized = false;
            p_attendanceEvents = null;
            OnShow();
        }

        #region IStudentPage Members

        public bool IsInitialized()
        {
            return p_initialized;
        }

        public void OnDefer()
        {
            // Nothing to cache
        }

        /// <summary>
        /// Always false: OnDefer keeps nothing, so there is no deferred state to report.
        /// </summary>
        public bool IsDeferred()
        {
            return false;
        }

        /// <summary>
        /// The flag is set before the await, so a second OnShow while the request is running does
        /// not start another one. The callbacks, not this method, replace Content when the request
        /// finishes.
        /// </summary>
        public async void OnShow()
        {
            if (!p_initialized)
            {
                p_initialized = true;

                if (p_attendanceEvents == null)
                {
                    await p_gradeAPI.GetAttendanceEventsAsync(p_credentials, this, p_currentStudent, OnAttendanceReceived, OnError, OnLoginFailed);
                }
                else
                {
                    DisplayAttendance(this.p_currentStudent, this.p_attendanceEvents);
                }
            }
        }

        #endregion


        #region IStudentPage Members

        public bool IsCurrentPage { get; set; }

        public bool IsNextPage { get; set; }

        public bool IsPreviousPage { get; set; }

        #endregion

        /// <summary>
        /// Success callback. It stores the received events in the same field the constructor fills,
        /// then renders them.
        /// </summary>
        void OnAttendanceReceived(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Student student, AttendanceEvents attendanceEvents)
        {
            this.p_attendanceEvents = attendanceEvents;
            DisplayAttendance(student, attendanceEvents);
        }

        private void DisplayAttendance(Student student, AttendanceEvents attendanceEvents)
        {
            Content = GetAttendanceView(student, attendanceEvents);
        }

        /// <summary>
        /// Header and list are stacked with no padding or spacing, so the list starts directly
        /// under the header.
        /// </summary>
        View GetAttendanceView(Student student, AttendanceEvents attendanceEvents)
        {
            var mainLayout = new StackLayout();
            var eventGroups = new AttendanceEventDataGroups(attendanceEvents);
            var header = new StudentHeader(student);

            mainLayout.Orientation = StackOrientation.Vertical;
            mainLayout.Children.Add(header);
            mainLayout.Children.Add(GetListView(eventGroups));

            mainLayout.Padding = new Thickness(0,0,0,0);
            mainLayout.Spacing = 0;

            return mainLayout;
        }

        ListView GetListView(AttendanceEventDataGroups eventGroups)
        {
            var listView = new ListView(CachingStrategy.DefaultCachingStrategy);
            listView.HasUnevenRows = true;

            // A single group with no periods is shown as a flat list of that group's items;
            // otherwise every group becomes a section titled by its GroupTitle property. Example:
            // Count 1 with HasPeriods false gives a flat list, and Count 2 gives two headed
            // sections.
            if (!eventGroups.HasPeriods && eventGroups.Count == 1) {
                listView.IsGroupingEnabled = false;
                listView.ItemsSource = eventGroups[0];
            } else {
                listView.IsGroupingEnabled = true;
                listView.GroupDisplayBinding = new Binding("GroupTitle");
                listView.ItemsSource = eventGroups;
            }

            listView.IsPullToRefreshEnabled = true;
            // Pull-to-refresh reloads through Refresh. A successful load replaces the whole
            // Content with a newly built list rather than resetting this one.
            listView.Refreshing += (sender, e) => {
                this.Refresh();
            };

            listView.ItemTemplate = new DataTemplate(() => {
                return BoundEventCell();
            });
            // Clearing the selection fires ItemSelected again with null. The null check makes that
            // second event do nothing, so rows do not stay highlighted.
            listView.ItemSelected += (sender, e) => {
                if (e.SelectedItem != null) {
                    listView.SelectedItem = null;
                }
            };
            return listView;
        }

        /// <summary>
        /// Builds one row: the title and optional detail text stacked on the left, and the
        /// attendance code on the right.
        /// </summary>
        ViewCell BoundEventCell()
        {
            // Vertical layout is the left side of the grid
            var vertLayout = new StackLayout();
            vertLayout.VerticalOptions = Xamarin.Forms.LayoutOptions.Center;
            vertLayout.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
            vertLayout.Spacing = 0;

            // First element of the vertical layout is the event title
            var title = AppStyle.BoundLabel(LabelStyle.LargeTitle, "Title");
            vertLayout.Children.Add(title);

            // Second element of the vertical layout is the detail text
            var details = AppStyle.BoundLabel(LabelStyle.Details, "DetailText");
            // The detail label is hidden for an item whose DetailTextVisible is false, leaving the
            // title alone on the left.
            details.SetBinding(VisualElement.IsVisibleProperty, "DetailTextVisible");
            vertLayout.Children.Add(details);

            // Right side of the grid is the attendance code label
            var attendanceCode = AppStyle.BoundLabel(LabelStyle.MedChar, "AttendanceCode");

            // Now, make the custom cell
            return new ViewCell {
                View = HorizontalGridLayout(vertLayout, attendanceCode)
            };
        }

        /// <summary>
        /// Column 0 takes all remaining width (star) and column 1 only the width its content needs
        /// (Auto), so the code sits at the right edge and the text column fills the rest. leftSide
        /// goes into column 0, row 0 by default.
        /// </summary>
        Grid HorizontalGridLayout(View leftSide, View rightSide)
        {
            var layout = new Grid();
            layout.Padding = new Thickness(15, 5, 15, 5);
            layout.MinimumHeightRequest = 40;
            layout.VerticalOptions = LayoutOptions.Center;
            layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            layout.Children.Add(leftSide);
            layout.Children.Add(rightSide, 1, 0);

            return layout;
        }

        /// <summary>
        /// Both failure callbacks replace the page with an error view built from the exception.
        /// p_initialized stays true, so OnShow will not retry until Refresh runs.
        /// </summary>
        void OnError(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Exception ex)
        {
            Content = new ErrorView(ex);
        }

        void OnLoginFailed(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Exception ex)
        {
            Content = new ErrorView(ex);
        }      
    }
}
