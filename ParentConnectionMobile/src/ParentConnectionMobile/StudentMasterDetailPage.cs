/*
 * Hosts the student views in a master/detail layout. The master is a student list and the detail
 * is the selected student's tabbed page. Init picks the default student, stores the district key
 * in user preferences, and fills the detail pane before creating the master list. The master list
 * receives this page so it can call ShowSingleStudentPage to swap the detail when another student
 * is chosen.
 */
using Xamarin.Forms;
using Telranix.Grades;

namespace ParentConnectionMobile
{
    public class StudentMasterDetailPage : MasterDetailPage
    {
        public StudentMasterDetailPage(GradeAPIManager gradeAPI, LoginCredentials credentials, Students students)
        {
            Init(gradeAPI, credentials, students, null, null);
        }

        public StudentMasterDetailPage(GradeAPIManager gradeAPI, LoginCredentials credentials, Students students, Telranix.Grades.Grades grades, AttendanceEvents attendanceEvents)
        {
            Init(gradeAPI, credentials, students, grades, attendanceEvents);
        }

        private void Init(GradeAPIManager gradeAPI, LoginCredentials credentials, Students students, Telranix.Grades.Grades grades, AttendanceEvents attendanceEvents)
        {
            Student student = gradeAPI.GetDefaultStudent(students);

            // The district key is saved before any page is built.
            UserPrefs.SetValue("DistrictKey", credentials.District.Key);

            // With no default student, the detail is a titled empty page inside a NavigationPage
            // instead of a student view.
            if (student != null)
                ShowSingleStudentPage(gradeAPI, credentials, student, grades, attendanceEvents);
            else
            {
                Detail = new NavigationPage(new ContentPage()
                {
                    Title = "No Students"
                });
            }

            // The master list is given this page and the chosen student so it can mark the current
            // student and switch the detail.
            Master = new StudentsPage(gradeAPI, credentials, this, students, student);
            if (Device.OS != TargetPlatform.Android)
            {
                Icon = "Slideout.png";
                Master.Icon = "Slideout.png";
            }
        }

        public void ShowSingleStudentPage(GradeAPIManager gradeAPI, LoginCredentials credentials, Student student, Telranix.Grades.Grades grades, AttendanceEvents attendanceEvents)
        {
            bool createNavigationPages = false;
            // On Android, the whole tabbed StudentPage sits inside one NavigationPage. On other
            // platforms, each tab gets its own NavigationPage, and the tabbed page itself becomes
            // the detail.
            if (Device.OS == TargetPlatform.Android)
                createNavigationPages = false;
            else
                createNavigationPages = true;

            StudentPage studentPage = new StudentPage(createNavigationPages, gradeAPI, credentials, student, grades, attendanceEvents);

            if (createNavigationPages)
                Detail = studentPage;
            else
                Detail = new NavigationPage(studentPage);
        }
    }
}
