/*
 * Base for a grade-portal client: derived classes supply the portal-specific login, page parsing
 * and URL rules, while this class supplies the HTTP session, a file cache and a request loop that
 * logs in on demand. A page request first tries the cache file, then selects the student if
 * needed, then fetches the page and checks it with IsLoggedIn, logging in again and retrying for
 * up to five passes, and finally confirms the selected student and saves the page to the cache.
 * Session state lives in the shared HttpClient's cookies and in p_loggedIn, so all requests on one
 * instance share one login. Redirects are followed here rather than by the HTTP handler.
 */
using System;
using Galmeza.WebParsing;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using Newtonsoft.Json;

namespace Telranix.Grades
{
    public abstract class GradeAPIBase
    {
        public bool ShowRecentAssignments;
        public bool ShowGrades;
        public bool ShowAttendance;
        public bool AllowManageStudents;
        /// <summary>
        /// Whether the last check or login left a valid session; the request loops update it on
        /// every pass, and while it is false each pass logs in instead of fetching.
        /// </summary>
        protected bool p_loggedIn = false;
        protected HttpClient httpClient;
        protected HttpClientHandler httpClientHandler;
        /// <summary>
        /// Consulted before every network request; when left null the network is assumed reachable,
        /// and a false result makes the request throw SpecificErrorException.
        /// </summary>
        public Func<bool> NetworkReachabilityDelegate = null;
        public abstract Task<LoginStatus> GetLoginStatusAsync(District district,DistrictUrl districtUrl);
public abstract Task<AttendanceEvents> GetAttendanceEventsAsync(LoginCredentials credentials, Student student)        ;
public abstract Task<AssignmentCategories> GetAssignmentGradesAsync(LoginCredentials credentials, CycleGrade cycleGrade);
public abstract Task<Grades> GetGradesAsync(LoginCredentials credentials, Student student);
public abstract Task<bool> LoginAsync(LoginCredentials credentials);
/// <summary>
/// Decides from a fetched page whether the session is still signed in; a false result makes the
/// request loops drop the page and log in again.
/// </summary>
protected abstract bool IsLoggedIn(LoginCredentials credentials, Html document);
/// <summary>
/// Reads which student a fetched page shows; RequestPageAsync compares the result with the
/// requested student's id.
/// </summary>
protected abstract string GetSelectedStudentId(Students students, Html page);
protected abstract Task<bool> SetSelectedStudentAsync(LoginCredentials credentials, Student student);
/// <summary>
/// Maps a caller's URL to the one actually fetched, which is also the URL recorded on a response
/// loaded from the cache.
/// </summary>
protected abstract string RelativeUrl(LoginCredentials credentials, string url);
public abstract Task<Students> GetStudentsAsync(LoginCredentials credentials);
public abstract string GetProductName(District district, DistrictUrl districtUrl);
public abstract Task<Assignments> GetRecentAssignmentsAsync(LoginCredentials credentials, Student student);
public abstract Task<Assignments> GetUpcomingAssignmentsAsync(LoginCredentials credentials, Student student);
public abstract Task SignOutAsync(LoginCredentials credentials);
/// <summary>
/// Gate for every cache read and write; false makes the cache helpers behave as if no cache file
/// exists.
/// </summary>
protected abstract bool UseCache();
public string SupportEmailAddress = "support@schoolapp.example";
        /// <summary>
        /// initHttpClient calls the virtual GetUserAgent here, during base construction, so an
        /// override runs before any derived constructor body and must not depend on fields that
        /// body sets.
        /// </summary>
        public GradeAPIBase()
        {
            initHttpClient();
        }
        /// <summary>
        /// Fetches everything for an account in sequence: the student list, then for each student
        /// the attendance and grades, then the assignment grades of every cycle grade in that
        /// student's cycles. Each call awaits the previous one, so an exception from any of them
        /// stops the rest.
        /// </summary>
        public async Task LoadEverythingAsync(LoginCredentials credentials)
        {
            Students students = await GetStudentsAsync(credentials);
            foreach (Student student in students)
            {
                AttendanceEvents attendanceEvents = await GetAttendanceEventsAsync(credentials, student);
                Grades grades = await GetGradesAsync(credentials, student);
                foreach (Cycle cycle in grades.Cycles)
                {
                    foreach (CycleGrade grade in cycle.Grades)
                    {
                        await GetAssignmentGradesAsync(credentials, grade);
                    }
                }
            }
        }
        protected string GetCachePath()
        {
            // The cache lives in a Cache folder under the user's personal folder, created on first
            // use.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Cache");
            CreateDirectory(path);
            return path;
        }
        /// <summary>
        /// Replaces each character that is invalid in a file name with an underscore, so "a/b"
        /// becomes "a_b"; two invalid characters in a row give two underscores.
        /// </summary>
        protected string GetSafeFilename(string filename)
        {
            return string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
        }
        private void CreateDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
        /// <summary>
        /// Builds the path cache/user id/Student-id-name/cache name.htm, leaving out the student
        /// folder when student is null and creating the folders along the way. An empty string
        /// means no caching: either caching is off or cacheInfo has no cache name.
        /// </summary>
        protected string GetCacheFileName(LoginCredentials credentials, Student student, CacheInfo cacheInfo)
        {
            string cacheFileName = "";
            if (UseCache())
            {
                if (cacheInfo.HasCacheName)
                {
                    string path = GetCachePath();
                    path = Path.Combine(path, GetSafeFilename(credentials.UserId));
                    if (student != null)
                    {
                        path = Path.Combine(path, GetSafeFilename("Student-" + student.StudentId + "-" + student.Name.OriginalString));
                    }
                    CreateDirectory(path);
                    cacheFileName = Path.Combine(path, GetSafeFilename(cacheInfo.CacheName) + ".htm");
                }
            }
            return cacheFileName;
        }
        /// <summary>
        /// Decides whether an existing cache file may be used. An expiration date takes precedence:
        /// a file written before it is stale. Otherwise a time span limits the file's age, and with
        /// neither set the file stays valid for as long as it exists.
        /// </summary>
        protected bool UseCacheFile(string fileName,CacheInfo cacheInfo)
        {
            if (UseCache())
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    FileInfo cacheFileInfo = new FileInfo(fileName);
                    if (cacheFileInfo.Exists)
                    {
                        if (cacheInfo.HasExpirationDateUtc)
                        {
                            DateTime modified = cacheFileInfo.LastWriteTimeUtc;
                            // With an expiration of 12:00 UTC, a file written at 11:00 is rejected
                            // and one written at 12:30 is used.
                            if (cacheInfo.ExpirationDateUtc > modified)
                            {
                                return false;
                            }
                            return true;
                        }
                        else
                        {
                            if (cacheInfo.HasTimeSpan)
                            {
                                // With a one-hour span, a file written 90 minutes ago is rejected
                                // and one written 30 minutes ago is used.
                                if (DateTime.UtcNow - cacheFileInfo.LastWriteTimeUtc > cacheInfo.TimeSpan)
                                {
                                    return false;
                                }
                                return true;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the cached page as a response, or null on any cache miss so the caller goes to
        /// the network.
        /// </summary>
        protected HtmlResponse LoadCacheFile(LoginCredentials credentials, string url, Student student,CacheInfo cacheInfo, bool allowRedirect)
        {
            string cacheFileName = GetCacheFileName(credentials, student, cacheInfo);
            if (UseCacheFile(cacheFileName,cacheInfo))
            {
                try
                {
                    // The response is built with an empty redirect URL, so a cached page never
                    // triggers redirect following; a failed read counts as a miss.
                    return new HtmlResponse(RelativeUrl(credentials,url), File.ReadAllText(cacheFileName), "", false, cacheInfo, allowRedirect);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Writes the response's original text to its cache file only when caching is on, the
        /// response is not null and the cache has a name; a failed write is ignored and the page
        /// simply stays uncached.
        /// </summary>
        protected void SaveCacheFile(HtmlResponse result, LoginCredentials credentials, Student student, CacheInfo cacheInfo)
        {
            if (UseCache())
            {
                if (result != null)
                {
                    if (cacheInfo.HasCacheName)
                    {
                        string cacheFileName = GetCacheFileName(credentials, student, cacheInfo);
                        try
                        {
                            File.WriteAllText(cacheFileName, result.OriginalString);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the page for url from the cache when possible, otherwise by fetching with
        /// automatic re-login. Returns null when five passes end without a signed-in page, and
        /// throws when the page shows a different student than the one requested.
        /// </summary>
        protected async Task<HtmlResponse> RequestPageAsync(LoginCredentials credentials, string url,Student student, CacheInfo cacheInfo,bool allowRedirect)
        {
            HtmlResponse result = LoadCacheFile(credentials, url, student, cacheInfo, allowRedirect);
            if (result == null)
            {
                // Selecting the student first makes the portal serve that student's page; this is
                // skipped for the current student and when student is null.
                if (student != null && !student.IsCurrentStudent)
                {
                    await SetSelectedStudentAsync(credentials, student);
                }
                // Each pass either fetches or logs in, and a login uses up a pass. Starting logged
                // out, pass 1 logs in and pass 2 fetches; if every login fails, all five passes go
                // to logging in and result stays null.
                int maxRetries = 5;
                int retries = 0;
                do
                {
                    retries++;
                    if (p_loggedIn)
                    {
                        string realUrl = RelativeUrl(credentials, url);
                        result = await GetHtmlAsync(realUrl, false, credentials, student, cacheInfo, allowRedirect);
                        // Redirects are followed one after another until a response has no
                        // redirect URL, because the handler does not follow them.
                        if (allowRedirect)
                        {
                            while (!string.IsNullOrEmpty(result.RedirectUrl))
                            {
                                result = await GetHtmlAsync(result.RedirectUrl, true, credentials, student, cacheInfo, allowRedirect);
                            }
                        }
                        // A page that does not look signed in is dropped and a fresh login is
                        // tried, so the next pass fetches again.
                        if (IsLoggedIn(credentials, result))
                        {
                            p_loggedIn = true;
                        }
                        else
                        {
                            result = null;
                            p_loggedIn = false;
                            bool ok = await LoginAsync(credentials);
                            if (ok)
                            {
                                p_loggedIn = true;
                            }
                            else
                            {
                                p_loggedIn = false;
                            }
                        }
                    }
                    else
                    {
                        bool ok = await LoginAsync(credentials);
                        if (ok)
                        {
                            p_loggedIn = true;
                        }
                        else
                        {
                            p_loggedIn = false;
                        }
                    }
                } while (result==null && retries < maxRetries);
                if (result != null)
                {
                    if (student != null)
                    {
                        Students students = student.Students;
                        string studentId = student.StudentId;
                        // The fetched page must show the requested student; on a match the student
                        // list records that student as current, so later requests skip the
                        // selection step.
                        if (GetSelectedStudentId(student.Students, result) == student.StudentId)
                        {
                            students.CurrentStudentId = studentId;
                        }
                        else
                        {
                            throw new Exception("Unable to select student " + studentId);
                        }
                    }
                }
                // Only freshly fetched results reach the cache, and SaveCacheFile ignores a null
                // result.
                SaveCacheFile(result, credentials, student, cacheInfo);
            }
            return result;
        }
        /// <summary>
        /// RequestPageAsync for a page that must be had: where every login failed, which leaves
        /// it null, LoginFailedException is thrown.
        /// </summary>
        protected async Task<HtmlResponse> RequestSignedInPageAsync(LoginCredentials credentials, string url, Student student, CacheInfo cacheInfo)
        {
            HtmlResponse page = await RequestPageAsync(credentials, url, student, cacheInfo, true);
            if (page == null)
            {
                throw new LoginFailedException();
            }
            return page;
        }
        /// <summary>
        /// Uses the same cache, student selection and five-pass login loop as RequestPageAsync, but
        /// submits a form and keys the cache by the form's action URL. Unlike RequestPageAsync it
        /// throws LoginFailedException when no pass succeeds and does not check which student the
        /// page shows.
        /// </summary>
        protected async Task<HtmlResponse> RequestFormAsync(LoginCredentials credentials, HtmlForm form, Student student, CacheInfo cacheInfo,bool allowRedirect)
        {
            HtmlResponse result = LoadCacheFile(credentials, form.Action, student, cacheInfo, allowRedirect);
            if (result == null)
            {
                if (student != null && !student.IsCurrentStudent)
                {
                    await SetSelectedStudentAsync(credentials, student);
                }
                int maxRetries = 5;
                int retries = 0;
                do
                {
                    retries++;
                    if (p_loggedIn)
                    {
                        result = await GetFormAsync(form, credentials, student, cacheInfo, allowRedirect);
                        // At most one redirect is followed after a form submission, whether or not
                        // allowRedirect is set.
                        if (!string.IsNullOrEmpty(result.RedirectUrl))
                        {
                            result = await GetHtmlAsync(result.RedirectUrl, true, credentials, student, cacheInfo, allowRedirect);
                        }
                        if (IsLoggedIn(credentials, result))
                        {
                            p_loggedIn = true;
                        }
                        else
                        {
                            result = null;
                            p_loggedIn = false;
                            bool ok = await LoginAsync(credentials);
                            if (ok)
                            {
                                p_loggedIn = true;
                            }
                            else
                            {
                                p_loggedIn = false;
                            }
                        }
                    }
                    else
                    {
                        bool ok = await LoginAsync(credentials);
                        if (ok)
                        {
                            p_loggedIn = true;
                        }
                        else
                        {
                            p_loggedIn = false;
                        }
                    }
                } while (result == null && retries < maxRetries);
                if (result == null)
                {
                    throw new LoginFailedException();
                }
                SaveCacheFile(result, credentials, student, cacheInfo);
            }
            return result;
        }
        /// <summary>
        /// Builds a new handler and client. Automatic redirects are off so GetRedirectUrl sees each
        /// redirect response, and a fresh cookie container holds the session cookies.
        /// </summary>
        public void initHttpClient()
        {
            httpClientHandler = new HttpClientHandler();
            // Ensure that automatic redirect responses are not performed
            httpClientHandler.AllowAutoRedirect = false;
            httpClientHandler.CookieContainer = new CookieContainer();
            httpClient = new HttpClient(httpClientHandler);
            httpClient.DefaultRequestHeaders.Add("User-Agent", GetUserAgent());
            httpClient.DefaultRequestHeaders.Add("Accept", "application/x-ms-application, image/jpeg, application/xaml+xml, image/gif, image/pjpeg, application/x-ms-xbap, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, application/x-shockwave-flash, */*");
            // Requests taking longer than 30 seconds time out.
            httpClient.Timeout = new TimeSpan(0, 0, 30);
        }
        protected virtual string GetUserAgent()
        {
            return "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; GTB6.5; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; InfoPath.2; OfficeLiveConnector.1.4; OfficeLivePatch.1.3; .NET4.0C; .NET4.0E)";
        }
        /// <summary>
        /// Replacing the client discards its cookies and with them the portal session; p_loggedIn
        /// is left unchanged, so the next request fetches first and relies on IsLoggedIn to notice
        /// the lost session and log in again.
        /// </summary>
        public void ClearCookies()
        {
            initHttpClient();
        }
        /// <summary>
        /// Submits a form. A GET form becomes a URL with its fields in the query and is sent
        /// through GetHtmlAsync; any other method is posted with the form's content. A redirect is
        /// reported in the response, not followed.
        /// </summary>
        public async Task<HtmlResponse> GetFormAsync(HtmlForm form, LoginCredentials credentials, Student student, CacheInfo cacheInfo,bool allowRedirect)
        {
            if (string.Compare(form.Method, "GET", true) == 0)
            {
                string actionUrl = form.Action;
                if (!string.IsNullOrEmpty(actionUrl))
                {
                    // When the action already has a query, it is decoded, each form field is set
                    // on it and it is re-encoded, so the form values and the action's own
                    // parameters end up in one query string.
                    int index = actionUrl.IndexOf("?", StringComparison.Ordinal);
                    if (index > -1)
                    {
                        string encodedUrl = actionUrl.Substring(0, index);
                        var query = NameValueList.UrlDecode(actionUrl.Substring(index + 1));
                        var items = HtmlFormExtensions.GetPostData(form);
                        for (int i = 0; i < items.Count; i++)
                        {
                            query.Set(items[i].Key, items[i].Value);
                        }
                        actionUrl = encodedUrl + "?" + query.UrlEncode();
                    }
                    else
                    {
                        actionUrl = form.Action + "?" + HtmlFormExtensions.UrlEncode(form);
                    }
                }
                return await GetHtmlAsync(actionUrl, false, credentials, student, cacheInfo, allowRedirect);
            }
            else
            {
                // The POST path checks reachability itself because it does not pass through
                // GetHtmlAsync.
                if (IsNetworkReachable())
                {
                    var response = await httpClient.PostAsync(form.Action,HtmlFormExtensions.GetPostContent(form));

                    string responseString = await response.Content.ReadAsStringAsync();
                    string redirectUrl = GetRedirectUrl(form.Action, response);
                    return new HtmlResponse(form.Action, responseString, redirectUrl, false, cacheInfo, allowRedirect);
                }
                else
                {
                    throw new SpecificErrorException("Cannot connect to the internet.  Please check your network connection and try again later.");
                }
            }
        }
        public async Task<HtmlResponse> GetHtmlAsync(string url)
        {
            return await GetHtmlAsync(url, false, null, null, new CacheInfo(), false);
        }
        /// <summary>
        /// Sends one GET with the shared client and wraps the body and any redirect target in an
        /// HtmlResponse; fromRedirect records that this request was itself a redirect hop.
        /// </summary>
        public async Task<HtmlResponse> GetHtmlAsync(string url, bool fromRedirect, LoginCredentials credentials, Student student, CacheInfo cacheInfo,bool allowRedirect)
        {
            if (IsNetworkReachable())
            {
                HttpResponseMessage response = await httpClient.GetAsync(url);
                string responseString = await response.Content.ReadAsStringAsync();
                string redirectUrl = GetRedirectUrl(url, response);
                return new HtmlResponse(url, responseString, redirectUrl, fromRedirect, cacheInfo, allowRedirect);
            }
            else
            {
                                throw new SpecificErrorException("Cannot connect to the internet.  Please check your network connection and try again later.");
            }
        }
        private string GetRedirectUrl(string baseUrl,HttpResponseMessage response)
        {
            try
            {
                switch (response.StatusCode)
                {
                    case HttpStatusCode.MovedPermanently:
                    case HttpStatusCode.Redirect:
                    case HttpStatusCode.SeeOther:
                    case HttpStatusCode.TemporaryRedirect:
                        return new Uri(new Uri(baseUrl), response.Headers.Location).AbsoluteUri;
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Login status read from the portal's login page: enabled when findLoginForm finds the
        /// form there; a page without it is unavailable, and a failed request allows a retry.
        /// </summary>
        protected async Task<LoginStatus> GetLoginStatusAsync(District district, DistrictUrl districtUrl, Func<Html, HtmlForm> findLoginForm)
        {
            System.Collections.Generic.List<string> messages = new System.Collections.Generic.List<string>();
            bool enabled = false;
            bool allowRetry = false;
            string productName = GetProductName(district, districtUrl);
            string rawErrorMessage = null;
            try
            {
                // Only the presence of the login form is tested here; no credentials are sent.
                HtmlResponse page = await GetHtmlAsync(districtUrl.Url);
                if (findLoginForm(page) != null)
                {
                    enabled = true;
                }
                else
                {
                    messages.Add(productName + " is currently unavailable.  Please try again later.");
                    rawErrorMessage = "Login form not found.";
                }
            }
            catch (Exception ex)
            {
                rawErrorMessage = ex.Message;
                messages.Add(productName + " is currently unavailable.  Please try again later.");
                allowRetry = true;
            }
            // The status carries an empty school list and the text "Username" alongside the
            // outcome.
            return new LoginStatus(enabled, messages, new System.Collections.Generic.List<School>(), productName, "Username", allowRetry, rawErrorMessage);
        }
        public bool IsNetworkReachable()
        {
            if (NetworkReachabilityDelegate == null)
            {
                return true;
            }
            else
            {
                return NetworkReachabilityDelegate();
            }
        }
    }
}
