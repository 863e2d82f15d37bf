/*
 * Hosts a LoginView and decides where the students from a successful sign-in go: to the OnLogin
 * callback when one is set, otherwise to a new master-detail page that replaces the app's main
 * page.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Telranix.Grades;

namespace ParentConnectionMobile
{
    public class LoginPage : ContentPage
    {
        public StudentsReceivedCallback OnLogin;
        LoginView p_loginView;
        public LoginView LoginView => p_loginView;
        LoginPage() { }
        /// <summary>
        /// The constructor is private, so this async factory is the only way to build the page; it
        /// awaits the view's setup before wiring its callback.
        /// </summary>
        public static async Task<LoginPage> Create(LoginCredentialsCollection credentialsCollection)
        {
            var loginPage = new LoginPage();
            loginPage.p_loginView = await LoginView.Create(loginPage, credentialsCollection);
            loginPage.p_loginView.OnStudentsReceived = loginPage.OnStudentsReceived;
            loginPage.Content = loginPage.p_loginView;
            return loginPage;
        }
        void OnStudentsReceived(LoginCredentials credentials, Page page, GradeAPIManager gradeAPI, Students students)
        {
            if (OnLogin != null)
            {
                OnLogin.Invoke(credentials, page, gradeAPI, students);
            }
            else
            {
                App.ReplaceMainPage(new StudentMasterDetailPage(gradeAPI, credentials, students));
            }
        }
    }
}
