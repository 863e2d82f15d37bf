/*
 * Builds the sidebar of a master-detail screen: a grouped list of signed-in accounts and their
 * students. Tapping an entry switches the detail page. InitListView creates a fresh ListView each
 * time and calls SetListBinding to fill it, so every change of account or student rebuilds the
 * whole list and records the choice in user preferences. Tapping another account loads its
 * students through GradeAPIManager.GetStudentsAsync, whose three callbacks show the default
 * student, a user page or an error page. The fields hold the account and student last bound, which
 * later taps and the retry action read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using ParentConnectionMobile.Pages;
using XLabs.Forms.Controls;
using Telranix.Grades;
using Galmeza.Utilities;

namespace ParentConnectionMobile
{
    public class StudentsPage : ContentPage
    {
        // State
        StudentMasterDetailPage p_parent;
        /// <summary>
        /// Taken from the current credentials' Parent. It is the same collection that sign-out and
        /// login failure remove entries from, and it is the Value of the add-account row.
        /// </summary>
        LoginCredentialsCollection p_credentialsCollection;
        LoginCredentials p_currentCredentials;
        Students p_students;
        Student p_currentStudent;
        /// <summary>
        /// Replaced by every InitListView call; SetListBinding writes its ItemsSource, so it must
        /// exist before that method runs.
        /// </summary>
        ListView p_listView;

        /// <summary>
        /// Creates the list before calling SetListBinding, which writes to p_listView. The
        /// templates and handler made here bind to ListItem and ListItems by property name, so
        /// renaming those properties breaks the bindings.
        /// </summary>
        public void InitListView(GradeAPIManager gradeAPI, LoginCredentials loginCredentials, Students students, Student currentStudent)
        {
            p_listView = new ListView(CachingStrategy.DefaultCachingStrategy);
            p_listView.IsGroupingEnabled = true;
            p_listView.HasUnevenRows = true;

            SetListBinding(gradeAPI, loginCredentials, students, currentStudent);

            p_listView.GroupHeaderTemplate = new DataTemplate(() =>
            {
                StackLayout stackLayout = new StackLayout();
                stackLayout.Padding = new Thickness(5, 5);
                stackLayout.Orientation = StackOrientation.Horizontal;
                // Binds to ListItems.Text, the group caption such as "USER" or "STUDENTS".
                Label label = AppStyle.BoundLabel(LabelStyle.SectionHeader, "Text");
                stackLayout.Children.Add(label);
                stackLayout.BackgroundColor = label.BackgroundColor;
                return new ExtendedViewCell()
                {
                    SeparatorColor = label.BackgroundColor,
                    BackgroundColor = label.BackgroundColor,
                    ShowAccessory = false,
                    View = stackLayout,
                    Height = 25
                };
            });

            p_listView.ItemTemplate = new DataTemplate(() =>
            {
                var stackLayout = new StackLayout();
                // On iOS the row is indented 40 on the left; other platforms use 5 on every side.
                if (PlatformInfo.OS == RuntimePlatform.iOS)
                    stackLayout.Padding = new Thickness(40, 5, 5, 5);
                else
                    stackLayout.Padding = new Thickness(5, 5);
                stackLayout.Orientation = StackOrientation.Horizontal;
                stackLayout.VerticalOptions = LayoutOptions.Center;

                var icon = new Image();
                icon.SetBinding(Image.SourceProperty, "Icon");
                stackLayout.Children.Add(icon);

                var mainLabel = AppStyle.BoundLabel(LabelStyle.UserLabel, "Text");
                mainLabel.SetBinding(Label.TextColorProperty, "TextColor");
                var detailLabel = AppStyle.BoundLabel(LabelStyle.UserDetailLabel, "DetailText");
                detailLabel.SetBinding(Label.TextColorProperty, "DetailTextColor");
                // DetailTextVisible is false when DetailText is empty, so rows added with the
                // four-argument Add show a single line.
                detailLabel.SetBinding(Label.IsVisibleProperty, "DetailTextVisible");

                var group = new StackLayout();
                group.Orientation = StackOrientation.Vertical;
                group.VerticalOptions = LayoutOptions.Center;
                group.Children.Add(mainLabel);
                group.Children.Add(detailLabel);
                group.Spacing = 10;
                stackLayout.Children.Add(group);

                stackLayout.BackgroundColor = mainLabel.BackgroundColor;

                return new ExtendedViewCell()
                {
                    AccessoryType = CellAccessoryType.DisclosureIndicator,
                    ShowAccessory = true,
                    SeparatorColor = mainLabel.BackgroundColor,
                    BackgroundColor = mainLabel.BackgroundColor,
                    View = stackLayout,
                    Height = 50
                };
            });

            // The entry's Value picks the action: a Student switches student, a LoginCredentials
            // switches to or shows that account, and the collection itself, which is the
            // add-account row, opens sign-in.
            p_listView.ItemSelected += async (sender, args) =>
            {
                if (args.SelectedItem != null)
                {
                    var selected = ((ListItem)args.SelectedItem).Value;
                    if (selected is Student)
                    {
                        // Reads p_currentCredentials at tap time, so it follows the account last
                        // bound rather than the one passed to this call.
                        SetStudent(gradeAPI, p_currentCredentials, (Student)selected);
                    }
                    else if (selected is LoginCredentials)
                    {
                        await SelectCredentialsAsync((LoginCredentials)selected);
                    }
                    else if (selected is LoginCredentialsCollection)
                    {
                        await AddCredentialsAsync();
                    }
                    // Closes the sidebar after any handled tap.
                    p_parent.IsPresented = false;
                    // Clearing the selection lets the same row be tapped again, since ItemSelected
                    // fires only when the selection changes; the null check above ignores the
                    // event this raises.
                    p_listView.SelectedItem = null;
                }
            };

            p_listView.BackgroundColor = BackgroundColor;
            this.Content = p_listView;
        }

        /// <summary>
        /// Requires p_listView to exist and credentials.Parent to be non-null. Rows for the current
        /// account and student use the "selected" colors. The STUDENTS group is added even when
        /// students is null, leaving an empty header.
        /// </summary>
        public void SetListBinding(GradeAPIManager gradeAPI, LoginCredentials credentials, Students students, Student currentStudent)
        {
            p_currentCredentials = credentials;
            p_credentialsCollection = credentials.Parent;
            p_students = students;
            p_currentStudent = currentStudent;

            var listGroups = new ListGroups();

            var userItems = listGroups.Add("USER");

            Color studentColor = Color.FromHex(AppStyle.StudentSidebarSelectedTextColor);
            Color studentDetailColor = Color.FromHex(AppStyle.StudentSidebarSelectedDetailColor);
            Color textColor = Color.FromHex(AppStyle.StudentSidebarUnselectedTextColor);
            Color textDetailColor = Color.FromHex(AppStyle.StudentSidebarUnselectedDetailColor);

            foreach (var x in p_credentialsCollection)
            {
                // Each account is matched to the current one with == and shows its district short
                // name as detail text.
                if (x == p_currentCredentials)
                    userItems.Add("Users.png", x.Username, x, studentColor, x.District.ShortName, studentDetailColor);
                else
                    userItems.Add("Users.png", x.Username, x, textColor, x.District.ShortName, textDetailColor);
            }
            // With no accounts the row reads "Add account", otherwise "Add another account"; its
            // Value is the collection.
            if (p_credentialsCollection.Count == 0)
                userItems.Add("User_Add_Solid.png", "Add account", p_credentialsCollection, textColor);
            else
                userItems.Add("User_Add_Solid.png", "Add another account", p_credentialsCollection, textColor);

            var studentsItems = listGroups.Add("STUDENTS");

            try
            {
                if (p_students != null)
                {
                    // With no student passed, the collection's own CurrentStudent is highlighted
                    // instead.
                    if (p_currentStudent == null)
                        p_currentStudent = p_students.CurrentStudent;

                    foreach (var x in p_students)
                    {
                        if (p_currentStudent == x)
                            studentsItems.Add("User.png", x.Name.ToString(), x, studentColor);
                        else
                            studentsItems.Add("User.png", x.Name.ToString(), x, textColor);
                    }
                }
            }
            catch
            {
            }

            p_listView.ItemsSource = listGroups;

            // Keep the last user ID and last student ID if one was selected
            var userPreferences = new UserPreferences();
            // Only the passed-in currentStudent is stored, not the fallback chosen above; for a
            // user ID of 42 the student goes under the key "LastStudent-42".
            userPreferences.SetValue("LastUserId", credentials.UserId);
            if (currentStudent != null)
                userPreferences.SetValue("LastStudent-" + credentials.UserId, currentStudent.StudentId);
            userPreferences.Commit();
        }

        public StudentsPage(GradeAPIManager gradeAPI, LoginCredentials loginCredentials, StudentMasterDetailPage parent, Students students, Student currentStudent)
        {
            Title = "Students";

            p_parent = parent;

            double topMargin = 0;

            // Only iOS gets a top margin, equal to the status bar height; other platforms keep 0.
            switch (PlatformInfo.OS)
            {
                case RuntimePlatform.iOS:
                    {
                        Display display = new Display();
                        topMargin = display.StatusBarHeight;
                    }
                    break;
            }

            Padding = new Thickness (0, topMargin, 0, 0);
            // Set before InitListView because the list copies the page's BackgroundColor.
            BackgroundColor = Color.FromHex(AppStyle.StudentListBackgroundColor);
            InitListView(gradeAPI, loginCredentials, students, currentStudent);
        }

		private void SetStudent(GradeAPIManager gradeAPI, LoginCredentials credentials, Student student)
		{
			// Rebuilds the list from the student's own Students collection with that student
			// highlighted, then shows the student's detail page.
			InitListView(gradeAPI, credentials, student.Students, student );

			p_parent.ShowSingleStudentPage ( gradeAPI, credentials, student, null, null ) ;
		}

		private async Task SelectCredentialsAsync(LoginCredentials credentials)
		{
			// credentials = a node that was clicked on in the list in the Sidebar
			// p_credentials = credentials of the currently displayed user

			if ( credentials == p_currentCredentials )
				DisplayUserPage ( credentials ) ;

			else
				await SetCredentialsAsync ( credentials ) ;
		}

		/// <summary>
		/// Rebuilds the sidebar for the new account with no students yet, which also makes it the
		/// current account. It then shows a loading page and leaves the rest to the callbacks
		/// passed to GetStudentsAsync.
		/// </summary>
		public async Task SetCredentialsAsync(LoginCredentials credentials)
		{
			var gradeAPI = GradeAPIManager.GetGradeAPI(credentials);
			InitListView(gradeAPI, credentials, null, null);
			p_parent.Detail = new LoadingPage();
			await gradeAPI.GetStudentsAsync(credentials, p_parent, OnGetStudents, OnGetStudentsError, OnGetStudentsLoginFailed);
		}

		private async Task AddCredentialsAsync()
		{
			// The sign-in page receives the collection so that a new account can be added to it.
			var childPage = await LoginPage.Create(p_credentialsCollection);
            p_parent.Detail = WrapTabs(new LogoNavigationPage(childPage, "Sign In"));
        }

        void DisplayUserPage(LoginCredentials credentials)
        {
            UserPage childPage = new UserPage ( credentials, OnCredentialsChanged ) ;
            p_parent.Detail = WrapTabs(new NavigationPage(childPage));
        }

		/// <summary>
		/// Called by UserPage after a sign-out removed an account. With none left, the whole app
		/// returns to sign-in; otherwise the first remaining account is loaded.
		/// </summary>
		async void OnCredentialsChanged(LoginCredentialsCollection credentials)
		{
			if ( credentials.Count == 0 )
			{
                LoginPage childPage = await LoginPage.Create ( credentials ) ;
                App.ReplaceMainPage(new LogoNavigationPage(childPage, "Sign In"));
			}
			else
				await SetCredentialsAsync ( credentials [ 0 ] ) ;
		}

        /// <summary>
        /// Wraps the page in a TabbedPage with a single tab.
        /// </summary>
        TabbedPage WrapTabs(Page page)
        {
            var tabbedPage = new TabbedPage();
            tabbedPage.Children.Add(page);
            return tabbedPage;
        }

		private void OnGetStudentsError(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Exception ex)
		{
            p_parent.Detail = new LogoNavigationPage(new ErrorPage("Error", ex), "Error");
        }

		void OnGetStudents ( LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Students students )
		{
			// GradeAPIManager picks the default student. If there is none, the account's settings
			// page is shown instead of a student page.
			var defaultStudent = gradeAPI.GetDefaultStudent ( students ) ;
			InitListView (gradeAPI,  credentials, students, defaultStudent);

			if ( defaultStudent != null )
				p_parent.ShowSingleStudentPage( gradeAPI, credentials, defaultStudent, null, null);
			else
				DisplayUserPage ( credentials ) ;
		}

		public void OnGetStudentsLoginFailed ( LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Exception ex )
		{
			// If the login failed, remove the credentials from the list and alert the user, also
			// when a retry fails with credentials already removed
			
			var credentialsCollection = credentials.Parent;
			// The lookup is by UserId. A result of -1 means the account is already gone, as on a
			// failed retry, and nothing is removed or saved.
			int index = credentialsCollection.IndexOf(credentials.UserId);
			if (index > -1)
			{
				credentialsCollection.RemoveAt(index);
				AccountUtilities.SaveCredentials(credentialsCollection);
			}
			// Try Again reloads p_currentCredentials, which SetCredentialsAsync set to the failed
			// account when it rebuilt the list.
			p_parent.Detail = new LogoNavigationPage(new ErrorPage("Login Error", ex, "Try Again", RetryLoadAsync), "Login Error");
		}

		async Task RetryLoadAsync ()
		{
			await SetCredentialsAsync(p_currentCredentials);
		}

        // Types

        class ListGroups : List<ListItems>
        {
            /// <summary>
            /// Adds an empty group with the given caption and returns it so rows can be added.
            /// </summary>
            public ListItems Add(string text)
            {
                var result = new ListItems() { Text = text };
                Add(result);
                return result;
            }
        }

        /// <summary>
        /// Holds the rows of one list group; Text is the group header caption.
        /// </summary>
        class ListItems : List<ListItem>
        {
            public string Text { get; set; }

            /// <summary>
            /// The detail color copies the text color, and the empty detail text hides the detail
            /// label.
            /// </summary>
            public ListItem Add(string icon, string text, object value, Color textColor)
            {
                var item = new ListItem()
                {
                    Icon = icon,
                    Text = text,
                    Value = value,
                    TextColor = textColor,
                    DetailText = "",
                    DetailTextColor = textColor
                };
                Add(item);
                return item;
            }

            public ListItem Add(string icon, string text, object value, Color textColor, string detailText, Color detailTextColor)
            {
                var item = new ListItem()
                {
                    Icon = icon,
                    Text = text,
                    Value = value,
                    TextColor = textColor,
                    DetailText = detailText,
                    DetailTextColor = detailTextColor
                };
                Add(item);
                return item;
            }
        }

        /// <summary>
        /// Represents one sidebar row; Value holds the Student, LoginCredentials or collection that
        /// the tap handler acts on.
        /// </summary>
        class ListItem
        {
            public string Icon { get; set; }

            public string Text { get; set; }

            public object Value { get; set; }

            public Color TextColor { get; set; }

            public string DetailText { get; set; }

            public Color DetailTextColor { get; set; }

            /// <summary>
            /// Controls detail label visibility through its binding.
            /// </summary>
            public bool DetailTextVisible { get { return !string.IsNullOrEmpty(DetailText); } }
        }
    }
}
