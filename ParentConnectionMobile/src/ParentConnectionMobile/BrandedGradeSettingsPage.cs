/*
 * A settings page that lists each saved account as a "Manage Account" row showing its username,
 * followed by one "Add account" row. Tapping an account opens a UserPage. Tapping the last row
 * opens a sign-in page. Both report changes through CredentialsChanged, which closes the pushed
 * page, rebuilds the rows and passes the collection on to OnCredentialsChanged.
 */
using Xamarin.Forms;
using Telranix.Grades;


namespace ParentConnectionMobile
{
    public class BrandedGradeSettingsPage : ContentPage
    {
        private NavigationPage p_navigationPage;
        public CredentialsChangedDelegate OnCredentialsChanged;
        public BrandedGradeSettingsPage(NavigationPage navigationPage, LoginCredentialsCollection credentials, CredentialsChangedDelegate onCredentialsChanged)
        {
            p_navigationPage = navigationPage;
            OnCredentialsChanged = onCredentialsChanged;
            Init(credentials);
        }

        /// <summary>
        /// Pops the page that reported the change, redraws this list from the new collection, and
        /// then notifies the owner. Any exception thrown by the owner's handler is caught here and
        /// not passed on.
        /// </summary>
        private void CredentialsChanged(LoginCredentialsCollection credentials)
        {
            Navigation.PopAsync();
            Init(credentials);
            try
            {
                if (OnCredentialsChanged != null)
                {
                    OnCredentialsChanged(credentials);
                }
            }
            catch { }
        }

        /// <summary>
        /// A sign-in from the pushed LoginPage reports the collection that owns the new
        /// credentials.
        /// </summary>
        private void OnLogin(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Students students)
        {
            CredentialsChanged(credentials.Parent);
        }

        private LoginCredentialsCollection p_credentials;
        /// <summary>
        /// Rebuilds all rows on every call. The list view itself is created only on the first call,
        /// and later calls just swap its ItemsSource.
        /// </summary>
        public void Init(LoginCredentialsCollection credentials)
        {
            p_credentials = credentials;

            InitListView();

            ListViewItems items = new ListViewItems();

            foreach (LoginCredentials lc in credentials)
            {
                ListViewItem lvi = new ListViewItem();
                lvi.Context = lc;
                lvi.Add("Name", "Manage Account");
                lvi.Add("Value", lc.Username);
                lvi.Add("Type", "User");
                items.Add(lvi);
            }

            // The "Add account" row has a null Context, and the selection handler uses that to
            // tell it apart from account rows.
            ListViewItem lvi2 = new ListViewItem();
            lvi2.Context = null;
            lvi2.Add("Name", "Add account");
            lvi2.Add("Value", "");
            lvi2.Add("Type", "Login");
            items.Add(lvi2);

            p_listView.ItemsSource = items;
        }

        private ListView p_listView;
        private void InitListView()
        {
            if (p_listView == null)
            {
                p_listView = new ListView(CachingStrategy.DefaultCachingStrategy);
                p_listView.ItemTemplate = new DataTemplate(() =>
                {
                    NameValueCell nameValueCell = new NameValueCell();
                    // The bracketed paths bind through the item's indexer to the "Name" and
                    // "Value" keys added in Init.
                    nameValueCell.SetNameBinding("[Name]");
                    nameValueCell.SetValueBinding("[Value]");
                    return nameValueCell;
                });

                p_listView.ItemSelected += async (sender, e) =>
                {
                    if (p_listView.SelectedItem != null)
                    {
                        if (p_listView.SelectedItem is ListViewItem)
                        {
                            ListViewItem lvi = (ListViewItem)p_listView.SelectedItem;
                            // A row whose Context holds LoginCredentials opens account management.
                            // Every other row, which here means the null-context "Add account"
                            // row, opens sign-in.
                            if (lvi.Context != null && lvi.Context is LoginCredentials)
                            {
                                UserPage userPage = new UserPage((LoginCredentials)lvi.Context, CredentialsChanged);
                                await Navigation.PushAsync(userPage);
                            }
                            else
                            {
                                // The sign-in page is built for the current collection and uses
                                // the outer navigation page as its parent.
                                LoginPage loginPage = await LoginPage.Create(p_credentials);
                                loginPage.LoginView.ParentNavigationPage = p_navigationPage;
                                loginPage.OnLogin = OnLogin;
                                loginPage.Title = "Sign In";
                                await Navigation.PushAsync(loginPage);
                            }
                        }
                        // Clearing the selection lets the same row be chosen again. The event this
                        // raises exits at the null check.
                        p_listView.SelectedItem = null;
                    }
                };

                this.Content = p_listView;
            }
        }
    }
}
