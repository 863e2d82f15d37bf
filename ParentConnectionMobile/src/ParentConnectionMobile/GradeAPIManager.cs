/*
 * Keeps one GradeAPIManager per user inside each DistrictUrl's Managers table, and wraps a
 * GradeAPIBase so pages can run its async queries through callbacks. The static GetGradeAPI
 * overloads find or create the manager, and on creation wire the network-reachability check into
 * the underlying API. Each instance query marks the page busy, awaits the GradeAPIBase call,
 * clears the busy flag and then passes the result to a success callback. A LoginFailedException
 * goes to a login callback and any other exception goes to an error callback. GetDefaultStudent
 * picks the student saved in user preferences and falls back to the collection's current student.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Telranix.Grades;
using Telranix.XLabsExtensions;
using Xamarin.Forms;

namespace ParentConnectionMobile
{
    /// <summary>
    /// Functions to manage grade downloading and access 
    /// </summary>
    public class GradeAPIManager
    {
        /// <summary>
        /// The wrapped API that every query method delegates to; it is set once by the constructor
        /// and exposed read-only through APIBase.
        /// </summary>
        private GradeAPIBase p_gradeAPI;

        /// <summary>
        /// Gets an API manager for a parent URL
        /// </summary>
        /// <param name="districtUrl">the district</param>
        /// <param name="userId">the user ID</param>
        /// <returns>API</returns>
        public static GradeAPIManager GetGradeAPI(DistrictUrl districtUrl, string userId)
        {
            // A null district yields null instead of a manager, so callers must check the result.
            if (districtUrl != null)
            {
                string strUserId = userId;
                // The cache key is the user ID lowercased and trimmed, and a null or empty ID maps
                // to the empty string; for example " Parent1 " and "parent1" both become "parent1"
                // and share one manager.
                if (!string.IsNullOrEmpty(strUserId))
                    strUserId = strUserId.ToLower().Trim();
                else
                    strUserId = "";

                // The Managers table is created lazily on the first lookup for this district.
                if (districtUrl.Managers == null)
                    districtUrl.Managers = new Hashtable();
                // Returning the cached manager keeps later calls for the same district and user on
                // the same GradeAPIBase instance; the ContainsKey check also keeps Hashtable.Add
                // below from throwing on a duplicate key.
                if (districtUrl.Managers.ContainsKey(strUserId))
                    return (GradeAPIManager)districtUrl.Managers[strUserId];

                else
                {
                    // The instance is requested with the user ID as it was passed in, not with the
                    // normalized cache key.
                    GradeAPIBase gradeAPI = districtUrl.Instances.GetInstance(userId);
                    gradeAPI.SupportEmailAddress = "";
                    // Gives the API the static reachability check so it can test connectivity
                    // itself.
                    gradeAPI.NetworkReachabilityDelegate = IsNetworkReachable;

                    GradeAPIManager api = new GradeAPIManager(gradeAPI);
                    districtUrl.Managers.Add(strUserId, api);
                    return api;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the defualt student from the user's prefs.
        /// </summary>
        /// <param name="students"></param>
        /// <returns></returns>
        public Student GetDefaultStudent(Students students)
        {
            LoginCredentials credentials = students.Credentials;
            // The saved choice is stored per user under "LastStudent-" followed by the
            // credentials' user ID.
            string currentStudentId = UserPrefs.GetValue("LastStudent-" + credentials.UserId);
            if (!String.IsNullOrEmpty(currentStudentId))
            {
                // IndexOf returns -1 when the saved ID matches no student in the collection, and
                // that falls through to CurrentStudent; for example, a saved ID for a student who
                // is no longer listed yields the current student.
                int index = students.IndexOf(currentStudentId);
                if (index > -1)
                {
                    return students[index];
                }
            }

            return students.CurrentStudent;

        }

        /// <summary>
        /// Determines if there's network.
        /// </summary>
        /// <returns></returns>
        public static bool IsNetworkReachable()
        {
            // A new XLabs Network object is created on each call and IsReachable is queried on it
            // at once.
            XLabs.Platform.Services.Network ntwk = new XLabs.Platform.Services.Network();
            return ntwk.IsReachable();
        }

        /// <summary>
        /// Gets an API manager for login credentials
        /// </summary>
        /// <param name="credentials">the credentials</param>
        /// <returns>API</returns>
        public static GradeAPIManager GetGradeAPI(LoginCredentials credentials)
        {
            if (credentials != null)
            {
                // Delegates to the district/user overload, so both overloads share the same
                // per-user cache.
                return GetGradeAPI(credentials.DistrictUrl, credentials.UserId);
            }
            return null;
        }

        public GradeAPIBase APIBase
        {
            get
            {
                return p_gradeAPI;
            }
        }

        public GradeAPIManager(GradeAPIBase gradeAPI)
        {
            p_gradeAPI = gradeAPI;
        }

        /// <summary>
        /// Initiates the Login process
        /// </summary>
        /// <param name="credentials">Student's credentials</param>
        /// <param name="page">Current page, marked busy while logging in</param>
        /// <param name="callback">LoginCallback method that response Login data Asynchronously</param>
        /// <param name="errorCallback">OnErrorCallback method that handles an error from the query</param>
        public async Task LoginAsync
            (LoginCredentials credentials,
             Page page,
             LoginCallback callback,
             OnErrorCallback errorCallback)
        {
            bool isAuthenticated = false;
            try
            {
                // The page stays busy only while the awaited login runs; the flag is cleared
                // before the callback, so the callback sees an idle page.
                page.IsBusy = true;
                isAuthenticated = await p_gradeAPI.LoginAsync(credentials);
                page.IsBusy = false;
                // The callback runs inside the try, so an exception it throws is also caught below
                // and routed like a login failure or an error.
                callback(this, credentials, isAuthenticated);
            }
            catch (LoginFailedException)
            {
                // A rejected login is reported through the normal callback as not authenticated
                // rather than as an error, and this branch reports it only when a page was given.
                if (page != null)
                {
                    page.IsBusy = false;
                    callback(this, credentials, false);
                }
            }
            catch (Exception e)
            {
                page.IsBusy = false;
                // Any other exception goes to the error callback together with the credentials,
                // the page and this manager.
                errorCallback(credentials, page, this, e);
            }
        }
      
        /// <summary>
        /// Gets login status from the login page
        /// </summary>
        /// <param name="district"></param>
        /// <param name="districtUrl"></param>
        /// <param name="callback">This is called when login status finishes.</param>
        /// <returns></returns>
        public async Task GetLoginStatusAsync
            (District district,
             DistrictUrl districtUrl,
             LoginStatusCallback callback)
        {
            // There is no try block here, so exceptions from the status query propagate to the
            // awaiting caller and the callback is then not invoked.
            LoginStatus status = await p_gradeAPI.GetLoginStatusAsync(district, districtUrl);
            callback(district, districtUrl, this, status);
        }


        /// <summary>
        /// Retrieves all the students accessible to a parent's user ID.
        /// </summary>
        /// <param name="credentials">Parents's credentials</param>
        /// <param name="page">Current page, marked busy while loading</param>
        /// <param name="callback">StudentsReceivedCallback method that response a collection of students</param>
        /// <param name="errorCallback">OnErrorCallback method that handles an error from the query</param>
        public async Task GetStudentsAsync(LoginCredentials credentials,
            Page page,
            StudentsReceivedCallback callback,
            OnErrorCallback errorCallback,
            LoginFailedCallback loginCallback)
        {
            try
            {
                // This follows the same busy, await, callback shape as the other queries, and the
                // busy flag is cleared in every branch before a callback runs.
                page.IsBusy = true;
                Students students = await p_gradeAPI.GetStudentsAsync(credentials);
                page.IsBusy = false;
                callback(credentials, page, this, students);
            }
            catch (LoginFailedException lfe)
            {
                page.IsBusy = false;
                // Login failures go to the login callback, kept apart from the general error
                // callback.
                loginCallback(credentials, page, this, lfe);
            }
            catch (Exception e)
            {
                page.IsBusy = false;
                errorCallback(credentials, page, this, e);
            }            
        }
        
        /// <summary>
        /// Retrieves the grades of a student.
        /// </summary>
        /// <param name="credentials"></param>
        /// <param name="page"></param>
        /// <param name="student"></param>
        /// <param name="callback"></param>
        /// <param name="errorCallback"></param>
        /// <param name="loginCallback"></param>
        /// <returns></returns>
        public async Task GetGradesAsync(
            LoginCredentials credentials,
            Page page, Student student,
            GradesReceivedCallback callback,
            OnErrorCallback errorCallback, 
            LoginFailedCallback loginCallback)
        {
            try
            {
                page.IsBusy = true;
                // The same student is passed both to the query and to the callback, so the
                // callback knows whose grades arrived.
                Grades grades = await p_gradeAPI.GetGradesAsync(credentials, student);
                page.IsBusy = false;
                callback(credentials, page, this, student, grades);
            } catch(LoginFailedException lfe)
            {
                page.IsBusy = false;
                loginCallback(credentials, page, this, lfe); 
            } 
            catch (Exception e)
            {
                page.IsBusy = false;
                errorCallback(credentials, page, this, e);
            }

        }
        
        public async Task GetAssignmentGradesAsync(LoginCredentials credentials,
            Page page,
            CycleGrade cycleGrade,
            AssignmentGradesReceivedCallback callback,
            OnErrorCallback errorCallback,
            LoginFailedCallback loginCallback)
        {
            try
            {
                page.IsBusy = true;
                AssignmentCategories categories =
                    await p_gradeAPI.GetAssignmentGradesAsync(credentials, cycleGrade);
                page.IsBusy = false;
                // The callback's student comes from cycleGrade.Student, because this method takes
                // no separate student parameter.
                callback(credentials, page, this, cycleGrade.Student, cycleGrade, categories);
 
            } catch (LoginFailedException lfe)
            {
                page.IsBusy = false;
                loginCallback(credentials, page, this, lfe);
            } catch (Exception e)
            {
                page.IsBusy = false;
                errorCallback(credentials, page, this, e);
            }
        }

        public async Task GetAttendanceEventsAsync(LoginCredentials credentials,
            Page page,
            Student student,
            AttendanceEventsReceivedCallback callback,
            OnErrorCallback errorCallback,
            LoginFailedCallback loginCallback)
        {
            try
            {
                page.IsBusy = true;
                AttendanceEvents events =
                    await p_gradeAPI.GetAttendanceEventsAsync(credentials, student);
                page.IsBusy = false;
                // The student argument is passed on to the callback alongside the events.
                callback(credentials, page, this, student, events);

            }
            catch (LoginFailedException lfe)
            {
                page.IsBusy = false;
                loginCallback(credentials, page, this, lfe);
            }
            catch (Exception e)
            {
                page.IsBusy = false;
                errorCallback(credentials, page, this, e);
            }
        }      

        public async Task GetRecentAssignmentsAsync(LoginCredentials credentials,
            Page page,
            Student student, 
            AssignmentsReceivedCallback callback,
            OnErrorCallback errorCallback,
            LoginFailedCallback loginCallback)
        {
            try
            {
                page.IsBusy = true;
                Assignments assignments =
                    await p_gradeAPI.GetRecentAssignmentsAsync(credentials, student);
                page.IsBusy = false;
                callback(credentials, page, this, student, assignments);

            }
            catch (LoginFailedException lfe)
            {
                page.IsBusy = false;
                loginCallback(credentials, page, this, lfe);
            }
            catch (Exception e)
            {
                page.IsBusy = false;
                errorCallback(credentials, page, this, e);
            }
        }

        public async Task GetUpcomingAssignmentsAsync(LoginCredentials credentials,
           Page page,
           Student student,
           AssignmentsReceivedCallback callback,
           OnErrorCallback errorCallback,
           LoginFailedCallback loginCallback)
        {
            try
            {
                page.IsBusy = true;
                // Recent and upcoming assignments share the AssignmentsReceivedCallback type; only
                // the GradeAPIBase method that is awaited differs.
                Assignments assignments =
                    await p_gradeAPI.GetUpcomingAssignmentsAsync(credentials, student);
                page.IsBusy = false;
                callback(credentials, page, this, student, assignments);

            }
            catch (LoginFailedException lfe)
            {
                page.IsBusy = false;
                loginCallback(credentials, page, this, lfe);
            }
            catch (Exception e)
            {
                page.IsBusy = false;
                errorCallback(credentials, page, this, e);
            }
        }

        /// <summary>
        /// Loads all data available for the credentials.
        /// </summary>
        /// <param name="credentials"></param>
        /// <param name="page"></param>
        /// <param name="callback"></param>
        /// <param name="errorCallback"></param>
        /// <param name="loginCallback"></param>
        /// <returns></returns>
        public async Task LoadEverythingAsync(LoginCredentials credentials,
            Page page,
            EverythingReceivedCallback callback,
            OnErrorCallback errorCallback,
            LoginFailedCallback loginCallback)
        {
            try
            {
                // Unlike the other queries, this one leaves page.IsBusy untouched. The page is
                // only passed through to the callbacks, and the loaded data is not handed to the
                // callback.
                await p_gradeAPI.LoadEverythingAsync(credentials);
                callback(credentials, page, this);
            } catch(LoginFailedException lfe)
            {
                loginCallback(credentials, page, this, lfe);
            }
            catch (Exception e)
            {
                errorCallback(credentials, page, this, e);
            }
        }

    }
}
