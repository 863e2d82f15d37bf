/*
 * Builds a vertical layout with a StudentHeader above a ListView of the cycle's grades. Each row
 * shows the period, the course name with its details, and the grade value. Pull-to-refresh raises
 * the Refresh event for the owner to handle. Selecting a row opens a GradeDetailPage for grades
 * that qualify and then clears the selection.
 */
using System;
using Telranix.Grades;
using Telranix.XLabsExtensions;
using Xamarin.Forms;

namespace ParentConnectionMobile
{
    /// <summary>
    /// Displays grades in a list-view.
    /// </summary>
    public class GradeCycleView : StackLayout
	{
        private GradeAPIManager p_gradeAPI;
        private Cycle p_cycle;
        private Student p_student;
        private LoginCredentials p_credentials;
        
        public event Action Refresh;

        public GradeCycleView(
            LoginCredentials credentials,
            GradeAPIManager gradeAPI, 
            Cycle cycle)
		{
            p_gradeAPI = gradeAPI;
            p_cycle = cycle;
            // The student is taken from the cycle's parent Cycles collection, so cycle.Cycles must
            // be set.
            p_student = cycle.Cycles.Student;
            p_credentials = credentials;
            // The template binds each row to ShortPeriod, CourseName, CourseDetails and GradeValue
            // on the grade item, and HasUnevenRows lets rows differ in height.
            ListView listView = new ListView(CachingStrategy.DefaultCachingStrategy)
            {
                ItemsSource = cycle.Grades,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() =>
                    {

                        Label periodNameLbl =
                            AppStyle.BoundLabel(LabelStyle.MedChar, "ShortPeriod");
                        StackLayout courseNameDetailsLayout = new StackLayout
                        {
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Spacing = 0
                        };
                        courseNameDetailsLayout.Children.Add(AppStyle.BoundLabel(LabelStyle.LargeTitle, "CourseName"));
                        courseNameDetailsLayout.Children.Add(AppStyle.BoundLabel(LabelStyle.Details, "CourseDetails"));
                        Label gradeValueLbl =
                            AppStyle.BoundLabel(LabelStyle.MedChar, "GradeValue");
                        return GridCell(periodNameLbl, courseNameDetailsLayout, gradeValueLbl);
                    })
            };

            listView.IsPullToRefreshEnabled = true;

            // Pull-to-refresh only raises Refresh; this view does not reload any data itself.
            listView.Refreshing += (object sender, EventArgs e) =>
            {
                if (Refresh != null)
                {
                    Refresh();
                }
            };

            listView.ItemSelected += (object sender, SelectedItemChangedEventArgs args) =>
            {

                CycleGrade selectedCycle = (CycleGrade)args.SelectedItem;

                // Setting SelectedItem to null below fires ItemSelected again with a null item,
                // and this check ignores that second event.
                if (selectedCycle != null)
                {
                    // A grade without an ExternalId opens details only when its cycle's
                    // CycleGradeType is Cycle, while a grade with an ExternalId always opens
                    // details.
                    if (selectedCycle.ExternalId == null)
                    {
                        if (selectedCycle.Cycle.CycleGradeType == CycleGradeTypes.Cycle)
                        {
                            Navigation.PushAsync(new GradeDetailPage(p_credentials,
                                p_gradeAPI, selectedCycle));
                        }
                    }
                    else
                    {
                        Navigation.PushAsync(new GradeDetailPage(p_credentials,
                                p_gradeAPI, selectedCycle));
                    }
                    // Clearing the selection lets the same row be tapped again.
                    listView.SelectedItem = null;
                }
            };

            StudentHeader studentHeader = new StudentHeader(p_student, p_cycle.LongName);
            Orientation = StackOrientation.Vertical;
            Children.Add(studentHeader);
            Children.Add(listView);
            // Android gets 15 units of bottom padding, and other platforms get none.
            if (Device.OS == TargetPlatform.Android)
            {
                Padding = new Thickness(0, 0, 0, 15);
            }
            else
            {
                Padding = new Thickness(0, 0, 0, 0);
            }
            Spacing = 0;
		}

        private Grid HorizontalGridLayout(View leftView, View midView, View rightView)
        {
            Grid retval = new Grid
            {
                Padding = new Thickness(5, 5),
                MinimumHeightRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The columns are auto, star, auto: the outer views size to their content and the
            // middle column takes the remaining width.
            retval.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            retval.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            retval.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            retval.Children.Add(leftView, 0, 0);
            retval.Children.Add(midView, 1, 0);
            retval.Children.Add(rightView, 2, 0);
            return retval;
        }

        private ViewCell GridCell(View leftView, View midView, View rightView)
        {
            return new ViewCell()
            {
                View = HorizontalGridLayout(leftView, midView, rightView)
            };
        }

	}
}
