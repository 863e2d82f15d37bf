/*
 * Builds the detail page for one course's grade in one cycle: a student header above a grouped
 * ListView whose header holds the grade and teacher email buttons, with one row per assignment.
 * OnAppearing marks the page visible and calls OnShow. OnShow runs once per initialization, and
 * only when the course has an ExternalId; it asks the grade API for assignment grades and passes
 * in OnAssignmentGradesReceivedCallback, OnError and OnLoginFailed. The callback stores the
 * categories. If the page is visible, it wraps them in AssignmentCategoryDataGroups (one
 * AssignmentCategoryDataGroup per category, one AssignmentGradeData per assignment) as the list's
 * ItemsSource and removes the loading footer. Pull-to-refresh clears p_initialized so OnShow
 * fetches again.
 */
using Xamarin.Forms;
using System;
using Telranix.Grades;
using System.Collections.Generic;
using System.Text;

namespace ParentConnectionMobile
{
    public class GradeDetailPage : ContentPage, IStudentPage
    {
        private GradeAPIManager p_gradeAPI;
        private CycleGrade p_cycleGrade;
        private LoginCredentials p_credentials;
        private bool p_isIOS7;
        private View p_footerLayout;
        /// <summary>
        /// False from OnDisappearing until OnAppearing or a pull-to-refresh; while false, received
        /// assignments are only stored, not put into the list.
        /// </summary>
        private bool p_pageVisible;
        /// <summary>
        /// Set true before the fetch is awaited, so repeated OnShow calls start no second request;
        /// only Refresh clears it.
        /// </summary>
        private bool p_initialized;
        private ListView p_assignmentsListView;
        /// <summary>
        /// Last assignment categories received, kept so they can be shown on a later OnAppearing or
        /// used to rebuild the list on the iOS flag path.
        /// </summary>
        private AssignmentCategories p_assignments;

        public GradeDetailPage(LoginCredentials credentials, GradeAPIManager gradeAPI, CycleGrade cycleGrade)
        {
            p_gradeAPI = gradeAPI;
            p_cycleGrade = cycleGrade;
            p_credentials = credentials;

            // The flag is only ever set on iOS when the OS version check for 8 fails; elsewhere it
            // is always false.
            if (Device.OS == TargetPlatform.iOS)
            {
                DeviceInfo di = new DeviceInfo();
                if (!di.CheckOSVersion(8))
                {
                    p_isIOS7 = true;
                }
                else
                {
                    p_isIOS7 = false;
                }
            }
            else
            {
                p_isIOS7 = false;
            }

            // The list starts with empty groups (and a loading footer when an ExternalId exists);
            // rows only arrive through the callback.
            this.Content = InitialLayout(cycleGrade);

        }

        /// <summary>
        /// Clearing p_initialized is what lets OnShow send a new request; the pull-to-refresh
        /// spinner is stopped later by EndRefresh in the callback.
        /// </summary>
        private void Refresh()
        {
            p_initialized = false;
            OnShow();
        }

        private StackLayout InitialLayout(CycleGrade cycleGrade)
        {
            this.Title = cycleGrade.CourseName;

            // The first call builds the list; any later call keeps the same list and swaps in
            // empty groups.
            if (p_assignmentsListView == null)
            {
                p_assignmentsListView = GetAssignmentsListView(cycleGrade, new AssignmentCategoryDataGroups());
            }
            else
            {
                p_assignmentsListView.ItemsSource = new AssignmentCategoryDataGroups();

            }
            // The loading footer is added only when OnShow will actually fetch; the callback
            // removes it, so a non-null footer means fetched rows have not been displayed yet.
            if (cycleGrade.ExternalId != null)
            {
                p_footerLayout = FooterLayout();
                p_assignmentsListView.Footer = p_footerLayout;
            }

            return GetMainLayout(cycleGrade, p_assignmentsListView);

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            p_pageVisible = false;
            try
            {
                // On the iOS flag path the header is dropped here, and OnAppearing treats a null
                // header as the sign to rebuild the whole list.
                if (p_isIOS7 && p_assignmentsListView != null)
                {
                    p_assignmentsListView.Header = null;
                }
            }
            catch
            {
            }

        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Rebuilds a fresh ListView from the stored assignments, with a new header, and
                // replaces Content. The new list has no footer, so the re-apply step below skips
                // it.
                if (p_isIOS7 && p_assignmentsListView != null && p_assignmentsListView.Header == null && p_initialized && p_assignments != null)
                {
                    AssignmentCategoryDataGroups newGroup = new AssignmentCategoryDataGroups(p_assignments);
                    p_assignmentsListView = GetAssignmentsListView(p_cycleGrade, newGroup);
                    this.Content = GetMainLayout(p_cycleGrade, p_assignmentsListView);

                }
            }
            catch
            {

            }

            p_pageVisible = true;

            // Assignments that arrived while the page was hidden are shown now, as the loading
            // footer tells.
            if (p_assignments != null && p_assignmentsListView.Footer != null)
            {
                OnAssignmentGradesReceivedCallback(p_credentials, this, p_gradeAPI, null, p_cycleGrade, p_assignments);
            }

            // Runs after p_pageVisible is set, so a fetch started here can fill the list as soon
            // as its result arrives.
            OnShow();

        }

        /// <summary>
        /// async void, so callers are not made to wait. With no ExternalId, p_initialized still
        /// becomes true and nothing is fetched; the header then shows "No assignments".
        /// </summary>
        public async void OnShow()
        {
            if (!p_initialized)
            {


                p_initialized = true;

                if (p_cycleGrade.ExternalId != null)
                {

                    await p_gradeAPI.GetAssignmentGradesAsync(p_credentials, this, p_cycleGrade, OnAssignmentGradesReceivedCallback, OnError, OnLoginFailed);

                }

            }

        }



        /// <summary>
        /// Position flags of IStudentPage; this class stores them but never reads them.
        /// </summary>
        public bool IsCurrentPage { get; set; }

        public bool IsNextPage { get; set; }

        public bool IsPreviousPage { get; set; }


        public bool IsInitialized()
        {
            return p_initialized;
        }

        /// <summary>
        /// Nothing is ever deferred here, so IsDeferred reports false every time.
        /// </summary>
        public void OnDefer()
        {
        }

        public bool IsDeferred()
        {
            return false;
        }

        /// <summary>
        /// Matches the callback shape taken by GetAssignmentGradesAsync; only the assignments
        /// argument is used. The data is stored before the visibility check, so a result that
        /// arrives while hidden is kept for OnAppearing. Any exception while updating the list is
        /// swallowed.
        /// </summary>
        private void OnAssignmentGradesReceivedCallback(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Student student, CycleGrade cycleGrade, AssignmentCategories assignments)
        {
            p_assignments = assignments;

            try
            {
                if (p_pageVisible)
                {
                    AssignmentCategoryDataGroups dataGroup = new AssignmentCategoryDataGroups(assignments);

                    if (p_assignmentsListView.Footer != null)
                    {
                        p_assignmentsListView.Footer = null;
                    }
                    p_assignmentsListView.ItemsSource = dataGroup;
                    // Ends the spinner started by the list's Refreshing event; a fetch begun from
                    // OnShow has none to end.
                    if (p_assignmentsListView.IsRefreshing)
                    {
                        p_assignmentsListView.EndRefresh();
                    }
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// A LoadingView inside a stack padded 10 horizontally and 100 vertically, used as the list
        /// footer while assignments load.
        /// </summary>
        private View FooterLayout()
        {
            LoadingView lv = new LoadingView();
            StackLayout layout = new StackLayout();
            layout.Padding = new Thickness(10, 100);
            layout.VerticalOptions = LayoutOptions.CenterAndExpand;
            layout.Children.Add(lv);
            return layout;
        }

        private ViewCell FooterCell()
        {
            ViewCell cell = new ViewCell();
            cell.Height = 250;
            cell.View = FooterLayout();
            return cell;
        }

        /// <summary>
        /// Builds the grouped list. Each group is an AssignmentCategoryDataGroup whose
        /// CategoryDescription is the section title, and each row is bound to an
        /// AssignmentGradeData.
        /// </summary>
        private ListView GetAssignmentsListView(CycleGrade cycleGrade, AssignmentCategoryDataGroups categoryData)
        {
            ListView list = new ListView(CachingStrategy.DefaultCachingStrategy);
            list.Header = GetHeaderLayout(cycleGrade);
            list.HasUnevenRows = true;
            list.IsGroupingEnabled = true;
            list.GroupDisplayBinding = new Binding("CategoryDescription");
            list.ItemsSource = categoryData;
            if (cycleGrade.ExternalId != null)
            {
                list.IsPullToRefreshEnabled = true;
                // Marks the page visible before Refresh so the callback fills the list and ends
                // the spinner for this refresh.
                list.Refreshing += (sender, e) => { p_pageVisible = true; Refresh(); };
            }

            list.ItemTemplate = new DataTemplate(() => BoundAssignmentCell());

            // Rows act as tappable-but-not-selectable, and clearing SelectedItem fires this
            // handler again with null, which the check ignores.
            list.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
            {
                // don't do anything if we just de-selected the row.
                if (e.SelectedItem != null)
                {
                    list.SelectedItem = null; // de-select the row
                }

            };

            return list;
        }

        /// <summary>
        /// Binds to AssignmentGradeData: Title and Grade always, and DetailText shown only when
        /// DetailTextVisible is true.
        /// </summary>
        private ViewCell BoundAssignmentCell()
        {
            StackLayout layout = new StackLayout();
            layout.VerticalOptions = LayoutOptions.Center;
            layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            layout.Spacing = 0;

            layout.Children.Add(AppStyle.BoundLabel(LabelStyle.LargeTitle, "Title"));
            Label detailText = AppStyle.BoundLabel(LabelStyle.Details, "DetailText");
            detailText.SetBinding(IsVisibleProperty, "DetailTextVisible");
            layout.Children.Add(detailText);
            Label gradeLabel = AppStyle.BoundLabel(LabelStyle.AssignmentGrade, "Grade");
            ViewCell cell = new ViewCell();
            cell.View = HorizontalGridLayout(layout, gradeLabel);
            return cell;
        }

        /// <summary>
        /// The star column takes the width left over and the auto column fits the grade, so a long
        /// title wraps instead of pushing the grade off-screen; leftSide defaults to column 0, row
        /// 0.
        /// </summary>
        private Grid HorizontalGridLayout(View leftSide, View rightSide)
        {
            Grid grid = new Grid();
            grid.Padding = new Thickness(15, 5, 15, 5);
            grid.MinimumHeightRequest = 40;
            grid.VerticalOptions = LayoutOptions.Center;
            grid.HorizontalOptions = LayoutOptions.FillAndExpand;

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            grid.Children.Add(leftSide);
            grid.Children.Add(rightSide, 1, 0);

            return grid;
        }

        /// <summary>
        /// Puts the student header, built from the grade's Student and the cycle's LongName,
        /// directly above the given view, with no gaps.
        /// </summary>
        private StackLayout GetMainLayout(CycleGrade cyclegrade, View detailView)
        {
            StudentHeader studentHeader = new StudentHeader(cyclegrade.Student, cyclegrade.Cycle.LongName);
            StackLayout sl = new StackLayout() { Orientation = StackOrientation.Vertical };
            sl.Children.Add(studentHeader);
            sl.Children.Add(detailView);
            sl.Padding = new Thickness(0, 0, 0, 0);
            sl.Spacing = 0;
            return sl;
        }

        /// <summary>
        /// Replaces the whole page content with the error view; OnLoginFailed below does the same.
        /// </summary>
        public void OnError(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Exception ex)
        {
            this.Content = new ErrorView(ex);
        }

        public void OnLoginFailed(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Exception ex)
        {
            this.Content = new ErrorView(ex);
        }

        /// <summary>
        /// Grade shown in large type when it is not blank; otherwise the header gets 15 padding and
        /// spacing instead. Then one centered email button is added per teacher of the course.
        /// </summary>
        private View GetHeaderLayout(CycleGrade cycleGrade)
        {
            StackLayout headerLayout = new StackLayout();
            headerLayout.Orientation = StackOrientation.Vertical;
            if (!string.IsNullOrWhiteSpace(cycleGrade.GradeValue))
            {
                headerLayout.Children.Add(AppStyle.TextLabel(LabelStyle.BigChar, cycleGrade.GradeValue));
            }
            else
            {
                headerLayout.Padding = new Thickness(15);
                headerLayout.Spacing = 15;
            }
            foreach (var teacher in cycleGrade.Course.Teachers)
            {
                EmailButton emailButton = new EmailButton(this, "Teacher", teacher.FullName.OriginalString, teacher.EmailAddress, AppStyle.FontOfSize(NamedSize.Medium));
                emailButton.HorizontalOptions = LayoutOptions.Center;
                emailButton.VerticalOptions = LayoutOptions.Center;
                headerLayout.Children.Add(emailButton);
            }

            // No ExternalId means no fetch, so the header itself says there are no assignments.
            // The height check uses IsNullOrEmpty, so a whitespace-only grade gets no big grade
            // label but still gets the 150 minimum.
            if (cycleGrade.ExternalId == null)
            {
                headerLayout.Children.Add(AppStyle.TextLabel(LabelStyle.LargeTitle, "No assignments", LayoutOptions.Center));
                if (!String.IsNullOrEmpty(cycleGrade.GradeValue))
                {
                    headerLayout.MinimumHeightRequest = 150;
                }
                else
                {
                    headerLayout.MinimumHeightRequest = 100;
                }

            }
            else
            {
                headerLayout.MinimumHeightRequest = 100;
            }

            return headerLayout;
        }

    }

    /// <summary>
    /// Read-only list of assignment groups, one per category in source order. It needs a non-null
    /// category collection, since foreach over null throws. The parameterless form gives the empty
    /// list used while loading.
    /// </summary>
    public class AssignmentCategoryDataGroups : IReadOnlyList<AssignmentCategoryDataGroup>
    {

        private List<AssignmentCategoryDataGroup> p_items;

        public AssignmentCategoryDataGroups(AssignmentCategories assignmentCategories)
        {
            p_items = new List<AssignmentCategoryDataGroup>();
            foreach (AssignmentCategory category in assignmentCategories)
            {
                p_items.Add(new AssignmentCategoryDataGroup(category));
            }
        }

        public AssignmentCategoryDataGroups()
        {
            p_items = new List<AssignmentCategoryDataGroup>();
        }


        public IEnumerator<AssignmentCategoryDataGroup> GetEnumerator()
        {
            return p_items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return p_items.GetEnumerator();
        }



        public AssignmentCategoryDataGroup this[int index]
        {
            get { return p_items[index]; }
        }

        public int Count
        {
            get { return p_items.Count; }
        }
    }

    /// <summary>
    /// One list section: its items are the category's assignments in order, and CategoryDescription
    /// is the section title.
    /// </summary>
    public class AssignmentCategoryDataGroup : IReadOnlyList<AssignmentGradeData>
    {
        private string p_categoryDescription;
        private AssignmentCategory p_category;
        public string CategoryDescription
        {
            get { return p_categoryDescription; }
        }

        public AssignmentCategory Category
        {
            get { return p_category; }
        }

        private List<AssignmentGradeData> p_items;

        public AssignmentCategoryDataGroup(AssignmentCategory category)
        {
            p_category = category;
            p_categoryDescription = GetCategoryDescription(category);

            p_items = new List<AssignmentGradeData>();
            foreach (AssignmentGrade assignment in category.Assignments)
            {
                p_items.Add(new AssignmentGradeData(assignment));
            }
        }

        /// <summary>
        /// For example, Name "Homework", Weight "40%", Average "92" gives "Homework (40%) -
        /// Average: 92"; with an empty Weight it gives "Homework - Average: 92".
        /// </summary>
        private string GetCategoryDescription(AssignmentCategory category)
        {
            StringBuilder title = new StringBuilder();
            title.Append(category.Name);
            if (!string.IsNullOrEmpty(category.Weight))
            {
                title.Append(" (");
                title.Append(category.Weight);
                title.Append(")");
            }
            if (!string.IsNullOrEmpty(category.Average))
            {
                title.Append(" - Average: ");
                title.Append(category.Average);
            }

            return title.ToString();
        }



        public IEnumerator<AssignmentGradeData> GetEnumerator()
        {
            return p_items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return p_items.GetEnumerator();
        }



        public AssignmentGradeData this[int index]
        {
            get { return p_items[index]; }
        }

        public int Count
        {
            get { return p_items.Count; }
        }
    }

    /// <summary>
    /// Holds display strings worked out once, in the constructor, for the cell bindings.
    /// </summary>
    public class AssignmentGradeData
    {
        private string p_title;
        private string p_detailText;
        private bool p_detailTextVisible;
        private string p_grade;
        private AssignmentGrade p_assignment;
        public string Title
        {
            get { return p_title; }
        }

        public string DetailText
        {
            get { return p_detailText; }
        }

        public bool DetailTextVisible
        {
            get { return p_detailTextVisible; }
        }

        public string Grade
        {
            get { return p_grade; }
        }

        public AssignmentGrade Assignment
        {
            get { return p_assignment; }
        }

        public AssignmentGradeData(AssignmentGrade assignment)
        {
            p_assignment = assignment;

            p_title = assignment.AssignmentName;
            p_detailText = GetDetailText(assignment);
            // An assignment with no detail lines hides the detail label instead of leaving an
            // empty gap.
            p_detailTextVisible = !string.IsNullOrEmpty(p_detailText);
            p_grade = assignment.Grade;

        }

        /// <summary>
        /// Lines come in a fixed order: Assigned on, Due, Weight, each extra detail, then Note.
        /// </summary>
        private string GetDetailText(AssignmentGrade assignment)
        {
            StringBuilder detailText = new StringBuilder();

            AppendDetail("Assigned on", assignment.DateAssignedLabel, detailText);
            AppendDetail("Due", assignment.DateDueLabel, detailText);
            AppendDetail("Weight", assignment.Weight, detailText);

            // An exception while enumerating Details keeps the lines already added, drops the rest
            // of the details and still goes on to Note.
            try
            {
                foreach (var detail in assignment.Details)
                {
                    AppendDetail(detail.Title, detail.Text, detailText);
                }
            }
            catch
            {
            }

            AppendDetail("Note", assignment.Note, detailText);

            return detailText.ToString();
        }


        /// <summary>
        /// Skips the pair when title or text is null or empty, and puts newlines only between
        /// entries. For example, Weight "10" and Note "Late" with nothing else gives "Weight: 10",
        /// a newline, then "Note: Late".
        /// </summary>
        private void AppendDetail(string title, string text, StringBuilder detailText)
        {
            if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(text))
            {
                if (detailText.Length > 0)
                {
                    detailText.Append(System.Environment.NewLine);
                }
                detailText.Append(title);
                detailText.Append(": ");
                detailText.Append(text);
            }
        }


    }
}
