using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using StandIn.Phone;
using Telranix.Grades;
using Xunit;

namespace ParentConnectionMobile.Tests
{
    /// <summary>
    /// The native grades screens, driven through the phone's screen as a person would, against the
    /// stand-in GradeSpeed portal of the Riverbend district.
    /// </summary>
    [Collection("Phone")]
    public class NativeScreensTests
    {
        private readonly PhoneFixture p_phone;
        private Phone Phone => p_phone.Phone;

        public NativeScreensTests(PhoneFixture phone)
        {
            p_phone = phone;
        }

        /// <summary>
        /// Starts the grades flow again, with exactly these saved accounts, the last account the
        /// first one and its last student and tab as given; the district picked last is Riverbend
        /// when there are accounts, else none.
        /// </summary>
        private async Task<string> StartAsync(string shows, string lastStudent, string lastPage, params (string User, string Password)[] accounts)
        {
            var districts = new Districts();
            await districts.LoadDistrictsAsync(p_phone.Server.NewClient());
            await Phone.MainThread.InvokeAsync(async () =>
            {
                Phone.Screen.Dialog = null;
                var app = Xamarin.Forms.Application.Current;
                while (app.MainPage.Navigation.ModalStack.Count > 0)
                    await app.MainPage.Navigation.PopModalAsync();
                app.MainPage = new LoadingPage();
                UserPrefs.SetValue("DistrictKey", accounts.Length > 0 ? "riverbend" : "");
                var lastUser = accounts.Length > 0 ? "riverbend|riverbend-gs|" + accounts[0].User : "";
                UserPrefs.SetValue("LastUserId", lastUser);
                UserPrefs.SetValue("LastStudent-" + lastUser, lastStudent);
                UserPrefs.SetValue("LastStudentPage", lastPage);
                var credentials = new LoginCredentialsCollection(districts);
                foreach (var (user, password) in accounts)
                    credentials.Add(new LoginCredentials(credentials, districts.GetDistrict("riverbend").Urls[0], user, password, "", ""));
                AccountUtilities.SaveCredentials(credentials);
                App.ReplaceMainPage(await new GradesMainPage(Config.GetAPIClient()).GetMainPageAsync());
            });
            return await Phone.WaitForAsync(s => s.Contains(shows));
        }

        private async Task<string> TapAsync(string element, string shows)
        {
            await CommandAsync(") " + element, "tap ", "");
            return await Phone.WaitForAsync(s => s.Contains(shows));
        }

        private Task TypeAsync(string field, string text)
        {
            return CommandAsync("[" + field + ":", "type ", " " + text);
        }

        /// <summary>Runs the command on the numbered line showing the text, once the screen holds still.</summary>
        private async Task CommandAsync(string shows, string command, string rest)
        {
            for (int tries = 0; ; tries++)
            {
                var line = (await Phone.WaitForAsync(s => s.Contains(shows))).Split('\n').First(l => l.Contains(shows));
                if (await Phone.CommandAsync(command + line.Trim().Split(')')[0] + rest))
                    return;
                Assert.True(tries < 20, "Nothing to " + command + "at " + shows);
                await Task.Delay(100);
            }
        }

        private bool Printed(string text)
        {
            lock (p_phone.Outputs)
                return p_phone.Outputs.Any(o => o.Contains(text));
        }

        [Fact]
        public async Task SignInPicksTheDistrictAndShowsFailures()
        {
            await StartAsync("[Username: ]", "", "Grades");
            await TapAsync("[tap]", "row Lone Pine Academy");
            await TypeAsync("search ", "river");
            var picker = await Phone.WaitForAsync(s => !s.Contains("Lone Pine"));
            Assert.Contains("row Riverbend ISD", picker);
            p_phone.Server.Service.PortalsAvailable = false;
            await TapAsync("row Riverbend ISD", "GradeSpeed is currently unavailable.");
            p_phone.Server.Service.PortalsAvailable = true;
            await TapAsync("[Try Again]", "toolbar Sign In");

            await TapAsync("toolbar Sign In", "== Login Failed ==");
            await TapAsync("[OK]", "[Username: ]");
            await TypeAsync("Username", "mgarcia");
            await TypeAsync("Password", "wrong");
            await TapAsync("toolbar Sign In", "Invalid username or password.");
            await TapAsync("[OK]", "[Password: ****]");

            await TypeAsync("Password", "Riverbend1!");
            await TapAsync("toolbar Sign In", "tab Grades (selected)");
            await Phone.WaitForAsync(s => s.Contains("Garcia, Sofia"));
        }

        [Fact]
        public async Task SideMenuSwitchesStudentsAndAccountsAndSignsOut()
        {
            await StartAsync("tab Grades (selected)", "", "Grades", ("mgarcia", "Riverbend1!"));
            Assert.True(await Phone.CommandAsync("menu"));
            await TapAsync("row Garcia, Mateo", "Riverbend Middle School");

            Assert.True(await Phone.CommandAsync("menu"));
            await TapAsync("row Add another account", "Sign in with your GradeSpeed account.");
            await TypeAsync("Username", "jlee");
            await TypeAsync("Password", "Lee-2026");
            await TapAsync("toolbar Sign In", "Lee, Hannah");

            Assert.True(await Phone.CommandAsync("menu"));
            await Phone.WaitForAsync(s => s.Contains("row jlee"));
            await TapAsync("row mgarcia", "Garcia, ");
            Assert.True(await Phone.CommandAsync("menu"));
            await TapAsync("row mgarcia", "row Username | mgarcia");
            await TapAsync("toolbar Sign Out", "Are you sure");
            await TapAsync("[Sign Out]", "Lee, Hannah");

            Assert.True(await Phone.CommandAsync("menu"));
            await TapAsync("row jlee", "row Username | jlee");
            await TapAsync("toolbar Sign Out", "Are you sure");
            await TapAsync("[Sign Out]", "[Username: ]");
        }

        [Fact]
        public async Task GradeOpensItsAssignmentsAndTheTeachersEmail()
        {
            var screen = await StartAsync("3rd Grading Period", "", "Grades", ("mgarcia", "Riverbend1!"));
            Assert.Contains("row P1 | English 5 | Teacher: Smith, Janet | 89", screen);

            screen = await TapAsync("row P1 | English 5 | Teacher: Smith, Janet | 89", "Book report");
            Assert.Contains("-- Homework (30)", screen);
            await TapAsync("[Teacher: Smith, Janet]", "Book report");
            await Phone.WaitForAsync(_ => Printed("[phone sends e-mail] to: jsmith@riverbend.example"));
        }

        [Fact]
        public async Task AssignmentsAndAttendanceTabs()
        {
            await StartAsync("tab Grades (selected)", "", "Grades", ("mgarcia", "Riverbend1!"));
            var screen = await TapAsync("tab Assignments", "row Book report");
            Assert.DoesNotContain("Unit 4 test", screen);
            await TapAsync("[Upcoming]", "row Unit 4 test");

            screen = await TapAsync("tab Attendance", "Tardy");
            Assert.Contains("Excused absence", screen);
        }

        [Fact]
        public async Task LastAccountStudentAndTabAreRestoredAndAChangedPasswordIsDropped()
        {
            await StartAsync("tab Attendance (selected)", "100202", "Attendance", ("mgarcia", "Riverbend1!"), ("jlee", "Lee-2026"));
            await Phone.WaitForAsync(s => s.Contains("Unexcused absence"));

            await StartAsync("Lee, Hannah", "", "Grades", ("mgarcia", "changed"), ("jlee", "Lee-2026"));
            var districts = new Districts();
            await districts.LoadDistrictsAsync(p_phone.Server.NewClient());
            var saved = await p_phone.OnMainThreadAsync(() => AccountUtilities.LoadCredentials(districts));
            Assert.Equal(new[] { "jlee" }, saved.Select(c => c.Username));
        }

        [Fact]
        public async Task InviteByEmailTextAndFromTheAddressBook()
        {
            File.WriteAllText(Path.Combine(p_phone.DataFolder, "contacts.json"),
                "[{\"FirstName\":\"Ana\",\"LastName\":\"Lopez\",\"Phones\":[{\"Number\":\"555-0101\"}],\"Emails\":[{\"Address\":\"ana@example.org\"}]}]");
            await StartAsync("tab Invite", "", "Grades", ("mgarcia", "Riverbend1!"));
            await TapAsync("tab Invite", "row Email");

            await TapAsync("row Message", "row Email");
            await Phone.WaitForAsync(_ => Printed("[phone sends text]"));
            await TapAsync("row Contacts", "row Ana | Lopez");
            await TapAsync("row Ana | Lopez", "[ana@example.org]");
            await TapAsync("[ana@example.org]", "row Ana | Lopez");
            await Phone.WaitForAsync(_ => Printed("[phone sends e-mail] to: ana@example.org"));
        }

        [Fact]
        public async Task ListItemsSelectionAndErrorMessages()
        {
            await Phone.MainThread.InvokeAsync(() =>
            {
                var items = new ListItems();
                items.Add("A", 1);
                items.Add("B", 2);
                int fired = 0;
                items.SelectedIndexChanged += () => fired++;
                Assert.Equal(-1, items.SelectedIndex);
                items.SelectedIndex = 1;
                items.SelectedIndex = 1;
                Assert.Equal((1, "B", (object)2), (fired, items.SelectedText, items.SelectedValue));
                items.FireSelectionEvent = false;
                items.SelectedIndex = 0;
                items.Clear();
                Assert.Equal((1, -1, ""), (fired, items.SelectedIndex, items.SelectedText));
            });

            Assert.Equal("Portal closed.", ErrorView.GetErrrorMessage(new SpecificErrorException("Portal closed."), "Default"));
            Assert.Equal("Default", ErrorView.GetErrrorMessage(new InvalidOperationException("stack trace text"), "Default"));
        }
    }
}
