/*
 * Turns a parent portal's pages into the app's students, grades, attendance and assignments,
 * fetching them through GradeAPIBase's session helpers and querying the HTML with CSS-style
 * selectors. Sign-in clears cookies and posts the form; later reads hand the wanted student to
 * RequestSignedInPageAsync. Grade and attendance tables are read in two stages: heading rows build
 * a list of column kinds, then each data row's cells are switched on the kind at the same index.
 * Assignment lists are derived by reading the grade table again and opening each grade's link.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmeza.WebParsing;
using HtmlAgilityPack;

namespace Telranix.Grades.GradeSpeed
{
    /// <summary>
    /// GradeSpeed parent portal: a sign-in form, a student drop-down posted back to switch child,
    /// a grade table whose grade links open the assignments of one course cycle, and an attendance
    /// table. Recent and upcoming assignments come from the assignment pages.
    /// </summary>
    public class GradeSpeedAPI : GradeAPIBase
    {
        private const string GradesPage = "ParentStudentGrades.aspx";
        private const string AttendancePage = "ParentStudentAttendance.aspx";
        /// <summary>
        /// The selector matches a select whose id ends in ddlStudents, so the container prefix
        /// ASP.NET adds to the id does not have to be known.
        /// </summary>
        private const string StudentDropDown = "select[id$=ddlStudents]";
        /// <summary>
        /// These two names both locate the sign-in form in GetLoginForm and tell GradeLoginForm
        /// where the username and password go.
        /// </summary>
        private const string UsernameField = "ctl00$txtUserName";
        private const string PasswordField = "ctl00$txtPassword";

        public GradeSpeedAPI()
        {
            ShowGrades = true;
            ShowAttendance = true;
            ShowRecentAssignments = true;
            AllowManageStudents = true;
        }

        public override string GetProductName(District district, DistrictUrl districtUrl)
        {
            return "GradeSpeed";
        }

        /// <summary>
        /// Returns true for this portal; GetAssignmentGradesAsync is the one read here that gives
        /// its CacheInfo a key and a 15-minute lifetime.
        /// </summary>
        protected override bool UseCache()
        {
            return true;
        }

        protected override string RelativeUrl(LoginCredentials credentials, string url)
        {
            return UrlUtilities.GetRelativeUrl(credentials.BaseUrl, url);
        }

        public override Task<LoginStatus> GetLoginStatusAsync(District district, DistrictUrl districtUrl)
        {
            return GetLoginStatusAsync(district, districtUrl, GetLoginForm);
        }

        /// <summary>
        /// Starts a new session, fills the sign-in form and follows the redirects; true only when
        /// the page reached is a signed-in one. An empty username sends nothing.
        /// </summary>
        public override async Task<bool> LoginAsync(LoginCredentials credentials)
        {
            // Cleared before any early return, so a refused or failed attempt never leaves an
            // earlier session reported as signed in.
            p_loggedIn = false;
            if (string.IsNullOrEmpty(credentials.Username))
            {
                return false;
            }

            // Cookies are dropped before the first request, so the sign-in form is fetched in a
            // new session rather than inside an old one.
            ClearCookies();
            HtmlResponse page = await GetHtmlAsync(credentials.BaseUrl);
            HtmlForm form = GetLoginForm(page);
            // A page without a form holding both field names cannot be signed in to, and the
            // method returns false without posting anything.
            if (form == null)
            {
                return false;
            }

            // The field names are set before SetCredentials, which is the step that is handed the
            // credentials.
            GradeLoginForm loginForm = new GradeLoginForm(page, form, credentials.DistrictUrl);
            loginForm.UsernameField = UsernameField;
            loginForm.PasswordField = PasswordField;
            loginForm.SubmitButtonField = "ctl00$btnLogOn";
            loginForm.SetCredentials(credentials);

            page = await GetFormAsync(form, credentials, null, new CacheInfo(), true);
            // Each RedirectUrl is fetched in turn until a response has none, so a chain of any
            // length ends on its final page, which is the one checked below.
            while (!string.IsNullOrEmpty(page.RedirectUrl))
            {
                page = await GetHtmlAsync(page.RedirectUrl, true, credentials, null, new CacheInfo(), true);
            }

            // p_loggedIn comes from IsLoggedIn on the final page only, whatever the responses
            // before it looked like.
            p_loggedIn = IsLoggedIn(credentials, page);
            return p_loggedIn;
        }

        private HtmlForm GetLoginForm(Html page)
        {
            return page.Forms.FindForm(new string[] { UsernameField, PasswordField });
        }

        protected override bool IsLoggedIn(LoginCredentials credentials, Html document)
        {
            return document.Find("a#lnkLogout").Count > 0;
        }

        public override async Task SignOutAsync(LoginCredentials credentials)
        {
            // The logout page is requested before the cookies are cleared, so that request still
            // carries the session it ends.
            await GetHtmlAsync(RelativeUrl(credentials, "Logout.aspx"));
            ClearCookies();
        }

        public override async Task<Students> GetStudentsAsync(LoginCredentials credentials)
        {
            HtmlResponse page = await RequestSignedInPageAsync(credentials, GradesPage, null, new CacheInfo());
            Students students = new Students(credentials);
            // Each option of the drop-down becomes a student: its text is the name, its value the
            // id, and its data-grade and data-school attributes the grade level and school.
            foreach (HtmlNode option in page.Find(StudentDropDown + " option"))
            {
                students.Add(option.TrimmedInnerText(), option.GetDecodedAttributeValue("value"), option.GetDecodedAttributeValue("data-grade"), option.GetDecodedAttributeValue("data-school"));
            }
            students.CurrentStudentId = GetSelectedStudentId(students, page);
            return students;
        }

        protected override string GetSelectedStudentId(Students students, Html page)
        {
            // Only an option carrying the selected attribute matches, so the id read is the one
            // the drop-down renders as chosen.
            return page.Find(StudentDropDown + " option[selected]").GetDecodedAttributeValue("value");
        }

        /// <summary>
        /// Posts the student drop-down of the grades page with the student chosen, as the page's
        /// own script would, and checks that the portal now shows that student.
        /// </summary>
        protected override async Task<bool> SetSelectedStudentAsync(LoginCredentials credentials, Student student)
        {
            HtmlResponse page = await RequestSignedInPageAsync(credentials, GradesPage, null, new CacheInfo());
            // The post identifies the drop-down by its name attribute, not its id, so the name is
            // read from the page rather than assumed.
            string dropDownName = page.Find(StudentDropDown).GetDecodedAttributeValue("name");
            SwitchStudentForm switchForm = new SwitchStudentForm(student.StudentId, dropDownName, page);
            // When SwitchStudentForm finds no form, nothing is posted and false is returned.
            if (switchForm.Form == null)
            {
                return false;
            }

            switchForm.Form.SetElementValue(dropDownName, student.StudentId);
            page = await RequestFormAsync(credentials, switchForm.Form, null, new CacheInfo(), true);
            // The returned page is read again; CurrentStudentId changes only when its selected
            // option is the wanted id, so a post the portal ignores leaves it as it was.
            bool selected = GetSelectedStudentId(student.Students, page) == student.StudentId;
            if (selected)
            {
                student.Students.CurrentStudentId = student.StudentId;
            }
            return selected;
        }

        /// <summary>
        /// Reads the grade table: the headings say which column is the teacher, course, period or
        /// which cycle, exam or semester; each grade keeps its link as ExternalId.
        /// </summary>
        public override async Task<Grades> GetGradesAsync(LoginCredentials credentials, Student student)
        {
            HtmlResponse page = await RequestSignedInPageAsync(credentials, GradesPage, student, new CacheInfo());
            Grades grades = new Grades(student);
            GradeCellDefinitions definitions = new GradeCellDefinitions();
            // Heading rows and data rows share one selector; a row with any th is treated as
            // headings and extends the column definitions instead of becoming a course.
            foreach (HtmlNode row in page.Find("table#tblGrades tr"))
            {
                HtmlNodes headings = row.Find("th");
                if (headings.Count > 0)
                {
                    foreach (HtmlNode heading in headings)
                    {
                        // Headings are added in order, so the n-th heading defines the n-th cell
                        // of each later data row; grades.Cycles is passed in along with the
                        // heading text.
                        definitions.Add(grades.Cycles, heading.TrimmedInnerText());
                    }
                    continue;
                }

                TempCourse course = new TempCourse();
                HtmlNodes cells = row.Find("td");
                for (int i = 0; i < cells.Count; i++)
                {
                    HtmlNode cell = cells[i];
                    switch (definitions.Definition(i))
                    {
                        case GradeCellDefinitionTypes.Teacher:
                            foreach (HtmlNode link in cell.Find("a"))
                            {
                                course.Teachers.AddUnique(new Teacher(link));
                            }
                            break;
                        case GradeCellDefinitionTypes.Course:
                            course.CourseName = cell.TrimmedInnerText();
                            break;
                        case GradeCellDefinitionTypes.Period:
                            course.Period = cell.TrimmedInnerText();
                            break;
                        case GradeCellDefinitionTypes.Cycle:
                        case GradeCellDefinitionTypes.Exam:
                        case GradeCellDefinitionTypes.Semester:
                            string grade = cell.TrimmedInnerText();
                            string href = cell.Find("a").GetDecodedAttributeValue("href");
                            // A cell is kept when it has text or a link: an empty cell with no
                            // link adds no grade, while a blank grade with a link still adds one
                            // whose ExternalId can open its assignments.
                            if (!string.IsNullOrEmpty(grade) || !string.IsNullOrEmpty(href))
                            {
                                // The column's Cycle, built from its heading, supplies the grade
                                // type, cycle number and semester number.
                                Cycle cycle = definitions[i].Cycle;
                                // Stored relative to BaseUrl; GetAssignmentGradesAsync later reads
                                // it back as a string and requests it.
                                object externalId = string.IsNullOrEmpty(href) ? null : RelativeUrl(credentials, href);
                                course.Grades.Add(grade, externalId, cycle.CycleGradeType, cycle.CycleNumber, cycle.SemesterNumber);
                            }
                            break;
                    }
                }
                grades.Add(course);
            }
            return grades;
        }

        /// <summary>
        /// Opens the grade's link: one block per category, each with its weight, assignments and
        /// average. The page is cached under the link's key.
        /// </summary>
        public override async Task<AssignmentCategories> GetAssignmentGradesAsync(LoginCredentials credentials, CycleGrade cycleGrade)
        {
            AssignmentCategories categories = new AssignmentCategories();
            // The as cast makes any ExternalId that is not a string count as no link, and such a
            // grade returns the empty list.
            string url = cycleGrade.ExternalId as string;
            if (string.IsNullOrEmpty(url))
            {
                return categories;
            }

            GradeLinkDetail detail = new GradeLinkDetail(url);
            // GradeLinkDetail's FileNameKey, derived from the link, names the cache entry, so each
            // grade link is cached under its own key.
            HtmlResponse page = await RequestSignedInPageAsync(credentials, url, cycleGrade.Student, new CacheInfo(detail.FileNameKey, TimeSpan.FromMinutes(15)));
            foreach (HtmlNode block in page.Find("div.AssignmentClass"))
            {
                AssignmentCategory category = new AssignmentCategory();
                category.Name = block.Find("h3.CategoryName").ImmediateText();
                category.Weight = block.Find("span.CategoryWeight").ImmediateText();
                category.Average = block.Find("span.CategoryAverage").ImmediateText();
                foreach (HtmlNode row in block.Find("table tr"))
                {
                    HtmlNodes cells = row.Find("td");
                    // Rows with fewer than five cells are skipped, which also drops heading rows
                    // since they have no td; the first five cells are name, date assigned, date
                    // due, grade and note, and any further cells are ignored.
                    if (cells.Count >= 5)
                    {
                        AssignmentGrade assignment = new AssignmentGrade();
                        assignment.AssignmentName = cells[0].TrimmedInnerText();
                        assignment.DateAssignedLabel = cells[1].TrimmedInnerText();
                        assignment.DateDueLabel = cells[2].TrimmedInnerText();
                        assignment.Grade = cells[3].TrimmedInnerText();
                        assignment.Note = cells[4].TrimmedInnerText();
                        category.Assignments.Add(assignment);
                    }
                }
                categories.Add(category);
            }
            return categories;
        }

        public override async Task<AttendanceEvents> GetAttendanceEventsAsync(LoginCredentials credentials, Student student)
        {
            HtmlResponse page = await RequestSignedInPageAsync(credentials, AttendancePage, student, new CacheInfo());
            AttendanceEvents events = new AttendanceEvents();
            AttendanceCellDefinitions definitions = new AttendanceCellDefinitions();
            SchoolYear schoolYear = new SchoolYear();
            foreach (HtmlNode row in page.Find("table#tblAttendance tr"))
            {
                HtmlNodes headings = row.Find("th");
                if (headings.Count > 0)
                {
                    foreach (HtmlNode heading in headings)
                    {
                        definitions.Add(heading.TrimmedInnerText());
                    }
                    continue;
                }

                AttendanceEvent attendanceEvent = new AttendanceEvent();
                HtmlNodes cells = row.Find("td");
                for (int i = 0; i < cells.Count; i++)
                {
                    string text = cells[i].TrimmedInnerText();
                    switch (definitions.Definition(i))
                    {
                        case AttendanceCellDefinitionTypes.Date:
                            MonthDay monthDay = new MonthDay(text);
                            attendanceEvent.EventDateDescription = text;
                            // EventDateDescription always keeps the raw text; EventDate is set
                            // only when the text parses as a month and day, and otherwise stays at
                            // its default.
                            if (monthDay.Valid)
                            {
                                attendanceEvent.EventDate = schoolYear.GetFullDate(monthDay);
                            }
                            break;
                        case AttendanceCellDefinitionTypes.Period:
                            attendanceEvent.Period = text;
                            break;
                        case AttendanceCellDefinitionTypes.Description:
                            attendanceEvent.Description = text;
                            break;
                    }
                }
                events.Add(attendanceEvent);
            }
            events.SortByDateAndPeriod();
            return events;
        }

        public override async Task<Assignments> GetRecentAssignmentsAsync(LoginCredentials credentials, Student student)
        {
            Assignments assignments = await GetAssignmentsAsync(credentials, student, false);
            assignments.SortDescending();
            return assignments;
        }

        public override async Task<Assignments> GetUpcomingAssignmentsAsync(LoginCredentials credentials, Student student)
        {
            Assignments assignments = await GetAssignmentsAsync(credentials, student, true);
            assignments.Sort();
            return assignments;
        }

        /// <summary>
        /// The portal has no assignment list of its own, so the assignments of every grade link
        /// are gathered: due on or before today is recent, due after today is upcoming.
        /// </summary>
        private async Task<Assignments> GetAssignmentsAsync(LoginCredentials credentials, Student student, bool upcoming)
        {
            Assignments assignments = new Assignments();
            SchoolYear schoolYear = new SchoolYear();
            // Every grade of every course goes through GetAssignmentGradesAsync; grades without a
            // string link return no categories and add nothing.
            Grades grades = await GetGradesAsync(credentials, student);
            foreach (Course course in grades.Courses)
            {
                foreach (CycleGrade cycleGrade in course.Grades)
                {
                    foreach (AssignmentCategory category in await GetAssignmentGradesAsync(credentials, cycleGrade))
                    {
                        foreach (AssignmentGrade grade in category.Assignments)
                        {
                            MonthDay due = new MonthDay(grade.DateDueLabel);
                            // A due label that does not parse drops the assignment from both
                            // lists; otherwise it is kept when being after today matches upcoming.
                            // Worked: due today with upcoming false gives false != false, which is
                            // false, so it is kept as recent.
                            if (!due.Valid || (schoolYear.GetFullDate(due) > DateTime.Today) != upcoming)
                            {
                                continue;
                            }

                            DateTime dueDate = schoolYear.GetFullDate(due);
                            Assignment assignment = new Assignment();
                            assignment.Name = grade.AssignmentName;
                            assignment.ClassName = course.CourseName;
                            assignment.Period = course.Period;
                            assignment.CategoryName = category.Name;
                            assignment.Cycle = cycleGrade.Cycle.ShortName;
                            assignment.DateAssignedLabel = grade.DateAssignedLabel;
                            // The label is rebuilt from the full date in the current culture's
                            // short form rather than copied from the page.
                            assignment.DueDateLabel = dueDate.ToShortDateString();
                            assignment.GradeReceived = grade.Grade;
                            assignment.Note = grade.Note;
                            // yyyyMMdd puts the year first and pads month and day to two digits,
                            // so comparing SortOrder strings orders assignments by due date.
                            assignment.SortOrder = dueDate.ToString("yyyyMMdd");
                            assignments.Add(assignment);
                        }
                    }
                }
            }
            return assignments;
        }
    }
}
