/*
 * Drives the grade portal API through the district list served by the shared fixture, signing in
 * the way the app does before each check. SignInAsync loads the districts, takes the first URL of
 * the "riverbend" district, builds credentials and fetches that URL's API instance for the user.
 * The tests then call the API in the order the app would: login status, login, students, grades
 * for a student, then assignments, attendance or sign-out. Two tests need no server and check
 * heading-to-column mapping and grade link data keys directly. The last test pins down how API
 * instances are shared per user name.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Telranix.Grades;
using Telranix.Grades.GradeSpeed;
using Xunit;

namespace ParentConnectionMobile.Tests
{
    public class GradeSpeedTests : IClassFixture<StandInServer>
    {
        /// <summary>
        /// The fixture instance shared by all tests in this class, which serves the district list
        /// and the portal pages.
        /// </summary>
        private readonly StandInServer p_server;

        public GradeSpeedTests(StandInServer server)
        {
            p_server = server;
        }

        /// <summary>
        /// The riverbend district from the district service, signed in as the app does it.
        /// </summary>
        private async Task<(LoginCredentials credentials, GradeAPIBase api)> SignInAsync(string username = "mgarcia", string password = "Riverbend1!")
        {
            var districts = new Districts();
            await districts.LoadDistrictsAsync(p_server.NewClient());
            var url = districts.GetDistrict("riverbend").Urls[0];
            var credentials = new LoginCredentials(null, url, username, password, "", "");
            // The API instance comes from the URL's own instance list, keyed by the credentials'
            // user id, and must be the portal type for the asserts that follow to apply.
            var api = url.Instances.GetInstance(credentials.UserId);
            Assert.IsType<GradeSpeedAPI>(api);
            return (credentials, api);
        }

        [Fact]
        public async Task LoginStatusOfReachableAndUnreachablePortal()
        {
            var (credentials, api) = await SignInAsync();
            // A reachable portal reports itself enabled along with its product name.
            var status = await api.GetLoginStatusAsync(credentials.District, credentials.DistrictUrl);
            Assert.True(status.Enabled);
            Assert.Equal("GradeSpeed", status.ProductName);

            // Port 1 on loopback has nothing listening, so any request to this added URL fails to
            // connect.
            var nowhere = credentials.District.Urls.Add("Old portal", "old", LoginTypes.Parent, typeof(GradeSpeedAPI), "http://127.0.0.1:1/gradespeed/");
            status = await api.GetLoginStatusAsync(credentials.District, nowhere);
            Assert.False(status.Enabled);
            Assert.True(status.AllowRetry);
            // An unreachable portal is reported as disabled but retryable, with one fixed message,
            // instead of throwing.
            Assert.Equal("GradeSpeed is currently unavailable.  Please try again later.", status.Messages.Single());
        }

        [Fact]
        public async Task SignsInOnlyWithGoodCredentials()
        {
            var (good, api) = await SignInAsync();
            Assert.True(await api.LoginAsync(good));

            var (wrong, wrongApi) = await SignInAsync(password: "nope");
            // A refused password makes LoginAsync return false rather than throw.
            Assert.False(await wrongApi.LoginAsync(wrong));

            var (empty, emptyApi) = await SignInAsync(username: "");
            // An empty user name is also refused with false.
            Assert.False(await emptyApi.LoginAsync(empty));
        }

        [Fact]
        public async Task ListsStudentsAndSwitchesToTheSecond()
        {
            var (credentials, api) = await SignInAsync();
            var students = await api.GetStudentsAsync(credentials);

            Assert.Equal(new[] { "100201", "100202" }, students.Select(s => s.StudentId));
            Assert.Equal("Sofia", students[0].Name.FirstName);
            Assert.Equal("08", students[1].GradeLevel);
            Assert.Equal("Riverbend Middle School", students[1].SchoolName);
            // After listing, the first student is the current one on the portal.
            Assert.True(students[0].IsCurrentStudent);

            var grades = await api.GetGradesAsync(credentials, students[1]);
            // Asking for the second student's grades makes that student current, so the grades
            // returned are theirs.
            Assert.True(students[1].IsCurrentStudent);
            Assert.Equal(new[] { "Science 8", "US History" }, grades.Courses.Select(c => c.CourseName));
        }

        [Fact]
        public async Task GradesByCycleAndAssignmentsByCategory()
        {
            var (credentials, api) = await SignInAsync();
            var students = await api.GetStudentsAsync(credentials);
            var grades = await api.GetGradesAsync(credentials, students[0]);

            var english = grades.Courses.Single(c => c.CourseName == "English 5");
            Assert.Equal("1", english.Period);
            Assert.Equal("Smith", english.Teachers.Single().FullName.LastName);
            Assert.Equal("jsmith@riverbend.example", english.Teachers.Single().EmailAddress);
            // Courses keep the portal's row order, so index 1 is the course after English.
            Assert.Equal("Jones", grades.Courses[1].Teachers.Single().FullName.LastName);
            var cycle3 = grades.Cycles.Single(c => c.CycleGradeType == CycleGradeTypes.Cycle && c.CycleNumber == 3);
            // Cycle 3 belongs to semester 1, as cycle 2 does in the heading test below.
            Assert.Equal(1, cycle3.SemesterNumber);
            // The cycle's grade is found by its course object, and it carries the external id that
            // the assignment call below is given through the grade.
            var grade = cycle3.Grades.ItemByCourse(english);
            Assert.Equal("89", grade.GradeValue);
            Assert.NotNull(grade.ExternalId);
            Assert.Contains(grades.Cycles, c => c.CycleGradeType == CycleGradeTypes.SemesterExam && c.SemesterNumber == 1);

            var categories = await api.GetAssignmentGradesAsync(credentials, grade);
            // Categories come back in portal order, each with its weight as text.
            Assert.Equal(new[] { "Homework", "Tests" }, categories.Select(c => c.Name));
            Assert.Equal("30", categories[0].Weight);
            var report = categories[0].Assignments.Single();
            Assert.Equal("Book report", report.AssignmentName);
            Assert.Equal("88", report.Grade);
            Assert.Equal("Late", report.Note);
        }

        [Fact]
        public async Task AttendanceAndRecentAndUpcomingAssignments()
        {
            var (credentials, api) = await SignInAsync();
            var students = await api.GetStudentsAsync(credentials);

            var events = await api.GetAttendanceEventsAsync(credentials, students[0]);
            Assert.Equal(new[] { "Tardy", "Excused absence" }, events.Select(e => e.Description));
            // Event dates are relative to today, so the portal's data moves with the day the test
            // runs.
            Assert.Equal(DateTime.Today.AddDays(-12), events[0].EventDate);
            Assert.Equal("2", events[0].Period);

            var recent = await api.GetRecentAssignmentsAsync(credentials, students[0]);
            // Recent assignments come back in portal order.
            Assert.Equal(new[] { "Book report", "Fractions worksheet", "Reading test 1", "Spelling list 1" }, recent.Select(a => a.Name));
            var upcoming = await api.GetUpcomingAssignmentsAsync(credentials, students[0]);
            Assert.Equal(new[] { "Unit 4 test", "Grammar quiz" }, upcoming.Select(a => a.Name));
            // Upcoming assignments carry due dates, also relative to today, and their class names.
            Assert.Equal(DateTime.Today.AddDays(2), upcoming[0].DueDate);
            Assert.Equal("Math 5", upcoming[0].ClassName);
        }

        [Fact]
        public async Task AfterSignOutARequestSignsInAgainUnlessThePasswordIsRefused()
        {
            var (credentials, api) = await SignInAsync();
            Assert.True(await api.LoginAsync(credentials));
            await api.SignOutAsync(credentials);

            var students = await api.GetStudentsAsync(credentials);
            // After sign-out the next request signs in again on its own with the stored
            // credentials, so the students are still returned.
            Assert.Equal(2, students.Count);

            await api.SignOutAsync(credentials);
            var refused = new LoginCredentials(null, credentials.DistrictUrl, "mgarcia", "changed", "", "");
            // When that automatic sign-in is refused, the failure surfaces as LoginFailedException
            // instead of an empty result.
            await Assert.ThrowsAsync<LoginFailedException>(() => api.GetStudentsAsync(refused));
        }

        [Fact]
        public void HeadingsInSpanishMapToColumns()
        {
            var definitions = new GradeCellDefinitions();
            var cycles = new Cycles(null);
            foreach (var heading in new[] { "Maestro", "Curso", "Período", "Ciclo 1", "Ciclo  2", "Examen 1", "Semestre 1", "Ciclo 4", "Notas", "" })
            {
                // Each heading is added in order, so its position becomes its column index.
                definitions.Add(cycles, heading);
            }

            Assert.Equal(GradeCellDefinitionTypes.Teacher, definitions.Definition(0));
            Assert.Equal(GradeCellDefinitionTypes.Period, definitions.Definition(2));
            // A double space in "Ciclo  2" still gives cycle 2, and that cycle falls in semester
            // 1.
            Assert.Equal((CycleGradeTypes.Cycle, 2, 1), (definitions[4].Cycle.CycleGradeType, definitions[4].Cycle.CycleNumber, definitions[4].Cycle.SemesterNumber));
            Assert.Equal((CycleGradeTypes.SemesterExam, 1), (definitions[5].Cycle.CycleGradeType, definitions[5].Cycle.SemesterNumber));
            Assert.Equal((CycleGradeTypes.Semester, 1), (definitions[6].Cycle.CycleGradeType, definitions[6].Cycle.SemesterNumber));
            // "Ciclo 4" falls in semester 2, so the semester is derived from the cycle number.
            Assert.Equal(2, definitions[7].Cycle.SemesterNumber);
            Assert.Equal(GradeCellDefinitionTypes.Other, definitions.Definition(8));
            Assert.Equal(GradeCellDefinitionTypes.Other, definitions.Definition(9));
            // Ten headings fill indexes 0 to 9, so index 10 is past the end and still yields Other
            // rather than throwing.
            Assert.Equal(GradeCellDefinitionTypes.Other, definitions.Definition(10));
        }

        [Fact]
        public void GradeLinkDetailDecodesTheDataKey()
        {
            // The data key is pipe-separated text in Base64, URI-escaped because Base64 can
            // contain '+', '/' and '='.
            var data = Uri.EscapeDataString(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("C3|100201|T17|ENG5|01|101|Oak")));
            var detail = new GradeLinkDetail("http://x/ParentStudentGrades.aspx?data=" + data);
            // The named fields come from positions 0, 1, 3 and 6 of the seven pipe-separated
            // parts.
            Assert.Equal(("C3", "100201", "ENG5", "Oak"), (detail.GlobalCycle, detail.StudentId, detail.CourseId, detail.SchoolId));
            // The file name key is the same decoded text with each '|' turned into '-'.
            Assert.Equal("C3-100201-T17-ENG5-01-101-Oak", detail.FileNameKey);

            var short_ = new GradeLinkDetail("x?data=" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("a|b")));
            Assert.Equal("a|b", short_.NaturalKey);
            // With only two parts the decoded text is still the natural key, but fields past the
            // end stay null.
            Assert.Null(short_.StudentId);
            // A URL without a data parameter gives an empty natural key.
            Assert.Equal("", new GradeLinkDetail("x?other=1").NaturalKey);
        }

        [Fact]
        public async Task OneInstancePerNormalisedUser()
        {
            var (credentials, api) = await SignInAsync();
            var instances = credentials.DistrictUrl.Instances;
            // User ids are trimmed and compared without case, so " Bob" and "bob" share one
            // instance.
            Assert.Same(instances.GetInstance(" Bob"), instances.GetInstance("bob"));
            Assert.NotSame(instances.GetInstance("bob"), instances.GetInstance("alice"));
            // Null and empty user ids share one instance.
            Assert.Same(instances.GetInstance(null), instances.GetInstance(""));
        }
    }
}
