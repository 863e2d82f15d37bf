/*
 * Wraps a single student tab in a NavigationPage while still acting as an IStudentPage. Its tab
 * type is fixed at construction. Every state query and show request is forwarded to whatever page
 * is currently on top of its navigation stack, through StudentPageInfo helpers. When that top page
 * is not an IStudentPage, getters return false and setters and show calls do nothing.
 */
using Telranix.Grades;
using System;
using Xamarin.Forms;

namespace ParentConnectionMobile
{
    public class StudentNavigationPage : NavigationPage, IStudentPage
    {
        private StudentPageTypes p_type;

        public StudentPageTypes Type
        {
            get { return p_type; }
        }

        /// <summary>
        /// The base NavigationPage is built with the wrapped page before the constructor body runs.
        /// The check below can only reject the pageInfo afterwards.
        /// </summary>
        public StudentNavigationPage(StudentPageInfo pageInfo) : base(pageInfo.Page)
        {
            // Only pages that StudentPageInfo flags as student pages are accepted. Any other page
            // throws NotSupportedException. The invitation page passes, but its type is Unknown.
            if (pageInfo.IsStudentPage)
                p_type = pageInfo.Type;
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Both the initialized and deferred checks look at the current page, not the root one.
        /// They return false when the page on top is not an IStudentPage.
        /// </summary>
        public bool IsInitialized()
        {
            return StudentPageInfo.PageIsInitialized(CurrentPage);
        }

        public bool IsDeferred()
        {
            return StudentPageInfo.PageIsDeferred(CurrentPage);
        }

        public void OnShow()
        {
            StudentPageInfo.ShowPage(CurrentPage);
        }

        public void OnDefer()
        {
            // Specifically NOT deferring the page, because that creates a complex feedback loop.
            StudentPageInfo.ShowPage(CurrentPage);
        }

        /// <summary>
        /// These flags are stored on the page currently on top, not on the wrapper. After a push,
        /// they refer to the pushed page, and they read false if that page is not an IStudentPage.
        /// </summary>
        public bool IsCurrentPage
        {
            get
            {
                IStudentPage studentPage = StudentPageInfo.GetStudentPage(CurrentPage);
                return studentPage != null ? studentPage.IsCurrentPage : false;
            }
            set
            {
                IStudentPage studentPage = StudentPageInfo.GetStudentPage(CurrentPage);
                if (studentPage != null)
                    studentPage.IsCurrentPage = value;
            }
        }
        public bool IsNextPage
        {
            get
            {
                IStudentPage studentPage = StudentPageInfo.GetStudentPage(CurrentPage);
                return studentPage != null ? studentPage.IsNextPage : false;
            }
            set
            {
                IStudentPage studentPage = StudentPageInfo.GetStudentPage(CurrentPage);
                if (studentPage != null)
                    studentPage.IsNextPage = value;
            }
        }

        public bool IsPreviousPage
        {
            get
            {
                IStudentPage studentPage = StudentPageInfo.GetStudentPage(CurrentPage);
                return studentPage != null ? studentPage.IsPreviousPage : false;
            }
            set
            {
                IStudentPage studentPage = StudentPageInfo.GetStudentPage(CurrentPage);
                if (studentPage != null)
                    studentPage.IsPreviousPage = value;
            }
        }
    }
}
