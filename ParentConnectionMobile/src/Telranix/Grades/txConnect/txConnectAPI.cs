/*
 * Reads students, grades, assignments and attendance from a portal where each view is reached by
 * posting a form from the signed-in main page. GetTabPageAsync fetches that page and posts the
 * named tab's form only when the tab is not already selected, and GetSemesterPageAsync does the
 * same for the semester dropdown, so every result rests on the chain of postbacks leading to it.
 * Tables are read by fixed column positions through Rows, which drops rows without data cells, and
 * dates are parsed exactly as MM/dd/yyyy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Galmeza.WebParsing;

namespace Telranix.Grades.txConnect {
    /// <summary>
    /// Client for the txConnect parent portal. After login there is one ASP.NET page: its tabs
    /// (Grades, Assignments, Attendance), its student links and its semester dropdown are all
    /// postbacks, so every view is reached from the page by following them.
    /// </summary>
    public class txConnectAPI : GradeAPIBase {
        private const string UsernameField = "ctl00$Main$txtUsername";
        private const string PasswordField = "ctl00$Main$txtPassword";
        private const string LoginButtonField = "ctl00$Main$btnLogin";
        private const string MainPage = "Main.aspx";

        public txConnectAPI() : base() {
            ShowGrades = true;
            ShowAttendance = true;
            ShowRecentAssignments = true;
        }

        public override Task<LoginStatus> GetLoginStatusAsync(District district, DistrictUrl districtUrl) {
            // GetLoginForm is passed so the status check looks for the same username-and-password
            // form that LoginAsync fills.
            return GetLoginStatusAsync(district, districtUrl, GetLoginForm);
        }

        /// <summary>
        /// Starts a new session: an empty username is refused without a request, and only the
        /// signed-in page (reached through the login redirect) counts as success.
        /// </summary>
        public override async Task<bool> LoginAsync(LoginCredentials credentials) {
            // Cookies are cleared before the username check, so even a refused attempt drops the
            // previous session's cookies.
            ClearCookies();
            p_loggedIn = false;
            if (string.IsNullOrEmpty(credentials.Username)) {
                return false;
            }
            HtmlResponse page = await GetHtmlAsync(credentials.BaseUrl);
            // GradeLoginForm is built even when GetLoginForm finds nothing; the null form is
            // caught on the next line.
            GradeLoginForm loginForm = new GradeLoginForm(page, GetLoginForm(page), credentials.DistrictUrl);
            if (loginForm.Form == null) {
                return false;
            }
            loginForm.UsernameField = UsernameField;
            loginForm.PasswordField = PasswordField;
            loginForm.SubmitButtonField = LoginButtonField;
            loginForm.SetCredentials(credentials);
            HtmlResponse result = await GetFormAsync(loginForm.Form, credentials, null, new CacheInfo(), true);
            // One redirect is followed; whatever page that returns is the one checked, without
            // looking for a further RedirectUrl.
            if (!string.IsNullOrEmpty(result.RedirectUrl)) {
                result = await GetHtmlAsync(result.RedirectUrl, true, credentials, null, new CacheInfo(), true);
            }
            p_loggedIn = IsLoggedIn(credentials, result);
            return p_loggedIn;
        }

        private HtmlForm GetLoginForm(Html page) {
            return page.Forms.FindForm(new string[] { UsernameField, PasswordField });
        }

        protected override bool IsLoggedIn(LoginCredentials credentials, Html document) {
            // Any td with id student_selection makes the page count as signed in; GetStudentsAsync
            // reads the students from that same cell.
            return document.Find("td#student_selection").Count > 0;
        }

        protected override string GetSelectedStudentId(Students students, Html page) {
            return new StudentForms(page).SelectedStudentId;
        }

        /// <summary>
        /// Follows the student's link on the signed-in page unless the student is already shown,
        /// and confirms the switch on the page that comes back.
        /// </summary>
        protected override async Task<bool> SetSelectedStudentAsync(LoginCredentials credentials, Student student) {
            // Fetched with no student; the switch itself is done by the post below.
            HtmlResponse page = await GetMainPageAsync(credentials, null);
            StudentForms studentForms = new StudentForms(page);
            // The indexer looks the student up by id; a student not on the page gives null,
            // nothing is posted, and the check below compares against the page as it stands.
            StudentForm studentForm = studentForms[student.StudentId];
            if (studentForm != null && !studentForm.Selected) {
                // The student link's postback is built on the page's ASP.NET form, and the student
                // forms are re-read from the response so the check sees the new state.
                page = await RequestFormAsync(credentials, studentForm.GetForm(page.Forms.AspNetForm()), null, new CacheInfo(), true);
                studentForms = new StudentForms(page);
            }
            // CurrentStudentId is only updated when the page now shows the wanted id, so a switch
            // the portal ignores leaves it unchanged.
            bool selected = studentForms.SelectedStudentId == student.StudentId;
            if (selected) {
                student.Students.CurrentStudentId = student.StudentId;
            }
            return selected;
        }

        protected override string RelativeUrl(LoginCredentials credentials, string url) {
            return UrlUtilities.GetRelativeUrl(credentials.BaseUrl, url);
        }

        /// <summary>
        /// The student cells give names and ids; grade level and school sit in the same cells, one
        /// of each per student.
        /// </summary>
        public override async Task<Students> GetStudentsAsync(LoginCredentials credentials) {
            HtmlResponse page = await GetMainPageAsync(credentials, null);
            StudentForms studentForms = new StudentForms(page);
            HtmlNodes gradeLevels = page.Find("td#student_selection span.grade_level");
            HtmlNodes schoolNames = page.Find("td#student_selection span.school_name");
            Students students = new Students(credentials);
            // The i-th student link is paired with the i-th grade-level span and the i-th school
            // span, in document order.
            for (int i = 0; i < studentForms.Count; i++) {
                students.Add(studentForms[i].StudentName, studentForms[i].StudentId, gradeLevels[i].TrimmedInnerText(), schoolNames[i].TrimmedInnerText());
            }
            // The current student is the one whose link the main page marks as selected.
            students.CurrentStudentId = studentForms.SelectedStudentId;
            return students;
        }

        public override string GetProductName(District district, DistrictUrl districtUrl) {
            return "txConnect";
        }

        /// <summary>
        /// Reads every semester up to the selected one, switching the dropdown for the others.
        /// </summary>
        public override async Task<Grades> GetGradesAsync(LoginCredentials credentials, Student student) {
            HtmlResponse page = await GetTabPageAsync(credentials, student, "Grades");
            Semesters semesters = new Semesters(credentials, student, page);
            Grades grades = new Grades(student);
            // Each earlier semester's page is reached from the same Grades tab page, and its
            // grades are tagged with that semester's number.
            foreach (SemesterInfo semester in semesters.PreviousSemesters) {
                AddGrades(grades, await GetSemesterPageAsync(credentials, student, page, semester), semester.Semester);
            }
            return grades;
        }

        /// <summary>
        /// One row per course: course, period, teacher link, then a column per grade headed C (cycle),
        /// E (semester exam) or S (semester average) and its number. A grade's link is kept as its
        /// ExternalId, the postback that opens its assignments.
        /// </summary>
        private void AddGrades(Grades grades, Html page, int semesterNumber) {
            // The headings are read once for the whole table; cell i of each data row is
            // interpreted by heading i.
            HtmlNodes headings = page.Find("table#ctl00_Main_gvGrades th");
            foreach (HtmlNodes cells in Rows(page, "table#ctl00_Main_gvGrades tr")) {
                TempCourse course = new TempCourse();
                // The first three columns are course, period and teacher; grades start at column
                // 3.
                course.CourseName = cells[0].TrimmedInnerText();
                course.Period = cells[1].TrimmedInnerText();
                foreach (HtmlNode link in cells[2].Find("a")) {
                    course.Teachers.AddUnique(new Teacher(link));
                }
                for (int i = 3; i < cells.Count; i++) {
                    string heading = headings[i].TrimmedInnerText();
                    // The number follows the leading letter: "C2" gives cycle 2 of the semester
                    // being read, "E1" a semester exam for semester 1 with cycle number 0, and
                    // "S2" the average of semester 2. A heading with another letter adds no grade.
                    int number = int.Parse(heading.Substring(1));
                    HtmlNodes links = cells[i].Find("a");
                    // The href is kept as found, not made relative, because
                    // GetAssignmentGradesAsync posts it back through AspNetHyperlink rather than
                    // requesting it as a url.
                    object externalId = links.Count > 0 ? links.GetDecodedAttributeValue("href") : null;
                    switch (heading[0]) {
                        case 'C':
                            course.Grades.Add(cells[i].TrimmedInnerText(), externalId, CycleGradeTypes.Cycle, number, semesterNumber);
                            break;
                        case 'E':
                            course.Grades.Add(cells[i].TrimmedInnerText(), externalId, CycleGradeTypes.SemesterExam, 0, number);
                            break;
                        case 'S':
                            course.Grades.Add(cells[i].TrimmedInnerText(), externalId, CycleGradeTypes.Semester, 0, number);
                            break;
                    }
                }
                grades.Add(course);
            }
        }

        /// <summary>
        /// Opens the grade's link on the Grades tab at the grade's semester; each category lists its
        /// assignments. A grade without a link has none.
        /// </summary>
        public override async Task<AssignmentCategories> GetAssignmentGradesAsync(LoginCredentials credentials, CycleGrade cycleGrade) {
            AssignmentCategories categories = new AssignmentCategories();
            if (cycleGrade.ExternalId == null) {
                return categories;
            }
            Student student = cycleGrade.Student;
            // The Grades tab is opened first, then the semester whose number matches the grade's
            // cycle, each step posting only when it is not already selected.
            HtmlResponse page = await GetTabPageAsync(credentials, student, "Grades");
            Semesters semesters = new Semesters(credentials, student, page);
            page = await GetSemesterPageAsync(credentials, student, page, semesters.Find(s => s.Semester == cycleGrade.Cycle.SemesterNumber));
            // The link is rebuilt from the page's ASP.NET form with the grade's text and its
            // stored href, and that form is what gets posted.
            AspNetHyperlink link = new AspNetHyperlink(page.Forms.AspNetForm(), cycleGrade.GradeValue, (string)cycleGrade.ExternalId);
            page = await RequestFormAsync(credentials, link.GetForm(), student, new CacheInfo(), true);
            foreach (HtmlNode categoryNode in page.Find("div.category")) {
                AssignmentCategory category = new AssignmentCategory();
                category.Name = categoryNode.Find("h3").ImmediateText();
                category.Weight = categoryNode.Find("span.weight").ImmediateText();
                category.Average = categoryNode.Find("span.average").ImmediateText();
                // Rows drops the category table's heading row; cells 0 to 4 are name, date
                // assigned, date due, grade and note.
                foreach (HtmlNodes cells in Rows(categoryNode, "tr")) {
                    AssignmentGrade grade = new AssignmentGrade();
                    grade.AssignmentName = cells[0].TrimmedInnerText();
                    grade.DateAssignedLabel = cells[1].TrimmedInnerText();
                    grade.DateDueLabel = cells[2].TrimmedInnerText();
                    grade.Grade = cells[3].TrimmedInnerText();
                    grade.Note = cells[4].TrimmedInnerText();
                    category.Assignments.Add(grade);
                }
                categories.Add(category);
            }
            return categories;
        }

        public override async Task<AttendanceEvents> GetAttendanceEventsAsync(LoginCredentials credentials, Student student) {
            // Attendance columns are date, period, course, teacher, code and description, in that
            // order.
            HtmlResponse page = await GetTabPageAsync(credentials, student, "Attendance");
            AttendanceEvents attendanceEvents = new AttendanceEvents();
            foreach (HtmlNodes cells in Rows(page, "table#ctl00_Main_gvAttendance tr")) {
                AttendanceEvent attendanceEvent = new AttendanceEvent();
                attendanceEvent.EventDateDescription = cells[0].TrimmedInnerText();
                // EventDate is parsed from the same text kept as the description; ParseDate fixes
                // the format.
                attendanceEvent.EventDate = ParseDate(attendanceEvent.EventDateDescription);
                attendanceEvent.Period = cells[1].TrimmedInnerText();
                attendanceEvent.Course = cells[2].TrimmedInnerText();
                attendanceEvent.TeacherName = new FullName(cells[3].TrimmedInnerText());
                attendanceEvent.Code = cells[4].TrimmedInnerText();
                attendanceEvent.Description = cells[5].TrimmedInnerText();
                attendanceEvents.Add(attendanceEvent);
            }
            // Sorted after reading, so the table's own order does not matter.
            attendanceEvents.SortByDateAndPeriod();
            return attendanceEvents;
        }

        public override async Task<Assignments> GetRecentAssignmentsAsync(LoginCredentials credentials, Student student) {
            // Recent is newest first, upcoming soonest first.
            Assignments assignments = await GetAssignmentsAsync(credentials, student, false);
            assignments.SortDescending();
            return assignments;
        }

        public override async Task<Assignments> GetUpcomingAssignmentsAsync(LoginCredentials credentials, Student student) {
            Assignments assignments = await GetAssignmentsAsync(credentials, student, true);
            assignments.Sort();
            return assignments;
        }

        /// <summary>
        /// The Assignments tab lists all of the student's work; recent is due on or before today,
        /// upcoming is due after today. SortOrder is the due date.
        /// </summary>
        private async Task<Assignments> GetAssignmentsAsync(LoginCredentials credentials, Student student, bool upcoming) {
            // Every assignment comes from one table on the Assignments tab, with no request per
            // grade.
            HtmlResponse page = await GetTabPageAsync(credentials, student, "Assignments");
            Assignments assignments = new Assignments();
            foreach (HtmlNodes cells in Rows(page, "table#ctl00_Main_gvAssignments tr")) {
                // Column 4 is the due date. A date after today counts as upcoming, and one due
                // today counts as recent: with upcoming false, false == false keeps it.
                DateTime dueDate = ParseDate(cells[4].TrimmedInnerText());
                if ((dueDate > DateTime.Today) == upcoming) {
                    Assignment assignment = new Assignment();
                    assignment.ClassName = cells[0].TrimmedInnerText();
                    assignment.Name = cells[1].TrimmedInnerText();
                    assignment.CategoryName = cells[2].TrimmedInnerText();
                    assignment.DateAssignedLabel = cells[3].TrimmedInnerText();
                    assignment.DueDateLabel = cells[4].TrimmedInnerText();
                    assignment.GradeReceived = cells[5].TrimmedInnerText();
                    // Column 6 fills Description, and the due label is the page's text as is.
                    assignment.Description = cells[6].TrimmedInnerText();
                    // With the year first, two-digit month and day, and the invariant culture,
                    // SortOrder strings compare in due-date order.
                    assignment.SortOrder = dueDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                    assignments.Add(assignment);
                }
            }
            return assignments;
        }

        public override async Task SignOutAsync(LoginCredentials credentials) {
            await GetHtmlAsync(RelativeUrl(credentials, "Logout.aspx"));
            ClearCookies();
            p_loggedIn = false;
        }

        /// <summary>
        /// Views are postback results that depend on the session's current page, so none is cached.
        /// </summary>
        protected override bool UseCache() {
            return false;
        }

        private Task<HtmlResponse> GetMainPageAsync(LoginCredentials credentials, Student student) {
            return RequestSignedInPageAsync(credentials, MainPage, student, new CacheInfo());
        }

        private async Task<HtmlResponse> GetTabPageAsync(LoginCredentials credentials, Student student, string tabText) {
            HtmlResponse page = await GetMainPageAsync(credentials, student);
            // The tab is located by its visible text; a selected tab returns the main page as
            // fetched, with no extra post.
            TabInfo tab = new Tabs(credentials, student, page).FindTabWithText(tabText);
            if (tab.Selected) {
                return page;
            }
            // Otherwise the tab's postback is posted, and its response is the page returned.
            return await RequestFormAsync(credentials, tab.GetForm(), student, new CacheInfo(), true);
        }

        private async Task<HtmlResponse> GetSemesterPageAsync(LoginCredentials credentials, Student student, HtmlResponse page, SemesterInfo semester) {
            // A semester already selected in the dropdown is read from the page given, saving a
            // postback.
            if (semester.Selected) {
                return page;
            }
            return await RequestFormAsync(credentials, semester.GetForm(), student, new CacheInfo(), true);
        }

        /// <summary>
        /// The cells of each matched row that has data cells, so heading rows are skipped.
        /// </summary>
        private static List<HtmlNodes> Rows(Html page, string rowSelector) {
            // The search starts from the document's root node.
            return Rows(page.Document.DocumentNode, rowSelector);
        }
        private static List<HtmlNodes> Rows(HtmlNode node, string rowSelector) {
            List<HtmlNodes> rows = new List<HtmlNodes>();
            foreach (HtmlNode row in node.Find(rowSelector)) {
                HtmlNodes cells = row.Find("td");
                // Rows holding only th cells have no td and are left out, so index 0 of the result
                // is the first data row.
                if (cells.Count > 0) {
                    rows.Add(cells);
                }
            }
            return rows;
        }

        private static DateTime ParseDate(string text) {
            // ParseExact requires a two-digit month and day and a four-digit year; text such as a
            // single-digit month makes it throw FormatException.
            return DateTime.ParseExact(text, "MM/dd/yyyy", CultureInfo.InvariantCulture);
        }
    }
}
