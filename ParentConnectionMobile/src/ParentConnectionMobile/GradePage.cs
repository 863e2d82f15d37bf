/*
 * Shows a student's grades as a paged carousel with one GradeCycleLoadingView per grading cycle
 * that has any grades. DisplayGrades asks the grade API for grades, and the p_gettingGrades guard
 * lets only one request run at a time; OnGradesReceived, OnError and OnLoginFailed each clear it.
 * OnGradesReceived rebuilds the carousel and picks a page: a saved selection if there is one, else
 * the last Cycle-type cycle with a non-blank grade, else 0. SetCurrentIndex then tells each
 * IStudentPage child whether it is current, previous or next; the current one is shown at once and
 * its neighbours after a delay. Refresh paths save the selected index first so the rebuilt
 * carousel reopens the same page.
 */
using Xamarin.Forms;
using System;
using System.Net.NetworkInformation;
using Telranix.Grades;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Auth;

namespace ParentConnectionMobile
{
    public class GradePage : ContentPage, IStudentPage
    {

        private GradeAPIManager p_gradeAPI;
        private Student p_currentStudent;
        /// <summary>
        /// -1 means no saved page, which makes OnGradesReceived choose a default cycle.
        /// </summary>
        private int p_selectedIndex = -1;
        private LoginCredentials p_credentials;
        private bool p_gettingGrades;
        private PagedCarouselLayout p_carousel;

        private Grades p_currentGrades;

        /// <summary>
        /// When grades are passed in, they are shown at once and p_initialized is set, so OnShow
        /// will not fetch them again. Otherwise a LoadingView stays until OnShow. The field
        /// initializer of p_initialized runs before this body, so this assignment holds.
        /// </summary>
        public GradePage(LoginCredentials credentials, GradeAPIManager gradeAPI, Student currentStudent, Grades grades)
        {
            p_gradeAPI = gradeAPI;
            p_currentStudent = currentStudent;
            p_credentials = credentials;

            this.Title = "Grades";

            NavigationPage.SetBackButtonTitle(this, " ");
            this.Padding = new Thickness(0, 0, 0, 0);

            p_carousel = null;

            this.Content = new LoadingView();

            if (grades != null)
            {
                p_initialized = true;
                OnGradesReceived(credentials, this, gradeAPI, currentStudent, grades);
            }

        }

        private void ToolbarRefresh()
        {

            // The index is read before p_carousel is cleared, because GetSelectedIndex reads it
            // from the carousel.
            p_selectedIndex = GetSelectedIndex();

            p_carousel = null;
            this.Content = new LoadingView();
            DisplayGrades();
        }


        /// <summary>
        /// Wired to each cycle view's Refresh event; it fetches again but keeps the current
        /// carousel on screen until new grades arrive.
        /// </summary>
        private void Refresh()
        {
            p_selectedIndex = GetSelectedIndex();
            DisplayGrades();
        }

        /// <summary>
        /// Rebuilds the carousel from the cached grades without any network request.
        /// </summary>
        private void Redraw()
        {
            if (p_currentGrades != null)
            {
                p_selectedIndex = GetSelectedIndex();
                OnGradesReceived(p_credentials, this, p_gradeAPI, p_currentStudent, p_currentGrades);
            }
        }

        /// <summary>
        /// Returns -1 when there is no carousel, such as after an error, so the next build picks a
        /// default page.
        /// </summary>
        private int GetSelectedIndex()
        {
            if (p_carousel != null)
            {
                return p_carousel.SelectedIndex;
            }
            return -1;
        }

        private bool p_initialized = false;

        public void OnShow()
        {

            if (!p_initialized)
            {
                p_initialized = true;
                DisplayGrades();
            }


        }


        public bool IsCurrentPage { get; set; }

        public bool IsNextPage { get; set; }

        public bool IsPreviousPage { get; set; }

        public bool IsInitialized()
        {
            return p_initialized;
        }

        public void OnDefer()
        {
        }

        public bool IsDeferred()
        {
            return false;
        }



        /// <summary>
        /// If a request is already running, the call does nothing at all. FinishedLoading stays
        /// false until OnGradesReceived sets it.
        /// </summary>
        public async void DisplayGrades()
        {
            if (!p_gettingGrades)
            {
                p_gettingGrades = true;
                FinishedLoading = false;
                await p_gradeAPI.GetGradesAsync(p_credentials, this, p_currentStudent, OnGradesReceived, OnError, OnLoginFailed);
            }

        }

        public bool FinishedLoading { get; set; }

        public void OnGradesReceived(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Student student, Grades grades)
        {
            p_currentGrades = grades;
            Cycles cycles = grades.Cycles;
            if (cycles.Count > 0)
            {
                int selectedIndex = 0;
                PagedCarouselLayout carousel = new PagedCarouselLayout();
                carousel.HorizontalOptions = LayoutOptions.FillAndExpand;
                carousel.VerticalOptions = LayoutOptions.FillAndExpand;
                carousel.OverlayPager = false;
                carousel.SelectedIndexChanged += OnIndexChanged;
                // Animation is off while pages and the selection are set up, and is turned back on
                // before the carousel becomes the content.
                carousel.Animated = false;

                foreach (Telranix.Grades.Cycle cycle in cycles)
                {
                    if (cycle.Grades.Count > 0)
                    {

                        GradeCycleLoadingView cycleLayout = new GradeCycleLoadingView(credentials, gradeAPI, cycle);
                        cycleLayout.Refresh += Refresh;
                        carousel.Children.Add(cycleLayout);
                        // Counts only the cycles actually added, so cycles with no grades do not
                        // shift the page indices.
                        int carouselIndex = carousel.Children.Count - 1;

                        if (p_selectedIndex == -1)
                        {
                            int gradeCount = 0;
                            foreach (CycleGrade cycleGrade in cycle.Grades)
                            {

                                if (!String.IsNullOrWhiteSpace(cycleGrade.GradeValue))
                                {
                                    gradeCount++;
                                }
                            }
                            // only select a cycle by default.
                            if (cycle.CycleGradeType == CycleGradeTypes.Cycle && gradeCount > 0)
                            {
                                // A later matching cycle overwrites an earlier one, so the last
                                // wins: with pages [Cycle with grade, Cycle with grade, Semester],
                                // the default is 1.
                                selectedIndex = carouselIndex;
                            }
                        }
                    }

                }

                this.FinishedLoading = true;

                if (p_selectedIndex == -1)
                {
                    p_selectedIndex = selectedIndex;
                }

                p_carousel = carousel;

                if (carousel.Children.Count > 0)
                {
                    int currentSelectedIndex = carousel.SelectedIndex;
                    // A saved index that no longer fits, for example after fewer cycles come back,
                    // falls back to page 0.
                    if (p_selectedIndex > -1 && p_selectedIndex < carousel.Children.Count)
                    {
                        carousel.SelectedIndex = p_selectedIndex;
                    }
                    else
                    {
                        carousel.SelectedIndex = 0;
                    }
                    // If the selection did not move, SetCurrentIndex is called here directly; for
                    // a moved one the code relies on OnIndexChanged, subscribed above.
                    if (currentSelectedIndex == carousel.SelectedIndex)
                    {
                        SetCurrentIndex(carousel.SelectedIndex);
                    }


                }

                carousel.Animated = true;

                this.Content = carousel;


            }
            else
            {
                p_carousel = null;
                // Reached only when there are no cycles at all; cycles that exist but have no
                // grades still give an empty carousel.
                this.Content = new ErrorView("No grading cycles found.");
            }


            p_gettingGrades = false;
        }

        private void OnIndexChanged(int index)
        {
            SetCurrentIndex(index);
        }

        /// <summary>
        /// Example with index 3: page 3 is current and shown now if uninitialized; pages 2 and 4
        /// become previous and next and are queued for OnShow; pages 1 and 5 are queued for
        /// OnDefer; others only have their flags cleared.
        /// </summary>
        private void SetCurrentIndex(int index)
        {

            try
            {
                PagedCarouselLayout carousel = p_carousel;
                if (carousel != null)
                {

                    List<IStudentPage> showPages = new List<IStudentPage>();
                    List<IStudentPage> deferPages = new List<IStudentPage>();

                    for (int i = 0; i < carousel.Children.Count; i++)
                    {
                        View child = carousel.Children[i];
                        if (child is IStudentPage)
                        {
                            IStudentPage studentPage = (IStudentPage)child;
                            if (i == index)
                            {
                                studentPage.IsCurrentPage = true;
                                studentPage.IsNextPage = false;
                                studentPage.IsPreviousPage = false;
                                if (!studentPage.IsInitialized())
                                {
                                    // Called on the main thread; any exception thrown by the
                                    // page's OnShow is swallowed.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        try
                                        {
                                            studentPage.OnShow();
                                        }
                                        catch
                                        {

                                        }
                                    });
                                }
                            }
                            else if (i == index - 1)
                            {
                                studentPage.IsCurrentPage = false;
                                studentPage.IsNextPage = false;
                                studentPage.IsPreviousPage = true;
                                if (!studentPage.IsInitialized())
                                {
                                    showPages.Add(studentPage);
                                }
                            }
                            else if (i == index + 1)
                            {
                                studentPage.IsCurrentPage = false;
                                studentPage.IsNextPage = true;
                                studentPage.IsPreviousPage = false;
                                if (!studentPage.IsInitialized())
                                {
                                    showPages.Add(studentPage);
                                }
                            }
                            else
                            {
                                int distance = Math.Abs(index - i);
                                studentPage.IsCurrentPage = false;
                                studentPage.IsNextPage = false;
                                studentPage.IsPreviousPage = false;
                                if (distance == 2)
                                {
                                    if (!studentPage.IsInitialized() && !studentPage.IsDeferred())
                                    {
                                        deferPages.Add(studentPage);
                                    }
                                }
                            }
                        }

                    }


                    if (showPages.Count > 0 || deferPages.Count > 0)
                    {
                        // The 800 ms wait runs on a background task so the UI is not blocked; the
                        // queued calls are then sent back to the main thread.
                        Task.Factory.StartNew(() =>
                        {
                            System.Threading.Thread.Sleep(800);
                            try
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    foreach (IStudentPage page in showPages)
                                    {

                                        page.OnShow();

                                    }
                                    foreach (IStudentPage page in deferPages)
                                    {
                                        page.OnDefer();
                                    }
                                });
                            }
                            catch
                            {

                            }
                        });

                    }
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Clearing the carousel makes the next selection default, and clearing the guard lets a
        /// later DisplayGrades try again; OnLoginFailed below does the same.
        /// </summary>
        public void OnError(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Exception ex)
        {
            p_carousel = null;
            this.Content = new ErrorView(ex);
            p_gettingGrades = false;
        }


        public void OnLoginFailed(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Exception ex)
        {
            p_carousel = null;
            this.Content = new ErrorView(ex);
            p_gettingGrades = false;
        }



    }
}
