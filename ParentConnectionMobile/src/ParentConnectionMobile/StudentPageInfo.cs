/*
 * Describes a child page for the tabbed student view. It classifies the page by its concrete class
 * and supplies the tab title and icon for supported pages. Its static helpers treat any page as a
 * possible IStudentPage: each finds the interface on the page and forwards a state query or
 * show/defer call to it. When the page is null or does not implement the interface, queries return
 * false and calls do nothing. Callers create an instance for the inner page, then apply it to the
 * page actually placed in the tab bar with SetPageInfo.
 */
using Xamarin.Forms;
using Telranix.Grades;

namespace ParentConnectionMobile
{
    public class StudentPageInfo
    {
        private StudentPageTypes p_type;
        private string p_title;
        private string p_icon;
        private bool p_supported;
        private bool p_isStudentPage;
        private Page p_page;

        public StudentPageTypes Type { get { return p_type; } }
        public string Title { get { return p_title; } }
        public string Icon { get { return p_icon; } }
        public bool Supported { get { return p_supported; } }
        public bool IsStudentPage { get { return p_isStudentPage; } }
        public Page Page { get { return p_page; } }

        /// <summary>
        /// Unsupported pages are returned unchanged. Supported ones always get the title, and get
        /// the icon only on iOS. The same page is returned for chaining.
        /// </summary>
        public Page SetPageInfo(Page page)
        {
            if (p_supported)
            {
                page.Title = p_title;
                switch (Device.OS)
                {
                    case TargetPlatform.iOS:
                        page.Icon = p_icon;
                        break;
                }
            }
            return page;
        }

        public static bool PageIsInitialized(Page page)
        {
            IStudentPage studentPage = GetStudentPage(page);
            if (studentPage != null)
                return studentPage.IsInitialized();
            else
                return false;
        }

        public static bool PageIsDeferred(Page page)
        {
            IStudentPage studentPage = GetStudentPage(page);
            if (studentPage != null)
                return studentPage.IsDeferred();
            else
                return false;
        }

        public static void ShowPage(Page page)
        {
            IStudentPage studentPage = GetStudentPage(page);
            if (studentPage != null)
                studentPage.OnShow();
        }

        public static void DeferPage(Page page)
        {
            IStudentPage studentPage = GetStudentPage(page);
            if (studentPage != null)
                studentPage.OnDefer();
        }

        /// <summary>
        /// Returns null both for a null page and for a page that does not implement IStudentPage,
        /// and the helpers above treat that as false or as no action.
        /// </summary>
        public static IStudentPage GetStudentPage(Page page)
        {
            try
            {
                if (page != null)
                {
                    if (page is IStudentPage)
                        return (IStudentPage)page;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Classification is by concrete class only. A wrapped page, such as a NavigationPage
        /// holding a GradePage, comes out as Unknown here.
        /// </summary>
        public static StudentPageTypes GetPageType(Page page)
        {
            if (page is GradePage)
                return StudentPageTypes.Grades;
            else if (page is RecentAssignmentsPage)
                return StudentPageTypes.Assignments;
            else if (page is AttendancePage)
                return StudentPageTypes.Attendance;
            else
                return StudentPageTypes.Unknown;
        }

        public StudentPageInfo(Page page)
        {
            p_page = page;
            p_type = GetPageType(page);
            switch (p_type)
            {
                case StudentPageTypes.Grades:
                    p_title = "Grades";
                    p_icon = "Notebook.png";
                    p_isStudentPage = true;
                    p_supported = true;
                    break;
                case StudentPageTypes.Assignments:
                    p_title = "Assignments";
                    p_icon = "Documents.png";
                    p_isStudentPage = true;
                    p_supported = true;
                    break;
                case StudentPageTypes.Attendance:
                    p_title = "Attendance";
                    p_icon = "Checkbox.png";
                    p_isStudentPage = true;
                    p_supported = true;
                    break;
                default:
                    // The invitation page has type Unknown but is still marked as a supported
                    // student page, so it gets the "Invite" title and icon. It is never remembered
                    // as the last tab. Any other unrecognized page is unsupported and keeps its
                    // own title.
                    if (page is InvitationPage)
                    {
                        p_title = "Invite";
                        p_icon = "User_Add.png";
                        p_isStudentPage = true;
                        p_supported = true;
                    }
                    else
                        p_supported = false;
                    break;
            }
        }
    }
}
