/*
 * Presents one student's data as tabs for grades, recent assignments, attendance and invitations.
 * The first three tabs appear only when the API allows them, and the invitation tab is always
 * added. The constructors run the setup steps in a fixed order: store inputs, add each tab, then
 * mark setup complete and select the last tab the user viewed. That tab is remembered in user
 * preferences under "LastStudentPage". Depending on a constructor flag, each tab is wrapped in its
 * own navigation page or added bare, and StudentPageInfo supplies each tab's title and icon.
 */
using Telranix;
using Telranix.Grades;
using System;
using Xamarin.Forms;

namespace ParentConnectionMobile
{
    public class StudentPage : ExtendedTabbedPage
    {
        private Student p_student;
        private GradeAPIManager p_gradeAPI;
        private LoginCredentials p_credentials;
        private bool p_initCompleted;
        private StudentPageTypes p_lastStudentPage;
        private bool p_createChildNavigationPages;

        /// <summary>
        /// Any stored value other than the three known names, including a missing one, maps to
        /// Unknown.
        /// </summary>
        public static StudentPageTypes GetLastPageType()
        {
            switch (UserPrefs.GetValue("LastStudentPage"))
            {
                case "Grades":
                    return StudentPageTypes.Grades;
                case "Assignments":
                    return StudentPageTypes.Assignments;
                case "Attendance":
                    return StudentPageTypes.Attendance;
            }
            return StudentPageTypes.Unknown;
        }

        /// <summary>
        /// Unknown types, such as the invitation tab, are not written, so the previously saved tab
        /// is kept.
        /// </summary>
        public static void SetLastPageType(StudentPageTypes pageType)
        {
            switch (pageType)
            {
                case StudentPageTypes.Grades:
                    UserPrefs.SetValue("LastStudentPage", "Grades");
                    break;
                case StudentPageTypes.Assignments:
                    UserPrefs.SetValue("LastStudentPage", "Assignments");
                    break;
                case StudentPageTypes.Attendance:
                    UserPrefs.SetValue("LastStudentPage", "Attendance");
                    break;
            }
        }

        public StudentPage(bool createChildNavigationPages, GradeAPIManager gradeAPI, LoginCredentials credentials, Student student)
        {
            // Init must run first because every InitX step reads the fields it sets. InitFinished
            // must run last: until it sets p_initCompleted, OnCurrentPageChanged ignores the
            // automatic selection that happens while tabs are added, so the saved last tab is not
            // overwritten.
            Init(createChildNavigationPages, gradeAPI, credentials, student);
            InitGrades(null);
            InitRecentAssignments();
            InitAttendance(null);
            InitInvitations();
            InitFinished();
        }

        public StudentPage(bool createChildNavigationPages, GradeAPIManager gradeAPI, LoginCredentials credentials, Student student, Telranix.Grades.Grades grades, AttendanceEvents attendanceEvents)
        {
            Init(createChildNavigationPages, gradeAPI, credentials, student);
            InitGrades(grades);
            InitRecentAssignments();
            InitAttendance(attendanceEvents);
            InitInvitations();
            InitFinished();
        }

        private void Init(bool createChildNavigationPages, GradeAPIManager gradeAPI, LoginCredentials credentials, Student student)
        {
            p_createChildNavigationPages = createChildNavigationPages;
            // The saved tab is read here, before any child is added and before the tab-change
            // handler starts persisting.
            p_lastStudentPage = GetLastPageType();
            p_student = student;
            p_gradeAPI = gradeAPI;
            p_credentials = credentials;
        }

        private void InitFinished()
        {
            p_initCompleted = true;
            SetCurrentPage(p_lastStudentPage);
        }

        private void InitGrades(Telranix.Grades.Grades grades)
        {
            // The tab is omitted when the API turns grades off. A saved preference for it then
            // finds no page in PageFromType.
            if (p_gradeAPI.APIBase.ShowGrades)
            {
                GradePage gradePage = new GradePage(p_credentials, p_gradeAPI, p_student, grades);
                AddChild(gradePage);
            }
        }
        private void InitRecentAssignments()
        {
            if (p_gradeAPI.APIBase.ShowRecentAssignments)
            {
                RecentAssignmentsPage assignmentsPage = new RecentAssignmentsPage(p_credentials, p_gradeAPI, p_student);
                AddChild(assignmentsPage);
            }
        }
        private void InitAttendance(AttendanceEvents attendanceEvents)
        {
            if (p_gradeAPI.APIBase.ShowAttendance)
            {
                AttendancePage attendancePage = new AttendancePage(p_credentials, p_gradeAPI, p_student, attendanceEvents);
                AddChild(attendancePage);
            }
        }
        private void InitInvitations()
        {
            InvitationPage invitationPage = new InvitationPage();
            AddChild(invitationPage);
        }

        /// <summary>
        /// Decides how a tab is wrapped. With child navigation pages on, student pages get a
        /// StudentNavigationPage, which keeps their tab type, and other pages get a plain
        /// NavigationPage. Otherwise the page is added bare. Title and icon are applied to the
        /// outer page, because that is the page the tab bar shows.
        /// </summary>
        private void AddChild(Page page)
        {
            StudentPageInfo pageInfo = new StudentPageInfo(page);

            Page studentPage;
            if (p_createChildNavigationPages)
            {
                if (pageInfo.IsStudentPage)
                    studentPage = new StudentNavigationPage(pageInfo);
                else
                    studentPage = new NavigationPage(page);
            }
            else
                studentPage = page;

            pageInfo.SetPageInfo(studentPage);
            Children.Add(studentPage);
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();

            // Changes before setup completes are ignored, so tabs being added neither save a
            // preference nor trigger a show.
            if (p_initCompleted)
            {
                if (CurrentPage != null)
                {
                    // When each tab has its own navigation page, that page shows its own title, so
                    // only bare tabs copy the title onto this page.
                    if (!p_createChildNavigationPages)
                        Title = CurrentPage.Title;

                    SetLastPageType(GetPageType(CurrentPage));
                }
                ShowCurrentPage();
            }
        }

        /// <summary>
        /// If the saved type has no matching tab (Unknown, or hidden by the API flags), the current
        /// tab stays and only the title is refreshed. The current page is shown in every case.
        /// </summary>
        private void SetCurrentPage(StudentPageTypes pageType)
        {
            Page page = PageFromType(pageType);
            if ((page != null) && (CurrentPage != page))
            {
                CurrentPage = page;
                Title = page.Title;
            }
            else if (CurrentPage != null)
                Title = CurrentPage.Title;

            ShowCurrentPage();
        }

        private void ShowCurrentPage()
        {
            StudentPageInfo.ShowPage(CurrentPage);
        }

        private Page PageFromType(StudentPageTypes pageType)
        {
            // Unknown returns null without scanning, so the invitation tab is never selected this
            // way.
            if (pageType != StudentPageTypes.Unknown)
            {
                foreach (Page page in Children)
                {
                    if (IsStudentPage(page, pageType))
                        return page;
                }
            }
            return null;
        }

        public static bool IsStudentPage(Page page, StudentPageTypes pageType)
        {
            return (GetPageType(page) == pageType);
        }

        /// <summary>
        /// A StudentNavigationPage reports the type it was built with, because the wrapper itself
        /// is not a GradePage or similar. All other pages are classified by their concrete class.
        /// </summary>
        public static StudentPageTypes GetPageType(Page page)
        {
            if (page != null)
            {
                if (page is StudentNavigationPage)
                    return ((StudentNavigationPage)page).Type;
                else
                    return StudentPageInfo.GetPageType(page);
            }
            return StudentPageTypes.Unknown;
        }
    }
}
