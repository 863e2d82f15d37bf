/*
 * Runs the Skyward path of the grades library against an in-process district service that xUnit
 * shares across the class as a fixture. Each test loads the district list through a fresh client
 * and takes the first URL of the "lonepine" district. It then gets that URL's API object for the
 * user and drives login, student lookup and switching, grades, assignments, attendance and
 * sign-out. The tests rely on the district list mapping that district to SkywardAPI, which the
 * first test checks.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Telranix.Grades;
using Xunit;

namespace ParentConnectionMobile.Tests
{
    public class SkywardTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer p_server;

        /// <summary>
        /// xUnit builds a new SkywardTests for every test but passes each one the same fixture, so
        /// every test talks to one server on one port.
        /// </summary>
        public SkywardTests(StandInServer server)
        {
            p_server = server;
        }

        /// <summary>
        /// Each call loads a new Districts through NewClient, which gets its own empty cache
        /// folder, so no test reads a district list cached by another; Urls[0] assumes the district
        /// has at least one URL.
        /// </summary>
        private async Task<DistrictUrl> LonePineAsync()
        {
            var districts = new Districts();
            await districts.LoadDistrictsAsync(p_server.NewClient());
            return districts.GetDistrict("lonepine").Urls[0];
        }

        /// <summary>
        /// The defaults are the account the service accepts; named arguments let a test change just
        /// one field, as password: "wrong" does.
        /// </summary>
        private static LoginCredentials Credentials(DistrictUrl url, string username = "kpatel", string password = "LonePine!9")
        {
            return new LoginCredentials(null, url, username, password, "", "");
        }

        /// <summary>
        /// The concrete API type is chosen by the district URL's Instances, not by the caller, and
        /// each test then makes all its calls on this one object.
        /// </summary>
        private static GradeAPIBase Api(LoginCredentials credentials)
        {
            return credentials.DistrictUrl.Instances.GetInstance(credentials.UserId);
        }

        [Fact]
        public async Task SkywardDistrictGetsSkywardAPIWithLoginEnabled()
        {
            var url = await LonePineAsync();
            var api = Api(Credentials(url));

            Assert.IsType<SkywardAPI>(api);
            var status = await api.GetLoginStatusAsync(url.District, url);
            Assert.True(status.Enabled);
            Assert.Empty(status.Messages);
            Assert.Equal("Skyward FamilyAccess", status.ProductName);
        }

        [Fact]
        public async Task SignsInAndSwitchesStudents()
        {
            var url = await LonePineAsync();
            var credentials = Credentials(url);
            var api = Api(credentials);

            // A wrong password has to come back as false, not as an exception, for this assertion
            // to pass.
            Assert.False(await api.LoginAsync(Credentials(url, password: "wrong")));
            // With the network off, any request would throw.
            api.NetworkReachabilityDelegate = () => false;
            // This passing shows an empty username is turned down without a request being made.
            Assert.False(await api.LoginAsync(Credentials(url, username: "")));
            // The correct login below succeeds only because the delegate is cleared first.
            api.NetworkReachabilityDelegate = null;
            Assert.True(await api.LoginAsync(credentials));

            var students = await api.GetStudentsAsync(credentials);
            Assert.Equal(new[] { "300120", "300121" }, students.Select(s => s.StudentId));
            var maya = students[1];
            Assert.Equal(("Maya", "Patel", "09", "Lone Pine Academy"), (maya.Name.FirstName, maya.Name.LastName, maya.GradeLevel, maya.SchoolName));
            // Before any switch, the first student returned is the current one.
            Assert.Equal("300120", students.CurrentStudentId);

            // Asking for Maya's attendance moves the API to her, and the same Students object then
            // reports 300121 as current.
            var absence = Assert.Single(await api.GetAttendanceEventsAsync(credentials, maya));
            Assert.Equal("300121", students.CurrentStudentId);
            Assert.Equal("Excused absence", absence.Description);
        }

        [Fact]
        public async Task ReadsGradesAssignmentsAndAttendance()
        {
            var credentials = Credentials(await LonePineAsync());
            var api = Api(credentials);
            var arjun = (await api.GetStudentsAsync(credentials))[0];

            var grades = await api.GetGradesAsync(credentials, arjun);
            // Three grading cycles, then an exam column and a semester column, in that order.
            Assert.Equal(new[] { "C1", "C2", "C3", "E1", "S1" }, grades.Cycles.Select(c => c.ShortName));
            var chemistry = grades.Courses[0];
            Assert.Equal(("Chemistry", "1", "lyoung@lonepine.example"), (chemistry.CourseName, chemistry.Period, chemistry.Teachers[0].EmailAddress));
            var third = chemistry.Grades[2];
            Assert.Equal(("93", "3rd Grading Period", 1), (third.GradeValue, third.Cycle.LongName, third.Cycle.SemesterNumber));
            // The exam column has no ExternalId, unlike the cycle grade passed to
            // GetAssignmentGradesAsync next.
            Assert.Null(chemistry.Grades[3].ExternalId);

            var categories = await api.GetAssignmentGradesAsync(credentials, third);
            Assert.Equal(new[] { "Labs", "Tests" }, categories.Select(c => c.Name));
            var lab = Assert.Single(categories[0].Assignments);
            Assert.Equal(("50", "94", "Titration lab", "94"), (categories[0].Weight, categories[0].Average, lab.AssignmentName, lab.Grade));

            var tardy = Assert.Single(await api.GetAttendanceEventsAsync(credentials, arjun));
            // Dates are relative to the day the test runs, so the expected tardy is six days
            // before DateTime.Today.
            Assert.Equal((DateTime.Today.AddDays(-6), "2", "T", "King"), (tardy.EventDate, tardy.Period, tardy.Code, tardy.TeacherName.LastName));

            var recent = await api.GetRecentAssignmentsAsync(credentials, arjun);
            Assert.Equal(new[] { "Derivatives set", "Titration lab" }, recent.Select(a => a.Name));
            var upcoming = await api.GetUpcomingAssignmentsAsync(credentials, arjun);
            Assert.Equal(new[] { "Stoichiometry test", "Limits test" }, upcoming.Select(a => a.Name));
            Assert.Equal(("Chemistry", DateTime.Today.AddDays(5)), (upcoming[0].ClassName, upcoming[0].DueDate));
        }

        [Fact]
        public async Task SignOutEndsTheSession()
        {
            var url = await LonePineAsync();
            var credentials = Credentials(url);
            var api = Api(credentials);
            // The same user with a wrong password, used to tell a live session apart from a fresh
            // login.
            var stale = Credentials(url, password: "wrong");

            await api.GetStudentsAsync(credentials);
            // Signed in, the session answers whatever password is given.
            Assert.Equal(2, (await api.GetStudentsAsync(stale)).Count);

            // After sign-out the wrong password must go through a real login and fail, while the
            // correct credentials sign in again and see both students.
            await api.SignOutAsync(credentials);
            await Assert.ThrowsAsync<LoginFailedException>(() => api.GetStudentsAsync(stale));
            Assert.Equal(2, (await api.GetStudentsAsync(credentials)).Count);
        }
    }
}
