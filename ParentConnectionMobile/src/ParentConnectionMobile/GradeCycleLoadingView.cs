/*
 * Hosts a cycle's grades in a page slot that can be empty, can show a LoadingView placeholder, or
 * can show a full GradeCycleView. OnDefer installs the placeholder and OnShow builds the real
 * view, each at most once, tracked by two flags. ResetView clears both flags and rebuilds the
 * content according to whether this is the current page, a neighboring page or another page.
 */
using System;
using Telranix.Grades;
using Xamarin.Forms;

namespace ParentConnectionMobile
{
    /// <summary>
    /// For a given Cycle, shows a loading view while deferred and
    /// puts the grades in a GradeCycleView when shown.
    /// </summary>
    public class GradeCycleLoadingView : ContentView, IStudentPage
    {
        private LoginCredentials p_credentials;
        private GradeAPIManager p_gradeAPI;
        private Cycle p_cycle;
        public event Action Refresh;
        public GradeCycleLoadingView(LoginCredentials credentials,
            GradeAPIManager gradeAPI,
            Cycle cycle)
        {
            p_credentials = credentials;
            p_gradeAPI = gradeAPI;
            p_cycle = cycle;
        }

        protected void ResetView()
        {
            // The flags are captured before they are cleared, so a view that was never shown or
            // deferred stays untouched, while one that was is rebuilt for its current position.
            bool initialized = p_initialized;
            bool deferred = p_isDeferred;
            p_initialized = false;
            p_isDeferred = false;
            if(initialized || deferred)
            {
                if (IsCurrentPage)
                {
                    OnShow();
                }
                else if (IsPreviousPage || IsNextPage)
                {
                    OnDefer();
                }
                else
                {
                    // A view that is neither current nor next to the current page drops its
                    // content.
                    Content = null;
                }
            }
        }
        private bool p_initialized = false;
        public void OnShow()
        {
            if (!p_initialized)
            {
                p_initialized = true;
                GradeCycleView gradeCycleView = new GradeCycleView(p_credentials, p_gradeAPI, p_cycle);
                // This adds the handlers attached to Refresh at this moment to the child's event;
                // handlers added to Refresh later are not reached from this child.
                gradeCycleView.Refresh += Refresh;
                Content = gradeCycleView;
            }
        }
        public bool IsCurrentPage { get; set; }
        public bool IsNextPage { get; set; }
        public bool IsPreviousPage { get; set; }
        public bool IsInitialized()
        {
            return p_initialized;
        }
        private bool p_isDeferred = false;
        public void OnDefer()
        {
            // Deferring after OnShow does nothing, so the placeholder never replaces grades that
            // were already built.
            if(!p_initialized && !p_isDeferred)
            {
                p_isDeferred = true;
                Content = new LoadingView();
            }
        }
        public bool IsDeferred()
        {
            return p_isDeferred;
        }
        private void OnRefresh()
        {
            if(Refresh != null)
            {
                Refresh();
            }
        }
    }
}
