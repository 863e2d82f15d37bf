/*
 * Drives the native grades screens end to end through the phone's text screen. Each test first
 * resets preferences and saved accounts through StartAsync. It then taps and types by matching
 * text on the rendered screen, and waits for the text it expects. Every test shares the one
 * PhoneFixture of the "Phone" collection, so server availability, portal passwords and saved
 * accounts left by one test carry into the next unless the test restores them in a finally block.
 * The last test checks ListItems selection events and ErrorView's choice of message directly on
 * the main thread.
 */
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

        /// <summary>
        /// xUnit passes in the single fixture of the "Phone" collection, so every test class here
        /// drives the same running app.
        /// </summary>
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
            // Districts are loaded from the test server before the page is built, because each
            // LoginCredentials needs a URL from the district it belongs to.
            var districts = new Districts();
            await districts.LoadDistrictsAsync(p_phone.Server.NewClient());
            // The delegate runs on the main thread after ShowFirstPageAsync has cleared dialogs
            // and modal pages, so the preferences and credentials below are in place before
            // GradesMainPage reads them.
            await p_phone.ShowFirstPageAsync(() =>
            {
                // The last user id joins the district key, the portal key and the username with
                // '|'; for user u it is "riverbend|riverbend-gs|u", and with no accounts it is
                // empty.
                var lastUser = accounts.Length > 0 ? "riverbend|riverbend-gs|" + accounts[0].User : "";
                UserPrefs.SetValue("DistrictKey", accounts.Length > 0 ? "riverbend" : "");
                UserPrefs.SetValue("LastUserId", lastUser);
                // The last student is keyed per user id, so with no accounts it lands under
                // "LastStudent-" and no saved account restores it.
                UserPrefs.SetValue("LastStudent-" + lastUser, lastStudent);
                UserPrefs.SetValue("LastStudentPage", lastPage);
                var credentials = new LoginCredentialsCollection(districts);
                // Accounts are added in the order given, which keeps the first one matching
                // LastUserId.
                foreach (var (user, password) in accounts)
                    credentials.Add(new LoginCredentials(credentials, districts.GetDistrict("riverbend").Urls[0], user, password, "", ""));
                AccountUtilities.SaveCredentials(credentials);
                return new GradesMainPage(Config.GetAPIClient()).GetMainPageAsync();
            });
            // Returns the first screen text that contains the expected text, so callers can assert
            // on that snapshot without reading the screen again.
            return await Phone.WaitForAsync(s => s.Contains(shows));
        }

        [Fact]
        public async Task SignInPicksTheDistrictAndShowsFailures()
        {
            // With no saved account, the sign-in form is the first screen.
            await StartAsync("[Username: ]", "", "Grades");
            await p_phone.TapAsync("[tap]", "row Lone Pine Academy");
            await p_phone.TypeAsync("search ", "river");
            // Typing into the search field filters the district picker; the wait lasts until the
            // other district's row has gone.
            var picker = await Phone.WaitForAsync(s => !s.Contains("Lone Pine"));
            Assert.Contains("row Riverbend ISD", picker);
            // With the portals switched off, picking the district shows the portal error; they are
            // switched back on before Try Again, which then reaches the sign-in toolbar.
            p_phone.Server.Service.PortalsAvailable = false;
            await p_phone.TapAsync("row Riverbend ISD", "GradeSpeed is currently unavailable.");
            p_phone.Server.Service.PortalsAvailable = true;
            await p_phone.TapAsync("[Try Again]", "toolbar Sign In");

            // Signing in with both fields empty raises a failure dialog, and OK returns to the
            // form.
            await p_phone.TapAsync("toolbar Sign In", "== Login Failed ==");
            await p_phone.TapAsync("[OK]", "[Username: ]");
            await p_phone.TypeAsync("Username", "mgarcia");
            await p_phone.TypeAsync("Password", "wrong");
            await p_phone.TapAsync("toolbar Sign In", "Invalid username or password.");
            // After the portal's refusal the password field still holds the masked entry.
            await p_phone.TapAsync("[OK]", "[Password: ****]");

            await p_phone.TypeAsync("Password", "Riverbend1!");
            await p_phone.TapAsync("toolbar Sign In", "tab Grades (selected)");
            // The student's name is awaited on its own, because the Grades tab can appear before
            // the grades have loaded.
            await Phone.WaitForAsync(s => s.Contains("Garcia, Sofia"));
        }

        [Fact]
        public async Task SideMenuSwitchesStudentsAndAccountsAndSignsOut()
        {
            await StartAsync("tab Grades (selected)", "", "Grades", ("mgarcia", "Riverbend1!"));
            // CommandAsync returns whether the phone accepted the command; "menu" opens the side
            // menu.
            Assert.True(await Phone.CommandAsync("menu"));
            // Picking another student in the menu switches the grades to that student's school.
            await p_phone.TapAsync("row Garcia, Mateo", "Riverbend Middle School");

            Assert.True(await Phone.CommandAsync("menu"));
            await p_phone.TapAsync("row Add another account", "Sign in with your GradeSpeed account.");
            await p_phone.TypeAsync("Username", "jlee");
            await p_phone.TypeAsync("Password", "Lee-2026");
            // Adding an account signs in with it and switches to its student at once.
            await p_phone.TapAsync("toolbar Sign In", "Lee, Hannah");

            Assert.True(await Phone.CommandAsync("menu"));
            await Phone.WaitForAsync(s => s.Contains("row jlee"));
            // The partial name matches either student of the first account, so the test does not
            // depend on which one is restored.
            await p_phone.TapAsync("row mgarcia", "Garcia, ");
            Assert.True(await Phone.CommandAsync("menu"));
            // Tapping the account that is already current opens its details instead of switching.
            await p_phone.TapAsync("row mgarcia", "row Username | mgarcia");
            await p_phone.TapAsync("toolbar Sign Out", "Are you sure");
            // After confirming, the app falls back to the remaining account.
            await p_phone.TapAsync("[Sign Out]", "Lee, Hannah");

            Assert.True(await Phone.CommandAsync("menu"));
            await p_phone.TapAsync("row jlee", "row Username | jlee");
            await p_phone.TapAsync("toolbar Sign Out", "Are you sure");
            // Signing out of the last account leaves only the sign-in form.
            await p_phone.TapAsync("[Sign Out]", "[Username: ]");
        }

        [Fact]
        public async Task GradeOpensItsAssignmentsAndTheTeachersEmail()
        {
            var screen = await StartAsync("3rd Grading Period", "", "Grades", ("mgarcia", "Riverbend1!"));
            // Each grade row reads period, course, teacher and average, separated by " | ".
            Assert.Contains("row P1 | English 5 | Teacher: Smith, Janet | 89", screen);

            screen = await p_phone.TapAsync("row P1 | English 5 | Teacher: Smith, Janet | 89", "Book report");
            Assert.Contains("-- Homework (30)", screen);
            // Opening a grade writes its assignments into the Personal/Cache folder under the
            // phone's data folder; the test finds them by file-name prefix.
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(p_phone.DataFolder, "Personal", "Cache"), "C3-100201-*", SearchOption.AllDirectories));
            await p_phone.TapAsync("[Teacher: Smith, Janet]", "Book report");
            // The screen text is ignored here, and WaitForAsync serves as a poll until the phone
            // has printed the mail it sent.
            await Phone.WaitForAsync(_ => p_phone.Printed("[phone sends e-mail] to: jsmith@riverbend.example"));
        }

        [Fact]
        public async Task AssignmentsAndAttendanceTabs()
        {
            await StartAsync("tab Grades (selected)", "", "Grades", ("mgarcia", "Riverbend1!"));
            var screen = await p_phone.TapAsync("tab Assignments", "row Book report");
            // At first the Assignments tab lists only some assignments; the Upcoming filter brings
            // in the rest.
            Assert.DoesNotContain("Unit 4 test", screen);
            await p_phone.TapAsync("[Upcoming]", "row Unit 4 test");

            screen = await p_phone.TapAsync("tab Attendance", "Tardy");
            Assert.Contains("Excused absence", screen);
        }

        [Fact]
        public async Task LastAccountStudentAndTabAreRestoredAndAChangedPasswordIsDropped()
        {
            // Two accounts, with the saved student and page set, should reopen on the Attendance
            // tab for that student.
            await StartAsync("tab Attendance (selected)", "100202", "Attendance", ("mgarcia", "Riverbend1!"), ("jlee", "Lee-2026"));
            await Phone.WaitForAsync(s => s.Contains("Unexcused absence"));

            // The first account's saved password no longer matches the portal, so the app drops
            // it, opens on the second account and saves only that one.
            await StartAsync("Lee, Hannah", "", "Grades", ("mgarcia", "changed"), ("jlee", "Lee-2026"));
            Assert.Equal(new[] { "jlee" }, await p_phone.SavedUsernamesAsync());

            // Switching to an account whose password changed tells so, and so does a Try Again.
            await StartAsync("Garcia, Sofia", "", "Grades", ("mgarcia", "Riverbend1!"), ("jlee", "Lee-2026"));
            var portal = p_phone.Server.Service.Portals["gradespeed/"];
            // Changing the password on the server makes the saved one stale; finally puts it back
            // because later tests use the same portal.
            portal.ChangePassword("jlee", "changed");
            try
            {
                Assert.True(await Phone.CommandAsync("menu"));
                // Switching to the stale account shows an error with Try Again, and retrying fails
                // the same way; afterwards the app has dropped that account.
                await p_phone.TapAsync("row jlee", "[Try Again]");
                await p_phone.TapAsync("[Try Again]", "[Try Again]");
                Assert.Equal(new[] { "mgarcia" }, await p_phone.SavedUsernamesAsync());
            }
            finally
            {
                portal.ChangePassword("jlee", "Lee-2026");
            }
        }

        [Fact]
        public async Task InviteByEmailTextAndFromTheAddressBook()
        {
            // The phone reads its address book from contacts.json in the data folder, so the file
            // is written before the app starts; it holds one contact with one number and one
            // e-mail address.
            File.WriteAllText(Path.Combine(p_phone.DataFolder, "contacts.json"),
                "[{\"FirstName\":\"Ana\",\"LastName\":\"Lopez\",\"Phones\":[{\"Number\":\"555-0101\"}],\"Emails\":[{\"Address\":\"ana@example.org\"}]}]");
            await StartAsync("tab Invite", "", "Grades", ("mgarcia", "Riverbend1!"));
            await p_phone.TapAsync("tab Invite", "row Email");

            // The Message row sends a text at once, and the screen stays on the invite rows.
            await p_phone.TapAsync("row Message", "row Email");
            await Phone.WaitForAsync(_ => p_phone.Printed("[phone sends text]"));
            await p_phone.TapAsync("row Contacts", "row Ana | Lopez");
            // Picking a contact lists that contact's e-mail addresses, and picking one sends the
            // mail and returns to the contact list.
            await p_phone.TapAsync("row Ana | Lopez", "[ana@example.org]");
            await p_phone.TapAsync("[ana@example.org]", "row Ana | Lopez");
            await Phone.WaitForAsync(_ => p_phone.Printed("[phone sends e-mail] to: ana@example.org"));
        }

        [Fact]
        public async Task ListItemsSelectionAndErrorMessages()
        {
            // ListItems is built and changed on the phone's main thread.
            await Phone.MainThread.InvokeAsync(() =>
            {
                var items = new ListItems();
                items.Add("A", 1);
                items.Add("B", 2);
                int fired = 0;
                items.SelectedIndexChanged += () => fired++;
                Assert.Equal(-1, items.SelectedIndex);
                items.SelectedIndex = 1;
                // Setting the same index twice raises the event only once, so fired ends at 1.
                items.SelectedIndex = 1;
                Assert.Equal((1, "B", (object)2), (fired, items.SelectedText, items.SelectedValue));
                // With FireSelectionEvent off, neither the change to 0 nor Clear raises the event;
                // Clear resets the index to -1 and the text to empty.
                items.FireSelectionEvent = false;
                items.SelectedIndex = 0;
                items.Clear();
                Assert.Equal((1, -1, ""), (fired, items.SelectedIndex, items.SelectedText));
            });

            // A SpecificErrorException shows its own message, while any other exception gets the
            // default text rather than its message.
            Assert.Equal("Portal closed.", ErrorView.GetErrorMessage(new SpecificErrorException("Portal closed."), "Default"));
            Assert.Equal("Default", ErrorView.GetErrorMessage(new InvalidOperationException("stack trace text"), "Default"));
        }
    }
}
