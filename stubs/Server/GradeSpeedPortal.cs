// Stand-in for a district's GradeSpeed parent portal (the real one cannot be reached here): an
// ASP.NET-style site under /gradespeed/ whose pages are generated from the district's accounts in
// data.json. It keeps a session cookie, answers the student drop-down postback, and renders the
// grade table, the assignment detail of a grade link and the attendance table in the shape that
// GradeSpeedAPI and the GradeSpeed helpers read.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static StandIn.Server.Portal;

namespace StandIn.Server
{
    /// <summary>
    /// Serves a sign-in form and session-gated grade, assignment-detail and attendance pages under
    /// /gradespeed/, rendered from the portal's accounts. A postback here needs only a __VIEWSTATE
    /// field to be present, and the value this stub writes is the base64 of a plain string. ASP.NET
    /// Web Forms instead writes a serialized view state and checks it on postback, so it would
    /// reject a forged or altered value that this stub accepts.
    /// </summary>
    public static class GradeSpeedPortal
    {
        private const string StudentDropDown = "ctl00$ddlStudents";
        private const string GradesPage = "ParentStudentGrades.aspx";
        private const string AttendancePage = "ParentStudentAttendance.aspx";
        private static readonly string[] Columns = { "C1", "C2", "C3", "E1", "S1", "C4", "C5", "C6", "E2", "S2" };

        public static void Map(WebApplication app, Portal portal)
        {
            app.MapGet("/gradespeed/", (HttpContext http) => LoginPage(http, portal, null));
            app.MapGet("/gradespeed/Default.aspx", (HttpContext http) => LoginPage(http, portal, null));
            app.MapPost("/gradespeed/Default.aspx", (HttpContext http) =>
            {
                var form = http.Request.Form;
                if (!form.ContainsKey("__VIEWSTATE"))
                    return Results.BadRequest("Invalid postback.");
                var account = portal.Authenticate(form["ctl00$txtUserName"], form["ctl00$txtPassword"]);
                if (account == null)
                    return LoginPage(http, portal, "Invalid username or password.");
                portal.SignIn(http, account);
                return Results.Redirect(GradesPage);
            });
            app.MapGet("/gradespeed/Logout.aspx", (HttpContext http) =>
            {
                portal.SignOut(http);
                return Results.Redirect("Default.aspx");
            });
            foreach (var page in new[] { GradesPage, AttendancePage })
            {
                app.MapMethods("/gradespeed/" + page, new[] { "GET", "POST" }, (HttpContext http) => DataPage(http, portal, page));
            }
        }

        private static IResult LoginPage(HttpContext http, Portal portal, string error)
        {
            if (error == null && portal.GetSession(http) != null)
                return Results.Redirect(GradesPage);

            var sb = new StringBuilder();
            sb.Append("<html><head><title>GradeSpeed</title></head><body>");
            sb.Append("<form name=\"aspnetForm\" method=\"post\" action=\"Default.aspx\" id=\"aspnetForm\">");
            Hidden(sb, "login");
            if (error != null)
                sb.Append("<span class=\"error\">").Append(Encode(error)).Append("</span>");
            sb.Append("<label for=\"txtUserName\">User name</label><input type=\"text\" name=\"ctl00$txtUserName\" id=\"txtUserName\" />");
            sb.Append("<label for=\"txtPassword\">Password</label><input type=\"password\" name=\"ctl00$txtPassword\" id=\"txtPassword\" />");
            sb.Append("<input type=\"submit\" name=\"ctl00$btnLogOn\" value=\"Log On\" />");
            sb.Append("</form></body></html>");
            return Results.Content(sb.ToString(), "text/html");
        }

        private static IResult DataPage(HttpContext http, Portal portal, string page)
        {
            var session = portal.GetSession(http);
            if (session == null)
                return Results.Redirect("Default.aspx");

            if (HttpMethods.IsPost(http.Request.Method))
            {
                var form = http.Request.Form;
                if (!form.ContainsKey("__VIEWSTATE"))
                    return Results.BadRequest("Invalid postback.");
                if (form["__EVENTTARGET"] == StudentDropDown)
                    session.Student = session.Account.Students.FirstOrDefault(s => s.Id == form[StudentDropDown]) ?? session.Student;
            }

            var sb = new StringBuilder();
            sb.Append("<html><head><title>GradeSpeed</title></head><body>");
            sb.Append("<form name=\"aspnetForm\" method=\"post\" action=\"").Append(page).Append("\" id=\"aspnetForm\">");
            Hidden(sb, session.Student.Id);
            sb.Append("<div id=\"header\"><a href=\"").Append(GradesPage).Append("\">Grades</a> <a href=\"").Append(AttendancePage)
              .Append("\">Attendance</a> <a id=\"lnkLogout\" href=\"Logout.aspx\">Log Out</a></div>");
            sb.Append("<select name=\"").Append(StudentDropDown).Append("\" id=\"ctl00_ddlStudents\" onchange=\"javascript:setTimeout('__doPostBack(\\'")
              .Append(StudentDropDown).Append("\\',\\'\\')', 0)\">");
            foreach (var s in session.Account.Students)
            {
                sb.Append("<option value=\"").Append(Encode(s.Id)).Append('"').Append(s == session.Student ? " selected=\"selected\"" : "")
                  .Append(" data-grade=\"").Append(Encode(s.Grade)).Append("\" data-school=\"").Append(Encode(s.School)).Append("\">")
                  .Append(Encode(s.Name)).Append("</option>");
            }
            sb.Append("</select>");

            string data = http.Request.Query["data"];
            if (page == AttendancePage)
                AttendanceTable(sb, session.Student);
            else if (!string.IsNullOrEmpty(data))
                AssignmentDetail(sb, portal, session.Student, data);
            else
                GradeTable(sb, portal, session.Student);

            sb.Append("</form></body></html>");
            return Results.Content(sb.ToString(), "text/html");
        }

        private static void Hidden(StringBuilder sb, string state)
        {
            sb.Append("<input type=\"hidden\" name=\"__VIEWSTATE\" id=\"__VIEWSTATE\" value=\"")
              .Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(state))).Append("\" />");
            sb.Append("<input type=\"hidden\" name=\"__EVENTTARGET\" id=\"__EVENTTARGET\" value=\"\" />");
            sb.Append("<input type=\"hidden\" name=\"__EVENTARGUMENT\" id=\"__EVENTARGUMENT\" value=\"\" />");
        }

        private static string Heading(string column)
        {
            var number = column.Substring(1);
            switch (column[0])
            {
                case 'C': return "Cycle " + number;
                case 'E': return "Exam " + number;
                default: return "Sem " + number;
            }
        }

        private static void GradeTable(StringBuilder sb, Portal portal, PortalStudent student)
        {
            var columns = Columns.Where(c => student.Courses.Any(course => course.Grades.ContainsKey(c))).ToList();
            sb.Append("<table id=\"tblGrades\" class=\"DataTable\"><tr><th>Teacher</th><th>Course</th><th>Period</th>");
            foreach (var column in columns)
                sb.Append("<th>").Append(Heading(column)).Append("</th>");
            sb.Append("</tr>");
            foreach (var course in student.Courses)
            {
                sb.Append("<tr><td><a href=\"mailto:").Append(Encode(course.Teacher.Email)).Append("\">").Append(Encode(course.Teacher.Name)).Append("</a></td>");
                sb.Append("<td>").Append(Encode(course.Name)).Append("</td><td>").Append(Encode(course.Period)).Append("</td>");
                foreach (var column in columns)
                {
                    course.Grades.TryGetValue(column, out var grade);
                    sb.Append("<td>");
                    if (!string.IsNullOrEmpty(grade) || course.Assignments.Any(a => a.Cycle == column))
                    {
                        var key = string.Join("|", column, student.Id, course.Teacher.Id, course.Id, course.Section, (string)portal.District["id"], student.School);
                        var data = Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(key)));
                        sb.Append("<a href=\"").Append(GradesPage).Append("?data=").Append(data).Append("\">").Append(Encode(grade)).Append("</a>");
                    }
                    sb.Append("</td>");
                }
                sb.Append("</tr>");
            }
            sb.Append("</table>");
        }

        private static void AssignmentDetail(StringBuilder sb, Portal portal, PortalStudent student, string data)
        {
            var key = Encoding.UTF8.GetString(Convert.FromBase64String(data)).Split('|');
            var course = student.Id == key[1] ? student.Courses.FirstOrDefault(c => c.Id == key[3] && c.Section == key[4]) : null;
            if (course == null)
            {
                sb.Append("<span class=\"error\">No grades found.</span>");
                return;
            }

            sb.Append("<h2 class=\"CourseName\">").Append(Encode(course.Name)).Append(" - ").Append(Heading(key[0])).Append("</h2>");
            foreach (var category in course.Categories)
            {
                var assignments = course.Assignments.Where(a => a.Cycle == key[0] && a.Category == category.Name).ToList();
                if (assignments.Count == 0)
                    continue;
                var scores = assignments.Where(a => double.TryParse(a.Score, NumberStyles.Float, CultureInfo.InvariantCulture, out _)).Select(a => double.Parse(a.Score, CultureInfo.InvariantCulture)).ToList();
                sb.Append("<div class=\"AssignmentClass\"><h3 class=\"CategoryName\">").Append(Encode(category.Name)).Append("</h3>");
                sb.Append("<span class=\"CategoryWeight\">").Append(Encode(category.Weight)).Append("</span>");
                sb.Append("<table class=\"DataTable\"><tr><th>Assignment</th><th>Date Assigned</th><th>Date Due</th><th>Score</th><th>Note</th></tr>");
                foreach (var a in assignments)
                {
                    sb.Append("<tr><td>").Append(Encode(a.Name)).Append("</td><td>").Append(ShortDate(a.Assigned)).Append("</td><td>").Append(ShortDate(a.Due))
                      .Append("</td><td>").Append(Encode(a.Score)).Append("</td><td>").Append(Encode(a.Note)).Append("</td></tr>");
                }
                sb.Append("</table><span class=\"CategoryAverage\">")
                  .Append(scores.Count > 0 ? scores.Average().ToString("0.00", CultureInfo.InvariantCulture) : "").Append("</span></div>");
            }
        }

        private static void AttendanceTable(StringBuilder sb, PortalStudent student)
        {
            sb.Append("<table id=\"tblAttendance\" class=\"DataTable\"><tr><th>Date</th><th>Class Period</th><th>Description</th></tr>");
            foreach (var e in student.Attendance)
            {
                sb.Append("<tr><td>").Append(ShortDate(e.Date)).Append("</td><td>").Append(Encode(e.Period)).Append("</td><td>")
                  .Append(Encode(e.Description)).Append("</td></tr>");
            }
            sb.Append("</table>");
        }

        /// <summary>A year-less date such as "Dec 5", as the portal shows dates.</summary>
        private static string ShortDate(int offset)
        {
            return Day(offset).ToString("MMM d", CultureInfo.InvariantCulture);
        }
    }
}
