/*
 * Shows a cycle's grades as a standalone page, and builds its GradeCycleView immediately in the
 * constructor. It implements the same show and defer interface as the loading view but never
 * defers, and it forwards the child's pull-to-refresh as its own Refresh event.
 */
using System;
using Telranix.Grades;
using Xamarin.Forms;

namespace ParentConnectionMobile
{
    /// <summary>
    /// A page that displays the grades of a cycle.
    /// </summary>
    public class GradeCyclePage : ContentPage, IStudentPage
	{
        private LoginCredentials p_credentials;
        private GradeAPIManager p_gradeAPI;
        private Cycle p_cycle;
        public event Action Refresh;
        public GradeCyclePage(
            LoginCredentials credentials,
            GradeAPIManager gradeAPI,
            Cycle cycle)
		{
            p_credentials = credentials;
            p_gradeAPI = gradeAPI;
            p_cycle = cycle;
            Title = "Grades";
            // Because the content is built here, later OnShow calls find the page initialized and
            // do nothing.
            OnShow();
		}

        private bool p_initialized = false;
        public void OnShow()
        {
            if (!p_initialized)
            {
                p_initialized = true;
                GradeCycleView gradeCycleView = new GradeCycleView(
                    p_credentials,
                    p_gradeAPI,
                    p_cycle);
                // OnRefresh raises Refresh with the handlers attached at that time, including
                // those added after the constructor.
                gradeCycleView.Refresh += OnRefresh;
                Content = gradeCycleView;
            }
        }
        public bool IsInitialized()
        {
            return p_initialized;
        }
        public void OnDefer()
        {
            // Doesn't apply
        }
        public bool IsDeferred()
        {
            // This is always false because OnDefer never sets any state.
            return false;
        }
        private void OnRefresh()
        {
            if(Refresh != null)
            {
                Refresh();
            }
        }
        public bool IsCurrentPage { get; set; }
        public bool IsNextPage { get; set; }
        public bool IsPreviousPage { get; set; }
    }
}
