/*
 * Runs the txConnect path against the in-process district service, then checks three page-parsing
 * helpers (Tabs, StudentForms, Semesters) on a fixed HTML page laid out like the portal's markup.
 * SignInAsync resolves the "cedarhills" district's first URL and its API object without logging
 * in. StudentsAsync adds the student list, so tests can hand Student objects back to the API. The
 * API keeps the selected student itself: asking for another student's data moves CurrentStudentId
 * on the Students object it returned. The sign-out test subclasses txConnectAPI to read its
 * cookies and replays the old session cookie over a bare HttpClient.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Galmeza.WebParsing;
using StandIn.Server;
using Telranix.Grades;
using Telranix.Grades.txConnect;
using Xunit;

namespace ParentConnectionMobile.Tests
{
    /// <summary>
    /// The class fixture gives every test here the same running server.
    /// </summary>
    public class TxConnectTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer p_server;

        public TxConnectTests(StandInServer server)
        {
            p_server = server;
        }

        /// <summary>
        /// Returns the API unsigned-in; StudentsAsync calls GetStudentsAsync on it with no prior
        /// LoginAsync, so data calls must sign in on their own.
        /// </summary>
        private async Task<(GradeAPIBase api, LoginCredentials credentials)> SignInAsync(string user = "tnguyen", string password = "Cedar#2026")
        {
            var districts = new Districts();
            await districts.LoadDistrictsAsync(p_server.NewClient());
            var districtUrl = districts.GetDistrict("cedarhills").Urls[0];
            var credentials = new LoginCredentials(null, districtUrl, user, password, "", "");
            return (districtUrl.Instances.GetInstance(credentials.UserId), credentials);
        }

        private async Task<(GradeAPIBase api, LoginCredentials credentials, Students students)> StudentsAsync()
        {
            var (api, credentials) = await SignInAsync();
            return (api, credentials, await api.GetStudentsAsync(credentials));
        }

        [Fact]
        public async Task LoginStatusAndSignIn()
        {
            var (api, credentials) = await SignInAsync();
            // The district and URL come from the credentials, so the status is for the same URL
            // the API was resolved from.
            var status = await api.GetLoginStatusAsync(credentials.District, credentials.DistrictUrl);
            Assert.True(status.Enabled);
            Assert.Empty(status.Messages);
            Assert.Equal("txConnect", status.ProductName);
            Assert.True(await api.LoginAsync(credentials));

            var wrong = new LoginCredentials(null, credentials.DistrictUrl, "tnguyen", "wrong", "", "");
            // With the same user, only the password differs, and the result must be false rather
            // than an exception.
            Assert.False(await api.LoginAsync(wrong));
            var empty = new LoginCredentials(null, credentials.DistrictUrl, "", "x", "", "");
            Assert.False(await api.LoginAsync(empty));

            // A URL pointing at a loopback port the fixture does not serve yields a status that is
            // not enabled but allows a retry, so an unreachable server is not reported as a
            // disabled district.
            var down = await api.GetLoginStatusAsync(credentials.District, new DistrictUrl(credentials.District, "x", "x", LoginTypes.Parent, typeof(txConnectAPI), "http://127.0.0.1:1/"));
            Assert.False(down.Enabled);
            Assert.True(down.AllowRetry);
        }

        [Fact]
        public async Task StudentsAndSwitchingToTheSecond()
        {
            var (api, credentials, students) = await StudentsAsync();
            // Students come back in this order, and the first one is current until a switch.
            Assert.Equal(new[] { "200410", "200411" }, students.Select(s => s.StudentId));
            Assert.Equal("Linh", students[0].Name.FirstName);
            Assert.Equal("07", students[1].GradeLevel);
            Assert.Equal("Cedar Hills Middle School", students[1].SchoolName);
            Assert.Equal("200410", students.CurrentStudentId);

            // Requesting the second student's grades switches the portal to them, and
            // CurrentStudentId follows.
            var grades = await api.GetGradesAsync(credentials, students[1]);
            Assert.Equal("200411", students.CurrentStudentId);
            Assert.Equal(new[] { "English 7" }, grades.Courses.Select(c => c.CourseName));
            Assert.Equal("Unexcused absence", (await api.GetAttendanceEventsAsync(credentials, students[1])).Single().Description);
        }

        [Fact]
        public async Task GradesBySemesterAndAssignmentsByCategory()
        {
            var (api, credentials, students) = await StudentsAsync();
            var grades = await api.GetGradesAsync(credentials, students[0]);

            // First by name, so the test does not depend on the course order.
            var algebra = grades.Courses.First(c => c.CourseName == "Algebra II");
            Assert.Equal("1", algebra.Period);
            Assert.Equal("cperez@cedarhills.example", algebra.Teachers.Single().EmailAddress);
            // Picks the single grade whose cycle is a plain grading cycle with the given number;
            // Single throws on zero or two matches, so this also checks that each cycle appears
            // exactly once.
            string Grade(int cycle) => algebra.Grades.Single(g => g.Cycle.CycleGradeType == CycleGradeTypes.Cycle && g.Cycle.CycleNumber == cycle).GradeValue;
            // Cycles 1 to 4 map in turn to 88, 85, 91 and 92.
            Assert.Equal(new[] { "88", "85", "91", "92" }, new[] { 1, 2, 3, 4 }.Select(Grade));
            // Cycle 4 counts toward semester 2.
            Assert.Equal(2, algebra.Grades.Single(g => g.Cycle.CycleNumber == 4).Cycle.SemesterNumber);
            // The last column is the semester average, not a cycle grade.
            Assert.Equal("2nd Semester Average", algebra.Grades.Last().Cycle.LongName);

            var third = algebra.Grades.Single(g => g.Cycle.CycleNumber == 3);
            // The assignment call below is given this grade, so its ExternalId has to be filled
            // in.
            Assert.NotNull(third.ExternalId);
            var categories = await api.GetAssignmentGradesAsync(credentials, third);
            Assert.Equal(new[] { "Homework", "Tests" }, categories.Select(c => c.Name));
            Assert.Equal("20", categories[0].Weight);
            Assert.Equal("100", categories[0].Average);
            Assert.Equal("Logarithms set", categories[0].Assignments.Single().AssignmentName);
            // The due date is compared as text, formatted with the invariant culture so the month
            // and day order does not follow the machine's culture.
            Assert.Equal(Portal.Day(4).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), categories[1].Assignments.Single().DateDueLabel);
        }

        [Fact]
        public async Task AttendanceAndRecentAndUpcomingAssignments()
        {
            var (api, credentials, students) = await StudentsAsync();

            var attendance = await api.GetAttendanceEventsAsync(credentials, students[0]);
            // Events are expected oldest first, nine and then three days before today.
            Assert.Equal(new[] { Portal.Day(-9), Portal.Day(-3) }, attendance.Select(e => e.EventDate));
            Assert.Equal("Tardy", attendance[0].Description);
            Assert.Equal("Perez", attendance[0].TeacherName.LastName);

            var recent = await api.GetRecentAssignmentsAsync(credentials, students[0]);
            Assert.Equal(new[] { "Logarithms set", "Cell lab", "Linear systems test" }, recent.Select(a => a.Name));
            var upcoming = await api.GetUpcomingAssignmentsAsync(credentials, students[0]);
            Assert.Equal(new[] { "Exponents test", "Genetics test" }, upcoming.Select(a => a.Name));
            Assert.Equal("Biology", upcoming[1].ClassName);
        }

        /// <summary>
        /// Exposes the cookie container of the inherited httpClientHandler; Instances builds this
        /// type from the typeof registered on the probe URL below.
        /// </summary>
        private class CookieProbe : txConnectAPI
        {
            public CookieCollection Cookies(string url) => httpClientHandler.CookieContainer.GetCookies(new Uri(url));
        }

        [Fact]
        public async Task SignOutEndsTheSession()
        {
            var (_, credentials) = await SignInAsync();
            // A second URL on the same district with the same base URL but the probe type, so the
            // resulting API can be cast to CookieProbe.
            var districtUrl = credentials.District.Urls.Add("probe", "probe", LoginTypes.Parent, typeof(CookieProbe), credentials.BaseUrl);
            // The credentials are rebuilt so that their DistrictUrl is the probe URL.
            credentials = new LoginCredentials(null, districtUrl, credentials.Username, credentials.Password, "", "");
            var api = (CookieProbe)districtUrl.Instances.GetInstance(credentials.UserId);
            Assert.True(await api.LoginAsync(credentials));
            // Single requires login to leave exactly one cookie for the base URL: the session.
            var session = api.Cookies(credentials.BaseUrl).Single();

            await api.SignOutAsync(credentials);
            // Sign-out clears the client's own cookie store.
            Assert.Empty(api.Cookies(credentials.BaseUrl));
            // Redirects are off so the 302 is seen as it is, and UseCookies is off so only the
            // hand-written header carries the old cookie.
            var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });
            var request = new HttpRequestMessage(HttpMethod.Get, credentials.BaseUrl + "Main.aspx");
            request.Headers.Add("Cookie", session.Name + "=" + session.Value);
            // The server redirects instead of serving Main.aspx, so the session was ended on the
            // server and not just forgotten by the client.
            Assert.Equal(HttpStatusCode.Redirect, (await client.SendAsync(request)).StatusCode);
        }

        // Helper rules, on a page shaped as the portal's.
        private static readonly HtmlResponse Snippet = new HtmlResponse("http://example.test/Main.aspx",
            "<html><body><form id='aspnetForm' method='post' action='Main.aspx'>" +
            "<input type='hidden' name='__VIEWSTATE' value='v'><input type='hidden' name='__EVENTTARGET' value=''><input type='hidden' name='__EVENTARGUMENT' value=''>" +
            "<table><tr><td id='student_selection'><table><tr>" +
            "<td class='student_name_with_icon'><div id='s_pnlAlerts'><p>1 alert</p></div><div><p>Doe, Ann</p></div></td>" +
            "<td class='divider'><input type='hidden' name='s$ctl01$hidStudentId' value='7'></td>" +
            "<td class='student_name'><div><p><a href=\"javascript:__doPostBack('s$ctl02$lnkStudent','')\">Doe, Bo</a></p></div></td>" +
            "<td class='divider'><input type='hidden' name='s$ctl02$hidStudentId' value='8'></td>" +
            "</tr></table></td></tr><tr><td class='tab_titles'><table><tr>" +
            "<td class='active_tab'><a href='#'>Grades</a></td><td class='spacer'><a href='#'>Help</a></td>" +
            "<td class='tab'><a href='#' onclick=\"__doPostBack('t$lnkAttendance','')\">Attendance</a></td>" +
            "<td class='tab'><a onclick=\"__doPostBack('t$lnkSchedule','')\">Schedule</a></td>" +
            "</tr></table></td></tr></table>" +
            "<select id='m_ddlSemester' name='m$ddlSemester' onchange=\"__doPostBack('m$ddlSemester','')\">" +
            "<option value='all'>All</option><option value='1'>Fall</option><option value='2' selected>Spring</option></select>" +
            "</form></body></html>", null, false, new CacheInfo(), false);

        /// <summary>
        /// The spacer cell's Help link is skipped, the active_tab cell is the selected one, and a
        /// tab's form gets __EVENTTARGET from its onclick __doPostBack even when there is no href,
        /// as with Schedule.
        /// </summary>
        [Fact]
        public void TabsTellSelectedFromUnselected()
        {
            var tabs = new Tabs(null, null, Snippet);
            Assert.Equal(new[] { "Grades", "Attendance", "Schedule" }, tabs.Select(t => t.Text));
            // The lookup ignores case, since "grades" finds the Grades tab.
            Assert.True(tabs.FindTabWithText("grades").Selected);
            var attendance = tabs.FindTabWithText("Attendance");
            Assert.False(attendance.Selected);
            Assert.Equal("t$lnkAttendance", attendance.GetForm().GetElementValue("__EVENTTARGET"));
            Assert.Equal("t$lnkSchedule", tabs.FindTabWithText("Schedule").GetForm().GetElementValue("__EVENTTARGET"));
        }

        /// <summary>
        /// Ann's cell has alerts and no link, which marks her as selected; each student's id comes
        /// from the hidden input in the divider cell that follows.
        /// </summary>
        [Fact]
        public void StudentCellWithoutLinkIsTheSelectedStudent()
        {
            var forms = new StudentForms(Snippet);
            // The names come from the name paragraphs, not from the "1 alert" text.
            Assert.Equal(new[] { "Doe, Ann", "Doe, Bo" }, forms.Select(f => f.StudentName));
            Assert.Equal("7", forms.SelectedStudentId);
            // The selected student needs no postback, so GetForm gives null; Bo's form targets his
            // link's control.
            Assert.Null(forms["7"].GetForm(Snippet.Forms.AspNetForm()));
            Assert.Equal("s$ctl02$lnkStudent", forms["8"].GetForm(Snippet.Forms.AspNetForm()).GetElementValue("__EVENTTARGET"));
        }

        /// <summary>
        /// The "all" option is dropped because its value is not an integer, and the option marked
        /// selected (2) is the current semester.
        /// </summary>
        [Fact]
        public void SemesterOptionsNeedIntegerValues()
        {
            var semesters = new Semesters(null, null, Snippet);
            Assert.Equal(new[] { 1, 2 }, semesters.Select(s => s.Semester));
            Assert.Equal(2, semesters.CurrentSemester.Semester);
            // Choosing Fall sets the select to 1 and names the select as the postback target.
            var fall = semesters[0].GetForm();
            Assert.Equal("1", fall.GetElementValue("m$ddlSemester"));
            Assert.Equal("m$ddlSemester", fall.GetElementValue("__EVENTTARGET"));
        }
    }
}
