/*
 * A content page for a branded grade portal. It loads branding for its context URI, applies the
 * colors to AppStyle, and then either lists the students of every saved account or shows a sign-in
 * view. One StackLayout holds a loading view, an optional sign-in view and an optional grouped
 * student list, and DisplayView makes exactly one of them visible. Student fetches report back
 * through callbacks: each success adds one StudentGroup, an error swaps in an error view, and a
 * failed sign-in drops that account. A settings page reached from the toolbar hands changed
 * credentials back here, which rebuilds everything.
 */
using Telranix.Grades.Models;
using Telranix.Grades;
using ParentConnectionMobile.MobileUI;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ParentConnectionMobile
{
    public class BrandedGradePage : ContentPage, INavigationContextPage
    {
        private Context p_context;
        public Context Context { get { return p_context; } }

        private LoadingView p_loadingView;

        private StackLayout p_baseLayout;
        private ListView p_listView;

        /// <summary>
        /// One StudentGroup per signed-in account, bound as the list's grouped ItemsSource. It is
        /// created only in LoadContextAsync, so InitCredentialsAsync depends on that having run
        /// first.
        /// </summary>
        private ObservableCollectionFast<StudentGroup> p_studentGroups;

        private LoginCredentialsCollection p_credentialsCollection;

        /// <summary>
        /// The fallback sign-in title. LoadContextAsync replaces it with the branded title when one
        /// is supplied.
        /// </summary>
        private string loginTitle = "Sign In";
        public BrandedGradePage()
        {
            p_baseLayout = new StackLayout();
            p_baseLayout.Orientation = StackOrientation.Vertical;
            p_baseLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            p_baseLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

            p_loadingView = new LoadingView();
            p_loadingView.VerticalOptions = LayoutOptions.FillAndExpand;
            p_loadingView.IsVisible = false;
            p_baseLayout.Children.Add(p_loadingView);

            Content = p_baseLayout;
            SetTitle("  ");
        }

        private void DisplayLoadingView()
        {
            DisplayView(p_loadingView);
        }

        /// <summary>
        /// Hides every other child first and then shows the target, leaving one visible child. If
        /// the view is not a child of the base layout, every child ends up hidden.
        /// </summary>
        private void DisplayView(View view)
        {
            foreach (View child in p_baseLayout.Children)
            {
                if (child != view)
                {
                    child.IsVisible = false;
                }
            }
            foreach (View child in p_baseLayout.Children)
            {
                if (child == view)
                {
                    child.IsVisible = true;
                }
            }
        }

        private LoginView p_loginView;

        public bool ShouldCreateNavigationPage()
        {
            return true;
        }


        /// <summary>
        /// Shows the loading view, then fetches BrandedGradeInfo from the context URI's path and
        /// query, and registers it as a district, with a test district when one is given.
        /// </summary>
        public async Task LoadContextAsync(Context context)
        {
            p_context = context;

            DisplayLoadingView();

            BrandedGradeInfo brandedGradeInfo = await context.APIClient.GetObjectAsync<BrandedGradeInfo>(context.Uri.PathAndQuery);

            Districts districts = new Districts();
            District district = districts.Add(brandedGradeInfo);

            if (brandedGradeInfo.TestDistrict != null)
            {
                districts.TestDistrict = new TestDistrict(districts, brandedGradeInfo.TestDistrict);

            }
            string title = brandedGradeInfo.Title;
            if (!string.IsNullOrEmpty(title))
            {
                loginTitle = title;
            }

            // Each branded color replaces the shared AppStyle value only when it is non-empty, so
            // missing fields keep their existing styling.
            if (!string.IsNullOrEmpty(brandedGradeInfo.HighlightColor))
            {
                AppStyle.HighlightColor = brandedGradeInfo.HighlightColor;
            }

            if (!string.IsNullOrEmpty(brandedGradeInfo.StudentHeaderBackgroundColor))
            {
                AppStyle.StudentHeaderBackgroundColor = brandedGradeInfo.StudentHeaderBackgroundColor;
            }

            if (!string.IsNullOrEmpty(brandedGradeInfo.StudentHeaderTextColor))
            {
                AppStyle.StudentHeaderTextColor = brandedGradeInfo.StudentHeaderTextColor;
            }

            if (!string.IsNullOrEmpty(brandedGradeInfo.LoginMessageTextColor))
            {
                AppStyle.LoginMessageTextColor = brandedGradeInfo.LoginMessageTextColor;
            }

            if (!string.IsNullOrEmpty(brandedGradeInfo.TextColor))
            {
                AppStyle.TextColor = brandedGradeInfo.TextColor;
            }

            if (!string.IsNullOrEmpty(brandedGradeInfo.DetailTextColor))
            {
                AppStyle.DetailTextColor = brandedGradeInfo.DetailTextColor;
            }

            if (!string.IsNullOrEmpty(brandedGradeInfo.EmailLinkTextColor))
            {
                AppStyle.EmailLinkTextColor = brandedGradeInfo.EmailLinkTextColor;
            }

            if (!string.IsNullOrEmpty(brandedGradeInfo.ValueTextColor))
            {
                AppStyle.ValueTextColor = brandedGradeInfo.ValueTextColor;
            }



            // Credentials are loaded only when the district has at least one URL. Without one, no
            // student collection is made and the page keeps showing the loading view.
            if (district.Urls.Count > 0)
            {
                p_studentGroups = new ObservableCollectionFast<StudentGroup>();

                LoginCredentialsCollection credentialsCollection = AccountUtilities.LoadCredentials(district.Districts);

                await InitCredentialsAsync(credentialsCollection);
            }
        }


        /// <summary>
        /// Rebuilds the page from a credentials collection; called at start and whenever the
        /// settings page reports a change. The old list is taken out and p_listView set to null
        /// before the students are fetched, so the next result rebuilds the list.
        /// </summary>
        private async Task InitCredentialsAsync(LoginCredentialsCollection credentialsCollection)
        {
            p_credentialsCollection = credentialsCollection;
            // The toolbar is cleared here as well. InitListView adds the Settings item back only
            // once a student result arrives.
            p_studentGroups.Clear();
            ToolbarItems.Clear();
            if (p_listView != null)
                p_baseLayout.Children.Remove(p_listView);
            p_listView = null;
            if (credentialsCollection.Count > 0)
            {
                SetTitle("Students");
                DisplayLoadingView();
                // Iterates over a copy made by ToList, because OnLoginFailed may remove entries
                // from this collection while the awaited calls run.
                foreach (LoginCredentials loginCredentials in credentialsCollection.ToList())
                {
                    await GradeAPIManager.GetGradeAPI(loginCredentials).GetStudentsAsync(loginCredentials, this, this.OnGetStudents, this.OnError, this.OnLoginFailed);
                }
            }
            else
            {
                SetTitle(loginTitle);


                // The sign-in view is built once and reused on later calls. It starts hidden so
                // that DisplayView controls when it appears.
                if (p_loginView == null)
                {
                    p_loginView = await LoginView.Create(this, credentialsCollection);
                    p_loginView.ParentNavigationPage = Context.NavigationPage;
                    // A sign-in from this view goes to OnLogin, which replaces any existing group
                    // for that user.
                    p_loginView.OnStudentsReceived = OnLogin;
                    p_loginView.IsVisible = false;
                    p_baseLayout.Children.Add(p_loginView);
                }

                DisplayView(p_loginView);
            }
        }



        /// <summary>
        /// Assigns Title only when the value differs, so repeated calls with the same text do not
        /// set it again.
        /// </summary>
        private void SetTitle(string title)
        {
            if (!string.Equals(title, Title))
            {
                Title = title;
            }
        }

        #region ToolBar

        /// <summary>
        /// Opens the settings page with the current credentials. Changes made there come back
        /// through OnCredentialsChanged and rebuild the page.
        /// </summary>
        public void OnToolbarClicked()
        {
            BrandedGradeSettingsPage brandedGradeSettingsPage = new BrandedGradeSettingsPage(Context.NavigationPage, p_credentialsCollection, OnCredentialsChanged);
            brandedGradeSettingsPage.OnCredentialsChanged = OnCredentialsChanged;

            Navigation.PushAsync(brandedGradeSettingsPage);
        }

        private async void OnCredentialsChanged(LoginCredentialsCollection credentialsCollection)
        {
            await InitCredentialsAsync(credentialsCollection);
        }


        #endregion ToolBar
        /// <summary>
        /// Removes any group already listed for this user before adding the new one, so signing in
        /// again does not list the same account twice.
        /// </summary>
        private void OnLogin(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Students students)
        {
            RemoveStudentGroup(credentials.UserId);

            OnGetStudents(credentials, page, gradeAPI, students);
        }

        /// <summary>
        /// Safe to call on every result. The toolbar item is added only when the toolbar is empty,
        /// the list is created only when it is null, and in every case the list is made the visible
        /// child.
        /// </summary>
        public void InitListView()
        {
            SetTitle("Students");

            if (ToolbarItems.Count == 0)
            {
                ToolbarItems.Add(new ToolbarItem("Settings", "", OnToolbarClicked));
            }

            if (p_listView == null)
            {
                // Grouping uses StudentGroup.Name as the section header, while each row's label
                // binds to StudentGroupItem.Name.
                p_listView = new ListView(CachingStrategy.DefaultCachingStrategy)
                {
                    IsGroupingEnabled = true,
                    GroupDisplayBinding = new Binding("Name")
                };

                p_listView.ItemTemplate = new DataTemplate(() =>
                {
                    ViewCell viewCell = new ViewCell();
                    StackLayout layout = new StackLayout();
                    layout.VerticalOptions = LayoutOptions.FillAndExpand;
                    layout.HorizontalOptions = LayoutOptions.FillAndExpand;
                    layout.Padding = new Thickness(15, 0, 15, 0);
                    Label label = AppStyle.BoundLabel(LabelStyle.LargeTitle, "Name");
                    label.VerticalOptions = LayoutOptions.FillAndExpand;
                    label.HorizontalOptions = LayoutOptions.FillAndExpand;
                    label.VerticalTextAlignment = TextAlignment.Center;
                    layout.Children.Add(label);
                    viewCell.View = layout;

                    return viewCell;
                });

                // Only student rows open a page. A selection of any other type is simply cleared.
                p_listView.ItemSelected += (sender, e) =>
                {
                    if (p_listView.SelectedItem != null)
                    {
                        if (p_listView.SelectedItem is StudentGroupItem)
                        {
                            Student student = ((StudentGroupItem)p_listView.SelectedItem).Student;
                            LoginCredentials loginCredentials = student.Students.Credentials;

                            GradeAPIManager gradeAPI = GradeAPIManager.GetGradeAPI(loginCredentials);

                            StudentPage studentPage = new StudentPage(false, gradeAPI, loginCredentials, student);

                            // On Android the student page takes the navigation bar's background
                            // for its tabs, and its bar text color only when that color is not
                            // white. Other platforms tint with the configured highlight color.
                            switch (Device.OS)
                            {
                                case TargetPlatform.Android:
                                    studentPage.TabBackgroundColor = Context.NavigationPage.BarBackgroundColor;
                                    if (Context.NavigationPage.BarTextColor != Color.White)
                                    {
                                        studentPage.BarTextColor = Context.NavigationPage.BarTextColor;
                                    }
                                    break;
                                default:
                                    studentPage.TintColor = Color.FromHex(Config.HighlightColor);
                                    break;
                            }

                            Navigation.PushAsync(studentPage);
                        }
                        // Clearing the selection lets the same row be tapped again. The event this
                        // raises exits at the null check.
                        p_listView.SelectedItem = null;
                    }
                };
                p_listView.ItemsSource = p_studentGroups;
                p_listView.IsVisible = false;
                p_baseLayout.Children.Add(p_listView);
            }
            else
            {
                p_listView.ItemsSource = p_studentGroups;
            }

            DisplayView(p_listView);
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries that have not been checked yet. It
        /// removes every group whose UserId matches, ignoring case.
        /// </summary>
        private void RemoveStudentGroup(string userId)
        {
            for (int studentGroupIndex = p_studentGroups.Count - 1; studentGroupIndex >= 0; studentGroupIndex--)
            {
                if (string.Equals(p_studentGroups[studentGroupIndex].UserId, userId, System.StringComparison.OrdinalIgnoreCase))
                {
                    p_studentGroups.RemoveAt(studentGroupIndex);
                }
            }
        }

        /// <summary>
        /// Each successful fetch appends one group, so with several accounts the sections appear in
        /// the order the results arrive.
        /// </summary>
        private void OnGetStudents(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Students students)
        {
            InitListView();
            p_studentGroups.Add(new StudentGroup(students));
        }

        /// <summary>
        /// A failed fetch shows the error, with a retry that loads every account again.
        /// </summary>
        private void OnError(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Exception ex)
        {
            Content = new ErrorView(ErrorView.GetErrorMessage(ex, ErrorView.DefaultMessage), "Try Again", RetryLoad);
        }

        /// <summary>
        /// Puts the base layout back in place of the error view before reloading the same
        /// credentials.
        /// </summary>
        private async Task RetryLoad()
        {
            Content = p_baseLayout;
            await InitCredentialsAsync(p_credentialsCollection);
        }

        /// <summary>
        /// A failed sign-in removes that account from its collection and saves the change, so the
        /// app does not retry it on the next start. When no account is left, the sign-in view is
        /// shown.
        /// </summary>
        public async void OnLoginFailed(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Exception ex)
        {
            // The account is found through its parent collection by UserId. If it is no longer
            // there, nothing happens.
            LoginCredentialsCollection credentialsCollection = credentials.Parent;
            int userIndex = credentialsCollection.IndexOf(credentials.UserId);
            if (userIndex > -1)
            {
                credentialsCollection.RemoveAt(userIndex);
                AccountUtilities.SaveCredentials(credentialsCollection);
                // The page is rebuilt only when the last account is gone, which brings up the
                // sign-in view. Groups already listed for other accounts stay as they are.
                if (credentialsCollection.Count == 0)
                    await InitCredentialsAsync(credentialsCollection);
            }
        }



        public void OnLogin() { }
    }
}
