/*
 * Connects the grade app to one school portal by fetching its pages and reading fixed HTML tables
 * and forms into the app's students, grades, assignments and attendance types. LoginAsync clears
 * cookies, loads the base URL, fills the login form found by its login and password inputs, posts
 * it and follows one redirect, then keeps the result in p_loggedIn. The data methods request named
 * pages through RequestSignedInPageAsync and read cells by position within rows picked by table id
 * and row class. GetGradesAsync stores each grade's link as ExternalId, which
 * GetAssignmentGradesAsync later requests.
 */
using System;
using System.Collections.Generic;
using Galmeza.WebParsing;
using HtmlAgilityPack;
using System.Threading.Tasks;

namespace Telranix.Grades
{
    public class SkywardAPI : GradeAPIBase
    {
        /// <summary>
        /// Grades, attendance and recent assignments are switched on for this portal.
        /// </summary>
        public SkywardAPI()
        {
            ShowGrades = true;
            ShowAttendance = true;
            ShowRecentAssignments = true;
        }

        //  Overrides  -----------------------------------------------------------------------

        protected override string GetUserAgent()
        {
            return "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/49.0.2623.87 Safari/537.36";
        }

        /// <summary>
        /// Only parent logins with a URL are checked; any other login type returns not enabled with
        /// no messages and no retry.
        /// </summary>
        public override async Task<LoginStatus> GetLoginStatusAsync(District district, DistrictUrl districtUrl)
        {
            List<string> messages = new List<string>();
            bool enabled = false;
            bool allowRetry = false;

            string productName = GetProductName(district, districtUrl);
            string rawErrorMessage = null;

            try
            {
                if (districtUrl.LoginType == LoginTypes.Parent && !string.IsNullOrEmpty(districtUrl.Url))
                {
                    //  Get the login page
                    Html page = await GetHtmlAsync(districtUrl.Url);

                    // Blank username and password are passed because only the form's presence
                    // matters here.
                    HtmlForm form = GetLoginForm(page, districtUrl.LoginType, "", "", districtUrl.District.Id, "");

                    if (form != null)
                    {
                        enabled = true;
                        //  Success
                    }
                    else
                    {
                        // A reachable page without the form reports unavailable but, unlike a
                        // thrown exception, leaves retry off.
                        messages.Add(productName + " is currently unavailable.  Please try again later.");
                        rawErrorMessage = "Login form not found.";
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    rawErrorMessage = ex.Message;
                }
                // Any exception during the fetch or the form search reports unavailable and allows
                // a retry.
                messages.Add(productName + " is currently unavailable.  Please try again later.");
                allowRetry = true;
            }

            return new LoginStatus(enabled, messages, new List<School>(), productName, "Username", allowRetry, rawErrorMessage);
        }

        /// <summary>
        /// The logout page is requested before cookies are cleared, so that request still carries
        /// the session cookies.
        /// </summary>
        public async override Task SignOutAsync(LoginCredentials credentials)
        {
            string logoutUrl = UrlUtilities.GetRelativeUrl(credentials.BaseUrl, "Logout.aspx");
            await GetHtmlAsync(logoutUrl);

            ClearCookies();
        }

        public override string GetProductName(District district, DistrictUrl districtUrl)
        {
            return "Skyward FamilyAccess";
        }

        protected override bool UseCache()
        {
            return false;
        }

        /// <summary>
        /// Submits the login form and follows its redirect; signed in only when that page is a
        /// signed-in page. An empty username fails without any request.
        /// </summary>
        public override async Task<bool> LoginAsync(LoginCredentials credentials)
        {
            // Reset first, so a failed attempt, or one that throws, leaves the flag false.
            p_loggedIn = false;

            HtmlForm form = await GetLoginFormAsync(credentials);

            if (form != null)
            {
                HtmlResponse htmlResponse = await GetFormAsync(form, credentials, null, new CacheInfo(), true);

                // Only one redirect is followed; the landing page is checked even if it names
                // another redirect.
                if (!string.IsNullOrEmpty(htmlResponse.RedirectUrl))
                {
                    htmlResponse = await GetHtmlAsync(htmlResponse.RedirectUrl, true, credentials, null, new CacheInfo(), true);
                }

                p_loggedIn = IsLoggedIn(credentials, htmlResponse);
            }

            return p_loggedIn;
        }

        /// <summary>
        /// Signed-in pages carry the sign-out link in their header.
        /// </summary>
        protected override bool IsLoggedIn(LoginCredentials credentials, Html document)
        {
            // The search covers the whole document, not just the header.
            return document.Find("a#logout").Count > 0;
        }

        /// <summary>
        /// The selected option of the header's student drop-down.
        /// </summary>
        protected override string GetSelectedStudentId(Students students, Html page)
        {
            // Reads the value of the studentId field from a form on the page that holds that
            // field.
            return page.Forms.FindForm(new string[] { "studentId" }).GetElementValue("studentId");
        }

        /// <summary>
        /// Posts the header's student drop-down with the student chosen, then checks the page the
        /// portal comes back with.
        /// </summary>
        protected override async Task<bool> SetSelectedStudentAsync(LoginCredentials credentials, Student student)
        {
            // Home.aspx is loaded fresh so the drop-down form is posted with the page's current
            // field values.
            HtmlResponse page = await RequestSignedInPageAsync(credentials, "Home.aspx", null, new CacheInfo());

            HtmlForm form = page.Forms.FindForm(new string[] { "studentId" });
            form.SetElementValue("studentId", student.StudentId);

            HtmlResponse result = await RequestFormAsync(credentials, form, null, new CacheInfo(), true);

            // CurrentStudentId changes only when the page returned by the post shows the requested
            // student selected; otherwise it is left as it was.
            if (GetSelectedStudentId(student.Students, result) == student.StudentId)
            {
                student.Students.CurrentStudentId = student.StudentId;
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override string RelativeUrl(LoginCredentials credentials, string url)
        {
            return UrlUtilities.GetRelativeUrl(credentials.BaseUrl, url);
        }

        /// <summary>
        /// The students table of the home page: name, id, grade and school per row.
        /// </summary>
        public override async Task<Students> GetStudentsAsync(LoginCredentials credentials)
        {
            HtmlResponse page = await RequestSignedInPageAsync(credentials, "Home.aspx", null, new CacheInfo());
            Students students = new Students(credentials);

            // Rows are tr elements with class student inside the table whose id is students; cells
            // are read by position, so the column order is fixed.
            foreach (HtmlNode row in page.Find("table#students tr.student"))
            {
                HtmlNodes cells = row.Find("td");
                students.Add(cells[0].TrimmedInnerText(), cells[1].TrimmedInnerText(), cells[2].TrimmedInnerText(), cells[3].TrimmedInnerText());
            }

            // The current student comes from the same page, so no second request is made.
            students.CurrentStudentId = GetSelectedStudentId(students, page);
            return students;
        }

        /// <summary>
        /// The gradebook has a row per course: course, period, teacher link, then a cell per grade
        /// column named in the heading row. A grade links to its assignments page, which becomes
        /// the ExternalId.
        /// </summary>
        public override async Task<Grades> GetGradesAsync(LoginCredentials credentials, Student student)
        {
            HtmlResponse page = await RequestSignedInPageAsync(credentials, "Gradebook.aspx", student, new CacheInfo());
            Grades grades = new Grades(student);
            // The heading cells are indexed by the same position as each row's td cells, so
            // heading i names grade cell i.
            HtmlNodes headings = page.Find("table#grades th");

            foreach (HtmlNode row in page.Find("table#grades tr.course"))
            {
                HtmlNodes cells = row.Find("td");

                TempCourse tempCourse = new TempCourse();
                tempCourse.CourseName = cells[0].TrimmedInnerText();
                tempCourse.Period = cells[1].TrimmedInnerText();
                // The teacher is built from the first link in the third cell.
                tempCourse.Teachers.AddUnique(new Teacher(cells[2].Find("a")[0]));

                // Grade columns start at index 3, after course, period and teacher.
                for (int i = 3; i < cells.Count; i++)
                {
                    HtmlNodes links = cells[i].Find("a");
                    // A cell without a link gets a null ExternalId.
                    string externalId = links.Count > 0 ? links.GetDecodedAttributeValue("href") : null;

                    AddGrade(tempCourse, headings[i].TrimmedInnerText(), cells[i].TrimmedInnerText(), externalId);
                }

                grades.Add(tempCourse);
            }

            return grades;
        }

        /// <summary>
        /// The assignments page of one grade: a category row (name, weight, average) followed by
        /// its assignment rows (name, assigned, due, score, note).
        /// </summary>
        public override async Task<AssignmentCategories> GetAssignmentGradesAsync(LoginCredentials credentials, CycleGrade cycleGrade)
        {
            // ExternalId holds the href stored by GetGradesAsync for this grade.
            HtmlResponse page = await RequestSignedInPageAsync(credentials, (string)cycleGrade.ExternalId, cycleGrade.Student, new CacheInfo());
            AssignmentCategories categories = new AssignmentCategories();
            AssignmentCategory category = null;

            foreach (HtmlNode row in page.Find("table#categories tr"))
            {
                HtmlNodes cells = row.Find("td");

                // A row with class category opens a new category; every other row is an assignment
                // added to the latest category above it, so the table must start with a category
                // row or category is still null.
                if (row.HasCssClass("category"))
                {
                    category = new AssignmentCategory();
                    category.Name = cells[0].TrimmedInnerText();
                    category.Weight = cells[1].TrimmedInnerText();
                    category.Average = cells[2].TrimmedInnerText();
                    categories.Add(category);
                }
                else
                {
                    AssignmentGrade assignmentGrade = new AssignmentGrade();
                    assignmentGrade.AssignmentName = cells[0].TrimmedInnerText();
                    assignmentGrade.DateAssignedLabel = cells[1].TrimmedInnerText();
                    assignmentGrade.DateDueLabel = cells[2].TrimmedInnerText();
                    assignmentGrade.Grade = cells[3].TrimmedInnerText();
                    assignmentGrade.Note = cells[4].TrimmedInnerText();
                    category.Assignments.Add(assignmentGrade);
                }
            }

            return categories;
        }

        /// <summary>
        /// Attendance rows: date without a year, period, description, code, course and teacher.
        /// </summary>
        public override async Task<AttendanceEvents> GetAttendanceEventsAsync(LoginCredentials credentials, Student student)
        {
            HtmlResponse page = await RequestSignedInPageAsync(credentials, "Attendance.aspx", student, new CacheInfo());
            SchoolYear schoolYear = new SchoolYear();
            AttendanceEvents attendanceEvents = new AttendanceEvents();

            foreach (HtmlNode row in page.Find("table#attendance tr.event"))
            {
                HtmlNodes cells = row.Find("td");

                AttendanceEvent attendanceEvent = new AttendanceEvent();
                attendanceEvent.EventDateDescription = cells[0].TrimmedInnerText();
                // The cell text has no year; MonthDay parses the month and day and
                // SchoolYear.GetFullDate turns them into a full date.
                attendanceEvent.EventDate = schoolYear.GetFullDate(new MonthDay(attendanceEvent.EventDateDescription));
                attendanceEvent.Period = cells[1].TrimmedInnerText();
                attendanceEvent.Description = cells[2].TrimmedInnerText();
                attendanceEvent.Code = cells[3].TrimmedInnerText();
                attendanceEvent.Course = cells[4].TrimmedInnerText();
                attendanceEvent.TeacherName = new FullName(cells[5].TrimmedInnerText());
                attendanceEvents.Add(attendanceEvent);
            }

            // Rows are sorted only after all are read, so the table's own order does not matter.
            attendanceEvents.SortByDateAndPeriod();
            return attendanceEvents;
        }

        /// <summary>
        /// Assignments due on or before today, latest first.
        /// </summary>
        public override async Task<Assignments> GetRecentAssignmentsAsync(LoginCredentials credentials, Student student)
        {
            Assignments assignments = await GetAssignmentsAsync(credentials, student, false);
            assignments.SortDescending();
            return assignments;
        }

        /// <summary>
        /// Assignments due after today, soonest first.
        /// </summary>
        public override async Task<Assignments> GetUpcomingAssignmentsAsync(LoginCredentials credentials, Student student)
        {
            Assignments assignments = await GetAssignmentsAsync(credentials, student, true);
            assignments.Sort();
            return assignments;
        }

        /// <summary>
        /// The portal has no recent or upcoming page, so both come from the student's assignment
        /// list (class, category, name, assigned, due, score), split by due date.
        /// </summary>
        private async Task<Assignments> GetAssignmentsAsync(LoginCredentials credentials, Student student, bool upcoming)
        {
            HtmlResponse page = await RequestSignedInPageAsync(credentials, "Assignments.aspx", student, new CacheInfo());
            SchoolYear schoolYear = new SchoolYear();
            Assignments assignments = new Assignments();

            foreach (HtmlNode row in page.Find("table#assignments tr.assignment"))
            {
                HtmlNodes cells = row.Find("td");
                // The due date in the fifth cell decides which list a row joins, before any other
                // cell is read.
                DateTime dueDate = schoolYear.GetFullDate(new MonthDay(cells[4].TrimmedInnerText()));

                // A row joins the upcoming list when due after today and the recent list
                // otherwise, so a row due today counts as recent and each row lands in exactly one
                // of the two.
                if ((dueDate > DateTime.Today) == upcoming)
                {
                    Assignment assignment = new Assignment();
                    assignment.ClassName = cells[0].TrimmedInnerText();
                    assignment.CategoryName = cells[1].TrimmedInnerText();
                    assignment.Name = cells[2].TrimmedInnerText();
                    assignment.DateAssignedLabel = cells[3].TrimmedInnerText();
                    // The full date, so the label parses back to the same day.
                    assignment.DueDateLabel = dueDate.ToShortDateString();
                    assignment.GradeReceived = cells[5].TrimmedInnerText();
                    // Year, month and day with zero padding, so comparing these strings orders
                    // assignments by due date.
                    assignment.SortOrder = dueDate.ToString("yyyyMMdd");
                    assignments.Add(assignment);
                }
            }

            return assignments;
        }

        /// <summary>
        /// Grade columns are C1-C6 grading periods, three to a semester, E1/E2 semester exams and
        /// S1/S2 semester averages.
        /// </summary>
        private void AddGrade(TempCourse tempCourse, string heading, string gradeValue, string externalId)
        {
            // Every heading from the fourth column on must be one letter followed by an integer,
            // or int.Parse throws; headings starting with any letter other than C, E or S are
            // skipped.
            int number = int.Parse(heading.Substring(1));

            switch (heading[0])
            {
                case 'C':
                    // The semester of a cycle is (number + 2) / 3 in integer division: C1 to C3
                    // give 1 and C4 to C6 give 2, for example C4 gives 6 / 3 = 2.
                    tempCourse.Grades.Add(gradeValue, externalId, CycleGradeTypes.Cycle, number, (number + 2) / 3);
                    break;
                case 'E':
                    // Exams and semester averages carry no cycle number, so it is 0.
                    tempCourse.Grades.Add(gradeValue, externalId, CycleGradeTypes.SemesterExam, 0, number);
                    break;
                case 'S':
                    tempCourse.Grades.Add(gradeValue, externalId, CycleGradeTypes.Semester, 0, number);
                    break;
            }
        }

        private HtmlForm GetLoginForm(Html html, LoginTypes loginType, string username, string password, string districtId, string schoolId)
        {
            string[] loginFormId = null;
            string loginInputName = "";
            string passwordInputName = "";

            //  Parent Login
            if (loginType == LoginTypes.Parent)
            {
                loginInputName = "login";
                passwordInputName = "password";

                loginFormId = new string[] { loginInputName, passwordInputName };
            }

            // For any type other than Parent the id list stays null and the field names stay
            // empty.
            HtmlForm htmlForm = html.Forms.FindForm(loginFormId);

            if (htmlForm != null)
            {
                htmlForm.ActivateSubmitButtons();
                htmlForm.SetElementValue(loginInputName, username);
                htmlForm.SetElementValue(passwordInputName, password);

                // Prints the form's name, action, method and inputs to the console, showing the
                // password input's value as asterisks.
                System.Console.WriteLine("Name = " + htmlForm.Name);
                System.Console.WriteLine("Action = " + htmlForm.Action);
                System.Console.WriteLine("Method = " + htmlForm.Method);

                foreach (HtmlInput input in htmlForm.InputElements)
                {
                    System.Console.WriteLine("   " + input.Name + " = " + (input.Name == passwordInputName ? "****" : input.Value));
                }

                return htmlForm;
            }
            else
            {
                return null;
            }
        }

        private async Task<HtmlForm> GetLoginFormAsync(LoginCredentials credentials)
        {
            // Cookies are cleared before the login page is fetched, so the attempt starts without
            // an earlier session.
            ClearCookies();

            // An empty username returns null without any request, which LoginAsync treats as a
            // failed login.
            if (!string.IsNullOrEmpty(credentials.Username))
            {
                Html html = await GetHtmlAsync(credentials.BaseUrl);

                if (html != null)
                {
                    return GetLoginForm(html, credentials.DistrictUrl.LoginType, credentials.Username, credentials.Password, credentials.District.Id, credentials.SchoolId);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
