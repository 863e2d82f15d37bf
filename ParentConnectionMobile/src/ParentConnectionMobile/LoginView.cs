/*
 * Builds the sign-in form and runs the sign-in sequence. Picking a district fills the login-type
 * list, which starts a login-status query; the query's callback rewrites the messages, the school
 * list, which fields are enabled and the Sign In toolbar item. SignInAsync then logs in with the
 * status, the selected type and the typed credentials. LoginCallback saves the credentials and
 * requests the student list, and OnGetStudents hands that list to OnStudentsReceived.
 * p_loginStatus blocks sign-in until a current status arrives, and p_loggingIn blocks a second
 * sign-in while one is running.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Auth;
using Xamarin.Forms;
using Plugin.Geolocator.Abstractions;
using Plugin.Geolocator;
using System.Text;
using Telranix.Grades;
using Telranix.Grades.Models;

namespace ParentConnectionMobile
{
    public class LoginView : ScrollView
    {
        ImageEntry txtUsername;
        ImageEntry txtPassword;
        /// <summary>
        /// Created only when there is more than one district and null otherwise, so code that uses
        /// it checks districts.Count or null first.
        /// </summary>
        ListItems lstDistricts;
        ListItems lstSchools;
        ListItems lstDistrictUrls;
        ImageEntryButton btnDistricts;
        ImageEntryButton btnSchools;
        ImageEntryButton btnDistrictUrls;
        Telranix.Grades.Districts districts;
        Label lblMessages;
        LoadingView loadingView;
        ToolbarItem btnSignIn;
        Button btnTryAgain;
        public StudentsReceivedCallback OnStudentsReceived;

        Page p_page;
        public NavigationPage ParentNavigationPage;
        LoginCredentialsCollection p_credentialsCollection;
        /// <summary>
        /// Status for the selected district and login type; it is null while a query is pending,
        /// and then SignInAsync does nothing.
        /// </summary>
        LoginStatus p_loginStatus;
        /// <summary>
        /// Set just before LoginAsync and cleared by the failure and error callbacks.
        /// </summary>
        bool p_loggingIn;

        public void DisplayList(ListItems items, string title, ImageEntryButton source, bool allowSearch, bool allowDistance, bool groupByLetter)
        {
            ListPage page = new ListPage();
            page.Title = title;
            page.LoadItems(items, allowSearch, allowDistance, groupByLetter);
            // The list opens as a popover anchored to the button that was pressed.
            page.DisplayPopover(ParentNavigationPage, p_page, source.ButtonView);
        }
        LoginView() { }
        public static async Task<LoginView> Create(Page page, LoginCredentialsCollection credentialsCollection)
        {
            var loginView = new LoginView();
            await loginView.InitAsync(page, credentialsCollection);
            return loginView;
        }
        async Task InitAsync(Page page, LoginCredentialsCollection credentialsCollection)
        {
            p_page = page;
            p_credentialsCollection = credentialsCollection;

            switch (Device.OS)
            {
                case TargetPlatform.iOS:
                    BackgroundColor = Color.FromHex("#dddddd");
                    break;
                case TargetPlatform.Android:
                    break;
            }

            VerticalOptions = LayoutOptions.FillAndExpand;
            StackLayout stack = new StackLayout();
            stack.VerticalOptions = LayoutOptions.FillAndExpand;
            stack.Padding = new Thickness(10, 10, 10, 10);
            stack.Spacing = 10;

            districts = credentialsCollection.Districts;

            if (districts.Count > 1)
            {
                btnDistricts = new ImageEntryButton();
                btnDistricts.ImageSource = "Location.png";
                btnDistricts.Placeholder = "School District";
                lstDistricts = new ListItems();
                foreach (District district in districts)
                {
                    // Each district entry also carries its locations, and the district list is the
                    // only one opened with distance enabled.
                    lstDistricts.Add(district.Name, district, district.Locations);
                }
                stack.Children.Add(btnDistricts);
                btnDistricts.Clicked += (sender, e) =>
                {
                    DisplayList(lstDistricts, "Districts", btnDistricts, true, true, true);
                };
            }

            btnDistrictUrls = new ImageEntryButton();
            btnDistrictUrls.ImageSource = "Users.png";
            btnDistrictUrls.Placeholder = "Login Type";
            lstDistrictUrls = new ListItems();
            // Hidden until SelectDistrictAsync finds more than one login type.
            btnDistrictUrls.IsVisible = false;
            btnDistrictUrls.Clicked += (sender, e) =>
                {
                    DisplayList(lstDistrictUrls, "Select Type", btnDistrictUrls, false, false, false);
                };
            stack.Children.Add(btnDistrictUrls);

            btnSchools = new ImageEntryButton();
            btnSchools.ImageSource = "School.png";
            btnSchools.Placeholder = "School";
            // Hidden until a login status lists at least one school.
            btnSchools.IsVisible = false;
            stack.Children.Add(btnSchools);
            lstSchools = new ListItems();
            btnSchools.Clicked += (sender, e) =>
                {
                    DisplayList(lstSchools, "Schools", btnSchools, true, false, false);
                };

            txtUsername = new ImageEntry("User.png", "Username", false);
            stack.Children.Add(txtUsername);

            txtPassword = new ImageEntry("Lock.png", "Password", true);
            stack.Children.Add(txtPassword);

            if (lstDistricts != null)
            {
                // These handlers are attached before the default district is chosen at the end of
                // this method, so that choice takes the same path as a pick by the user.
                lstDistricts.SelectedIndexChanged += async () =>
                    {
                        btnDistricts.Text = lstDistricts.SelectedText;
                        await SelectDistrictAsync();
                    };
            }

            lstDistrictUrls.SelectedIndexChanged += async () =>
            {
                btnDistrictUrls.Text = lstDistrictUrls.SelectedText;
                await RefreshLoginDetailsAsync();
            };

            lstSchools.SelectedIndexChanged += () =>
            {
                btnSchools.Text = lstSchools.SelectedText;
            };

            txtUsername.Entry.Completed += (sender, e) =>
                {
                    txtPassword.Entry.Focus();
                };

            // Finishing the password field signs in, the same as the Sign In toolbar item.
            txtPassword.Entry.Completed += async (sender, e) =>
                {
                    await SignInAsync();
                };

            lblMessages = new Label {
                Text = "",
                TextColor = Color.FromHex(AppStyle.LoginMessageTextColor),
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = true};
            AppStyle.FontOfSize(NamedSize.Small).SetFont(lblMessages);
            stack.Children.Add(lblMessages);

            loadingView = new LoadingView(); 
            loadingView.IsVisible = false;
            stack.Children.Add(loadingView);

            btnTryAgain = new Button();
            btnTryAgain.Text = "Try Again";
            btnTryAgain.Clicked += async (sender, e) =>
                {
                    await RefreshLoginDetailsAsync();
                };
            btnTryAgain.IsVisible = false;
            stack.Children.Add(btnTryAgain);

            Content = stack;

            //Set the default district
            if (districts.Count > 1)
            {
                string districtKey;
                // A district saved under DistrictKey is selected again if it is still in the list;
                // otherwise the nearest district by location is tried.
                districtKey = UserPrefs.GetValue("DistrictKey");
                if (!string.IsNullOrEmpty(districtKey))
                {
                    int index;
                    index = this.districts.IndexOf(districtKey);
                    if (index > -1) lstDistricts.SelectedIndex = index;
                }

                if (lstDistricts.SelectedIndex == -1) await SetNearestDistrictAsync();
            }
            else
            {
                // With one district there is nothing to pick; with none, GetSelectedDistrict
                // returns null and only the message is cleared.
                await SelectDistrictAsync();
            }
        }
        async Task SelectDistrictAsync()
        {
            District district;
            district = GetSelectedDistrict();
            if (district != null)
            {
                // Selection events are off while the list is cleared and refilled, so
                // RefreshLoginDetailsAsync runs once, at the end of this method, and not on each
                // change.
                lstDistrictUrls.FireSelectionEvent = false;
                lstDistrictUrls.Clear();
                foreach (DistrictUrl districtUrl in district.Urls)
                {
                    lstDistrictUrls.Add(districtUrl.Name, districtUrl);
                }
                lstDistrictUrls.SelectedIndex = 0;
                btnDistrictUrls.Text = lstDistrictUrls.SelectedText;
                lstDistrictUrls.FireSelectionEvent = true;
                // The login-type button is shown only when there is a choice; a single type is
                // selected without showing it.
                if (lstDistrictUrls.Count > 1)
                {
                    btnDistrictUrls.IsVisible = true;
                }
                else
                {
                    btnDistrictUrls.IsVisible = false;
                }
            }
            await RefreshLoginDetailsAsync();
        }
        District GetSelectedDistrict()
        {
            // With one district the list is never built and that district is returned. With
            // several, the list selection decides, and no selection gives null. With none, the
            // result is null.
            if (districts.Count > 0)
            {
                if (districts.Count > 1)
                {
                    if (lstDistricts.SelectedIndex > -1)
                    {
                        return districts[lstDistricts.SelectedIndex];
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return districts[0];
                }
            }
            else
            {
                return null;
            }
        }
        DistrictUrl GetDistrictUrl()
        {
            return (DistrictUrl)lstDistrictUrls.SelectedValue;
        }
        async Task RefreshLoginDetailsAsync()
        {
            District district;
            DistrictUrl districtUrl;
            GradeAPIManager gradeAPI;

            district = GetSelectedDistrict();
            if (district != null)
            {
                // IsBusy is cleared only in LoginStatusCallback.
                p_page.IsBusy = true;
                districtUrl = GetDistrictUrl();
                if (districtUrl != null)
                {
                    gradeAPI = GradeAPIManager.GetGradeAPI(districtUrl, "");
                    lblMessages.Text = "";
                    // Removing the toolbar item and setting p_loginStatus to null stop a sign-in
                    // against the old status until the new one arrives.
                    p_page.ToolbarItems.Clear();
                    loadingView.IsVisible = true;
                    p_loginStatus = null;
                    await gradeAPI.GetLoginStatusAsync(
                        district,
                        districtUrl,
                        LoginStatusCallback);
                }
            }
            else
            {
                lblMessages.Text = "";
            }
        }
        void LoginStatusCallback(District district, DistrictUrl districtUrl, GradeAPIManager gradeAPI, LoginStatus loginStatus)
        {
            District selectedDistrict;
            selectedDistrict = GetSelectedDistrict();
            DistrictUrl selectedDistrictUrl;
            selectedDistrictUrl = GetDistrictUrl();
            // A response can arrive after the user has changed district or login type, and a
            // result for a pair that is no longer selected is dropped. For example, if the user
            // picks district A and then B before A answers, A's status is ignored.
            if (district == selectedDistrict && districtUrl == selectedDistrictUrl)
            {
                p_loginStatus = loginStatus;
                StringBuilder message;
                message = new StringBuilder();
                if (loginStatus.Enabled)
                {
                    message.Append("Sign in with your ");
                    message.Append(loginStatus.ProductName);
                    message.Append(" account.");
                    btnTryAgain.IsVisible = false;
                }
                else
                {
                    btnTryAgain.IsVisible = p_loginStatus.AllowRetry;
                }
                // Non-blank server messages are trimmed and added with a blank line between parts.
                // With Enabled true, product name P and messages ["", " Closed tonight "], the
                // text is "Sign in with your P account.", a blank line, then "Closed tonight".
                foreach (string loginMessage in loginStatus.Messages)
                {
                    if (!string.IsNullOrWhiteSpace(loginMessage))
                    {
                        if (message.Length > 0)
                        {
                            message.Append(Environment.NewLine);
                            message.Append(Environment.NewLine);
                        }
                        message.Append(loginMessage.Trim());
                    }
                }
                loadingView.IsVisible = false;
                lblMessages.Text = message.ToString();

                // The school list is rebuilt from this status; a school that fails to be added is
                // skipped.
                lstSchools.Clear();
                btnSchools.Text = "";
                btnSchools.IsVisible = (loginStatus.Schools.Count > 0);
                btnSchools.IsEnabled = (loginStatus.Schools.Count > 0);
                if (loginStatus.Schools.Count > 0)
                {
                    foreach (School school in loginStatus.Schools)
                    {
                        try
                        {
                            lstSchools.Add(school.Name, school);
                        }
                        catch
                        {
                        }
                    }
                }

                txtUsername.Entry.IsEnabled = loginStatus.Enabled;
                if (!string.IsNullOrWhiteSpace(loginStatus.UsernameTitle))
                {
                    txtUsername.Entry.Placeholder = loginStatus.UsernameTitle;
                }
                else
                {
                    txtUsername.Entry.Placeholder = "Username";
                }
                txtPassword.Entry.IsEnabled = loginStatus.Enabled;
                // This replaces the count-based IsEnabled set above, so when schools exist but
                // sign-in is disabled, the button is visible but inactive.
                btnSchools.IsEnabled = loginStatus.Enabled;
                p_page.IsBusy = false;

                if (loginStatus.Enabled)
                {
                    // Only one Sign In item is added; RefreshLoginDetailsAsync removed the old one
                    // before the query.
                    if (p_page.ToolbarItems.Count == 0)
                    {
                        btnSignIn = new ToolbarItem("Sign In", "", async () =>
                        {
                            await SignInAsync();
                        });
                        p_page.ToolbarItems.Add(btnSignIn);
                    }
                }
            }
        }
        async Task SignInAsync()
        {
            string username;
            string password;
            District district;
            DistrictUrl districtUrl;

            // Each precondition is checked in turn, and a failing one ends the method silently;
            // only credentials that fail IsValid produce an alert.
            if (!p_loggingIn)
            {
                district = GetSelectedDistrict();
                if (district != null)
                {
                    if (p_loginStatus != null)
                    {
                        if (p_loginStatus.Enabled)
                        {
                            districtUrl = GetDistrictUrl();
                            if (districtUrl != null)
                            {
                                username = txtUsername.Text;
                                password = txtPassword.Text;
                                string schoolId;
                                string schoolName;
                                DistrictUrl testUrl;

                                schoolId = "";
                                schoolName = "";
                                if (btnSchools.IsVisible)
                                {
                                    if (lstSchools.SelectedIndex > -1)
                                    {
                                        // The selected index is checked against the current
                                        // status's school list before use; when the school button
                                        // is hidden, schoolId and schoolName stay empty.
                                        if (lstSchools.SelectedIndex < p_loginStatus.Schools.Count)
                                        {
                                            School school = p_loginStatus.Schools[lstSchools.SelectedIndex];
                                            schoolId = school.SchoolId;
                                            schoolName = school.Name;
                                        }
                                    }
                                }

                                // When the username and password match the test district's
                                // account, sign-in goes to that district's URL of the same login
                                // type.
                                testUrl = GetTestUrl(districtUrl.LoginType, username, password);
                                if (testUrl != null)
                                {
                                    districtUrl = testUrl;
                                }

                                LoginCredentials credentials;
                                credentials = p_credentialsCollection.GetTempCredentials(districtUrl, username, password, schoolName, schoolId);

                                // Credentials rejected by IsValid produce an alert without any
                                // network call.
                                if (credentials.IsValid())
                                {
                                    p_loggingIn = true;
                                    GradeAPIManager gradeAPIManager;
                                    gradeAPIManager = GradeAPIManager.GetGradeAPI(credentials);
                                    loadingView.IsVisible = true;
                                    await gradeAPIManager.LoginAsync(credentials, p_page, LoginCallback, OnError);
                                }
                                else
                                {
                                    await p_page.DisplayAlert("Login Failed", "Invalid username or password.", "OK");
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns null unless a test district exists, accepts the username and password, and has a
        /// URL with the given login type; the first matching URL is returned.
        /// </summary>
        DistrictUrl GetTestUrl(LoginTypes loginType, string username, string password)
        {
            TestDistrict testData;

            testData = districts.TestDistrict;
            if (testData != null)
            {
                if (testData.ValidAccount(username, password))
                {
                    foreach (DistrictUrl districtUrl in testData.District.Urls)
                    {
                        if (districtUrl.LoginType == loginType)
                        {
                            return districtUrl;
                        }
                    }
                    return null;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        async void LoginCallback(GradeAPIManager gradeAPI, LoginCredentials credentials, bool loggedIn)
        {
            // On success the credentials are added to their parent collection and saved before the
            // student list is requested, and the loading view stays visible during the request.
            if (loggedIn)
            {
                var cc = credentials.Parent;
                cc.Add(credentials);
                AccountUtilities.SaveCredentials(cc);
                await gradeAPI.GetStudentsAsync(credentials, p_page, OnGetStudents, OnError, OnLoginFailed);
            }
            else
            {
                loadingView.IsVisible = false;
                p_loggingIn = false;
                await p_page.DisplayAlert("Login Failed", "Invalid username or password.", "OK");
            }
        }
        void OnGetStudents(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Students students)
        {
            // The toolbar is cleared so the Sign In item is not left on the page.
            p_page.ToolbarItems.Clear();
            if (OnStudentsReceived != null)
            {
                OnStudentsReceived.Invoke(credentials, page, gradeAPI, students);
            }
        }
        void DisplayError(string errorMessage, bool allowRetry)
        {
                    lblMessages.Text = errorMessage;
                    btnTryAgain.IsVisible = allowRetry;
        }
        void OnError(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Exception ex)
        {
                    loadingView.IsVisible = false;
                    p_loggingIn = false;
                    // The error text comes from ErrorView, with its default message as fallback,
                    // and the Try Again button is hidden.
                    DisplayError(ErrorView.GetErrorMessage(ex,ErrorView.DefaultMessage), false);
        }
        void OnLoginFailed(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Exception ex)
        {
            loadingView.IsVisible = false;
            p_loggingIn = false;
                    DisplayError("There was a problem signing in to your account.  Please try again.", false);
        }
        async Task SetNearestDistrictAsync()
        {
            // Any exception from the locator is ignored and leaves the district unselected.
            try
            {
                Plugin.Geolocator.Abstractions.IGeolocator locator = Plugin.Geolocator.CrossGeolocator.Current;
                // Asks for an accuracy of 50 and waits up to 10000 ms for a position, without
                // heading.
                locator.DesiredAccuracy = 50;
                Position position = await locator.GetPositionAsync(10000, null, false);
                if (position != null)
                {
                    SetPosition(new LatLong(position.Latitude, position.Longitude));
                }
            }
            catch
            {

            }
        }
        void SetPosition(LatLong latLong)
        {
            if (latLong != null)
            {
                int nearestDistrictIndex = districts.GetNearest(latLong, false);
                // The nearest district is applied only if nothing was selected while the position
                // was being found.
                if (lstDistricts.SelectedIndex == -1) lstDistricts.SelectedIndex = nearestDistrictIndex;
            }
        }
    }
}
