// Stand-in for a district's txConnect parent portal (the real one is not reachable here), under
// /txconnect/. Every page is generated from the accounts of data.json's "cedarhills" district.
//   GET  /txconnect/             login form (__VIEWSTATE, __EVENTTARGET, __EVENTARGUMENT, username,
//                                password, Log In button)
//   POST /txconnect/             signs in on a session cookie and redirects to Main.aspx, or shows
//                                the login form again with a message
//   GET  /txconnect/Main.aspx    the signed-in page on its Grades tab, at the student's latest
//                                semester with grades
//   POST /txconnect/Main.aspx    an ASP.NET postback: __EVENTTARGET names the tab, the student link,
//                                the semester dropdown or the grade table (whose __EVENTARGUMENT
//                                names a course and grade column); __VIEWSTATE carries the tab and
//                                semester shown, and the answer is the page the postback selects
//   GET  /txconnect/Logout.aspx  ends the session and redirects to the login form
// Signed-in pages hold the student selection (td#student_selection), the tab bar (td.tab_titles)
// and the tab's content; without a session they redirect to the login form.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public static class TxConnectPortal
    {
        private const string Root = "/txconnect/";
        private const string SemesterField = "ctl00$Main$ddlSemester";
        private const string GradeTable = "ctl00$Main$gvGrades";
        private static readonly string[] TabNames = { "Grades", "Assignments", "Attendance" };

        public static void Map(WebApplication app, Portal portal)
        {
            app.MapGet(Root, () => Html(LoginPage("")));
            app.MapPost(Root, async (HttpContext http) =>
            {
                var form = await http.Request.ReadFormAsync();
                var account = portal.Authenticate(form["ctl00$Main$txtUsername"], form["ctl00$Main$txtPassword"]);
                if (account == null)
                    return Html(LoginPage("Invalid username or password."));
                portal.SignIn(http, account);
                return Results.Redirect(Root + "Main.aspx");
            });
            app.MapGet(Root + "Main.aspx", (HttpContext http) =>
            {
                var session = portal.GetSession(http);
                return session == null ? Results.Redirect(Root) : Html(MainPage(session, "Grades", 0, null));
            });
            app.MapPost(Root + "Main.aspx", async (HttpContext http) =>
            {
                var session = portal.GetSession(http);
                if (session == null)
                    return Results.Redirect(Root);
                var form = await http.Request.ReadFormAsync();
                // The view state here is just the Base64 of the UTF-8 text "tab|semester", such as
                // "Grades|2", that MainPage writes. In ASP.NET Web Forms the __VIEWSTATE field
                // instead holds serialized control state, which is normally MAC-protected and
                // checked on postback.
                var state = Encoding.UTF8.GetString(Convert.FromBase64String(form["__VIEWSTATE"])).Split('|');
                var tab = state[0];
                var semester = int.Parse(state[1]);
                string target = form["__EVENTTARGET"], argument = form["__EVENTARGUMENT"];
                string content = null;
                if (target.StartsWith("ctl00$Tabs$lnk"))
                    tab = target.Substring("ctl00$Tabs$lnk".Length);
                else if (target.EndsWith("$lnkStudent"))
                {
                    string id = form[target.Replace("$lnkStudent", "$hidStudentId")];
                    session.Student = session.Account.Students.FirstOrDefault(s => s.Id == id) ?? session.Student;
                    semester = 0;
                }
                else if (target == SemesterField)
                    semester = int.Parse(form[SemesterField]);
                else if (target == GradeTable)
                    content = CourseAssignments(session.Student, argument.Split('$'));
                return Html(MainPage(session, tab, semester, content));
            });
            app.MapGet(Root + "Logout.aspx", (HttpContext http) =>
            {
                portal.SignOut(http);
                return Results.Redirect(Root);
            });
        }

        private static IResult Html(string body)
        {
            return Results.Content("<html><head><title>txConnect</title></head><body>" + body + "</body></html>", "text/html");
        }

        private static string Form(string action, string viewState, string content)
        {
            return $"<form name=\"aspnetForm\" method=\"post\" action=\"{action}\" id=\"aspnetForm\">" +
                "<input type=\"hidden\" name=\"__EVENTTARGET\" id=\"__EVENTTARGET\" value=\"\" />" +
                "<input type=\"hidden\" name=\"__EVENTARGUMENT\" id=\"__EVENTARGUMENT\" value=\"\" />" +
                $"<input type=\"hidden\" name=\"__VIEWSTATE\" id=\"__VIEWSTATE\" value=\"{viewState}\" />" +
                content + "</form>";
        }

        private static string PostBack(string target, string argument)
        {
            return Portal.Encode($"javascript:__doPostBack('{target}','{argument}')");
        }

        private static string LoginPage(string message)
        {
            return Form("./", "login", $"<p class=\"error\">{Portal.Encode(message)}</p>" +
                "<label for=\"ctl00_Main_txtUsername\">Username</label><input type=\"text\" name=\"ctl00$Main$txtUsername\" id=\"ctl00_Main_txtUsername\" />" +
                "<label for=\"ctl00_Main_txtPassword\">Password</label><input type=\"password\" name=\"ctl00$Main$txtPassword\" id=\"ctl00_Main_txtPassword\" />" +
                "<input type=\"submit\" name=\"ctl00$Main$btnLogin\" value=\"Log In\" id=\"ctl00_Main_btnLogin\" />");
        }

        /// <summary>
        /// The signed-in page: student cells (a link for each student not shown, with a divider cell
        /// holding the id), the tab bar and the tab's content. Semester 0 means the student's latest.
        /// </summary>
        private static string MainPage(PortalSession session, string tab, int semester, string content)
        {
            var student = session.Student;
            if (semester == 0)
                semester = Columns(2).Any(k => student.Courses.Any(c => Grade(c, k) != "")) ? 2 : 1;
            var html = new StringBuilder("<table id=\"layout\"><tr><td id=\"student_selection\"><table><tr>");
            for (int i = 0; i < session.Account.Students.Count; i++)
            {
                var s = session.Account.Students[i];
                var prefix = $"ctl00$Students$ctl{i + 1:00}$";
                var name = s == student ? Portal.Encode(s.Name) : $"<a href=\"{PostBack(prefix + "lnkStudent", "")}\">{Portal.Encode(s.Name)}</a>";
                html.Append($"<td class=\"student_name\"><div id=\"ctl00_Students_ctl{i + 1:00}_pnlStudent\"><p>{name}</p>")
                    .Append($"<p>Grade <span class=\"grade_level\">{Portal.Encode(s.Grade)}</span>, <span class=\"school_name\">{Portal.Encode(s.School)}</span></p></div></td>")
                    .Append($"<td class=\"divider\"><input type=\"hidden\" name=\"{prefix}hidStudentId\" value=\"{Portal.Encode(s.Id)}\" /></td>");
            }
            html.Append("</tr></table></td></tr><tr><td class=\"tab_titles\"><table><tr>");
            foreach (var name in TabNames)
                html.Append($"<td class=\"{(name == tab ? "active_tab" : "tab")}\"><a id=\"ctl00_Tabs_lnk{name}\" href=\"{PostBack("ctl00$Tabs$lnk" + name, "")}\">{name}</a></td>");
            html.Append("</tr></table></td></tr><tr><td id=\"tab_content\">");
            html.Append(content ?? (tab == "Assignments" ? AssignmentsTab(student) : tab == "Attendance" ? AttendanceTab(student) : GradesTab(student, semester)));
            html.Append("</td></tr></table><a href=\"Logout.aspx\">Log Out</a>");
            var viewState = Convert.ToBase64String(Encoding.UTF8.GetBytes(tab + "|" + semester));
            return Form("Main.aspx", viewState, html.ToString());
        }

        /// <summary>The grade columns of a semester: its three cycles, its exam and its average.</summary>
        private static string[] Columns(int semester)
        {
            return new[] { $"C{3 * semester - 2}", $"C{3 * semester - 1}", $"C{3 * semester}", $"E{semester}", $"S{semester}" };
        }

        private static string Grade(PortalCourse course, string column)
        {
            return course.Grades.TryGetValue(column, out var grade) ? grade ?? "" : "";
        }

        private static string Date(int offset)
        {
            return Portal.Day(offset).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
        }

        private static string Row(string tag, params string[] cells)
        {
            return "<tr>" + string.Concat(cells.Select(c => $"<{tag}>{c}</{tag}>")) + "</tr>";
        }

        private static string GradesTab(PortalStudent student, int semester)
        {
            var html = new StringBuilder($"<select name=\"{SemesterField}\" id=\"ctl00_Main_ddlSemester\" onchange=\"{PostBack(SemesterField, "")}\">");
            foreach (var s in new[] { 1, 2 })
                html.Append($"<option value=\"{s}\"{(s == semester ? " selected=\"selected\"" : "")}>{(s == 1 ? "Fall" : "Spring")} Semester</option>");
            html.Append("</select><table id=\"ctl00_Main_gvGrades\">")
                .Append(Row("th", new[] { "Course", "Period", "Teacher" }.Concat(Columns(semester)).ToArray()));
            foreach (var c in student.Courses)
            {
                var teacher = $"<a href=\"mailto:{Portal.Encode(c.Teacher.Email)}\">{Portal.Encode(c.Teacher.Name)}</a>";
                var grades = Columns(semester).Select(k => Grade(c, k) == "" ? "" :
                    $"<a href=\"{PostBack(GradeTable, $"Assignments${c.Id}-{c.Section}${k}")}\">{Portal.Encode(Grade(c, k))}</a>");
                html.Append(Row("td", new[] { Portal.Encode(c.Name), Portal.Encode(c.Period), teacher }.Concat(grades).ToArray()));
            }
            return html.Append("</table>").ToString();
        }

        /// <summary>
        /// The assignments of one course and grade column, by category, with each category's
        /// average of its numeric scores. The argument is "Assignments$course-section$column".
        /// </summary>
        private static string CourseAssignments(PortalStudent student, string[] argument)
        {
            var course = student.Courses.First(c => c.Id + "-" + c.Section == argument[1]);
            var html = new StringBuilder($"<h2 id=\"ctl00_Main_lblCourse\">{Portal.Encode(course.Name)} ({argument[2]})</h2>");
            foreach (var category in course.Categories)
            {
                var assignments = course.Assignments.Where(a => a.Cycle == argument[2] && a.Category == category.Name).ToList();
                var scores = assignments.Select(a => double.TryParse(a.Score, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : (double?)null).Where(v => v != null).ToList();
                var average = scores.Count > 0 ? Math.Round(scores.Average().Value, 2).ToString(CultureInfo.InvariantCulture) : "";
                html.Append($"<div class=\"category\"><h3>{Portal.Encode(category.Name)}</h3>")
                    .Append($"<span class=\"weight\">{Portal.Encode(category.Weight)}</span><span class=\"average\">{average}</span><table>")
                    .Append(Row("th", "Assignment", "Assigned", "Due", "Score", "Note"));
                foreach (var a in assignments)
                    html.Append(Row("td", Portal.Encode(a.Name), Date(a.Assigned), Date(a.Due), Portal.Encode(a.Score), Portal.Encode(a.Note)));
                html.Append("</table></div>");
            }
            return html.ToString();
        }

        private static string AssignmentsTab(PortalStudent student)
        {
            var html = new StringBuilder("<table id=\"ctl00_Main_gvAssignments\">")
                .Append(Row("th", "Course", "Assignment", "Category", "Assigned", "Due", "Score", "Note"));
            foreach (var (c, a) in student.Courses.SelectMany(c => c.Assignments.Select(a => (c, a))).OrderBy(p => p.a.Due))
                html.Append(Row("td", Portal.Encode(c.Name), Portal.Encode(a.Name), Portal.Encode(a.Category), Date(a.Assigned), Date(a.Due), Portal.Encode(a.Score), Portal.Encode(a.Note)));
            return html.Append("</table>").ToString();
        }

        private static string AttendanceTab(PortalStudent student)
        {
            var html = new StringBuilder("<table id=\"ctl00_Main_gvAttendance\">")
                .Append(Row("th", "Date", "Period", "Course", "Teacher", "Code", "Description"));
            foreach (var e in student.Attendance.OrderBy(e => e.Date))
            {
                var teacher = student.Courses.FirstOrDefault(c => c.Name == e.Course)?.Teacher?.Name;
                html.Append(Row("td", Date(e.Date), Portal.Encode(e.Period), Portal.Encode(e.Course), Portal.Encode(teacher), Portal.Encode(e.Code), Portal.Encode(e.Description)));
            }
            return html.Append("</table>").ToString();
        }
    }
}
