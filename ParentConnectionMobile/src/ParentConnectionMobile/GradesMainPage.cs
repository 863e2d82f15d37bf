/*
 * Builds the app's first grades page by loading districts and saved login credentials, then
 * deciding which page to show. The chosen account is the one stored under the LastUserId
 * preference, or else the first saved one. Its students are fetched, and grades or attendance for
 * the default student may be preloaded into a StudentMasterDetailPage, depending on the last
 * student page type. A failed login removes that account, saves the collection and tries the next
 * account, ending at the login page once none are left. Any other error shows an error page whose
 * retry rebuilds everything and replaces the app's main page.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using Galmeza.WebAPIClient;
using Telranix.Grades;
using ParentConnectionMobile.MobileUI;

namespace ParentConnectionMobile
{
    // Provides a way to create the main page for grades.  Use the asynchronous method
    // GetMainPageAsync to get the page.
    public class GradesMainPage
    {
        #region Constructor and private members
        /// <summary>
        /// Held from construction so that a retry can rerun the whole load with the same client.
        /// </summary>
        private APIClient p_apiClient;
        #endregion

        #region Constructor
        public GradesMainPage( APIClient apiClient )
        {
            p_apiClient = apiClient;
        }
        #endregion

        #region Get grades main page
        /// <summary>
        /// Districts must finish loading before credentials are read, because LoadCredentials takes
        /// the loaded districts.
        /// </summary>
        public async Task<Page> GetMainPageAsync()
        {
            // Start grad districts load
            var districts = new Districts();

            await districts.LoadDistrictsAsync( p_apiClient );

            // Load the login credentials
            var credentialsCollection = AccountUtilities.LoadCredentials( districts );

            // An asynchronous call that will result in returning the next page
            // to load.
            return await GetCredentialsPageAsync( credentialsCollection );
        }

        /// <summary>
        /// An empty collection goes straight to login; otherwise one account is picked and the
        /// sign-in is attempted with it.
        /// </summary>
        private async Task<Page> GetCredentialsPageAsync( LoginCredentialsCollection credentialsCollection )
        {
            if( credentialsCollection.Count > 0 )
            {
                // Use last user ID
                var	lastUserId	= UserPrefs.GetValue( "LastUserId" );
                var	lastIndex	= 0;
                if( !string.IsNullOrEmpty( lastUserId ) )
                {
                    // When the stored ID doesn't map to a valid index, the first account is used,
                    // so a stale preference still leads to a sign-in attempt.
                    lastIndex = credentialsCollection.IndexOf( lastUserId );
                    if( !credentialsCollection.ValidIndex( lastIndex ) )
                        lastIndex = 0;
                }

                // Continue into the grades master detail page.
                var credentials = credentialsCollection[lastIndex];
                // This resolves to the LoginCredentials overload, which fetches the students.
                return await GetCredentialsPageAsync( credentials );
            }
            else
            {
                // Request login
                return await GetLoginPageAsync( credentialsCollection );
            }
        }

        /// <summary>
        /// Signs in through the grade API chosen for these credentials and fetches the students,
        /// sorting failures into two kinds: a login failure versus any other exception.
        /// </summary>
        private async Task<Page> GetCredentialsPageAsync( LoginCredentials credentials )
        {
            try
            {
                var gradeAPI	= GradeAPIManager.GetGradeAPI( credentials );

                // 자녀 리스트 가져오기
                var students   = await gradeAPI.APIBase.GetStudentsAsync( credentials );

                return await GetStudentsPageAsync( gradeAPI, credentials, students );
            }
            catch( LoginFailedException lge )
            {
                // The login failed, so remove the user's credentials.
                var credentialsCollection   = credentials.Parent;
                // The lookup uses the credentials' own parent collection, so the entry removed is
                // in the same collection that gets saved.
                var userIndex               = credentialsCollection.IndexOf( credentials.UserId );
                if( userIndex > -1 )
                {
                    credentialsCollection.RemoveAt( userIndex );

                    // Save the credentials.
                    AccountUtilities.SaveCredentials( credentialsCollection );

                    // Continue into the grades master detail page.
                    return await GetCredentialsPageAsync( credentialsCollection );
                }
                // Request login
                return await GetLoginPageAsync( credentialsCollection );
            }
            catch( System.Exception ex )
            {
                // This is some other error, so show it and offer a retry.
                return new LogoNavigationPage( new ErrorPage( "Error" , ex , "Try Again" , RetryLoadAsync ) , "Error" );
            }
        }

        /// <summary>
        /// Preloads data only for the page type the user last viewed. If the last type is Grades
        /// and ShowGrades is on, the default student's grades are fetched and passed in. Attendance
        /// works the same way with attendance events. When the matching Show flag is off, the break
        /// drops to the final return with nothing preloaded, and an empty student list skips the
        /// switch entirely.
        /// </summary>
        private async Task<Page> GetStudentsPageAsync( GradeAPIManager aGradeAPI, LoginCredentials aLoginCredentials, Students aStudents )
        {
            if(aStudents.Count > 0)
            {
                switch( StudentPage.GetLastPageType())
                {
                    case StudentPageTypes.Grades:
            
                        if( aGradeAPI.APIBase.ShowGrades == true)
                        {
                            var firstStudent = aGradeAPI.GetDefaultStudent( aStudents );
                            var grades       = await aGradeAPI.APIBase.GetGradesAsync( aLoginCredentials , firstStudent );

                            return new StudentMasterDetailPage( aGradeAPI , aLoginCredentials , aStudents , grades , null );
                        }
                        break;

                    case StudentPageTypes.Attendance:

                        if( aGradeAPI.APIBase.ShowAttendance == true)
                        {
                            var firstStudent    = aGradeAPI.GetDefaultStudent( aStudents );
                            var attendance      = await aGradeAPI.APIBase.GetAttendanceEventsAsync( aLoginCredentials , firstStudent );

                            return new StudentMasterDetailPage( aGradeAPI , aLoginCredentials , aStudents , null , attendance );
                        }
                        break;

                    case StudentPageTypes.Assignments:

                        return new StudentMasterDetailPage( aGradeAPI , aLoginCredentials , aStudents );

                    default:
                        return new StudentMasterDetailPage( aGradeAPI , aLoginCredentials , aStudents );
                }
            }

            // Default case
            return new StudentMasterDetailPage( aGradeAPI , aLoginCredentials , aStudents );
        }

        /// <summary>
        /// The login page is built asynchronously from the collection and then wrapped in a
        /// LogoNavigationPage with the app title.
        /// </summary>
        private async Task<Page> GetLoginPageAsync( LoginCredentialsCollection credentialsCollection )
        {
            // Load the appropriate login page
            var loginPage = await LoginPage.Create( credentialsCollection );

            return new LogoNavigationPage( loginPage, "E-notes for Northfield Academy" );
        }

        /// <summary>
        /// The error page's retry reruns the whole startup from district loading and swaps the
        /// result in as the app's main page, rather than retrying only the step that failed.
        /// </summary>
        private async Task RetryLoadAsync()
        {
            App.ReplaceMainPage( await GetMainPageAsync() );
        }
        #endregion
    }

}
