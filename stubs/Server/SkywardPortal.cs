// Stand-in for a district's Skyward FamilyAccess portal (the real one is not reachable here), served
// under /skyward/ for the data.json district whose url is "skyward/". Every page is generated from
// that district's accounts: the login page (a form with inputs login and password, posted to
// Login.aspx) and, once signed in, pages with a header holding the student drop-down (posted to
// SelectStudent.aspx) and the Logout.aspx link: Home.aspx (the students), Gradebook.aspx,
// GradeDetails.aspx (the assignments of one grade), Assignments.aspx and Attendance.aspx.
// Dates are shown without a year ("Dec 7"), as the portal does. Signed-out requests for signed-in
// pages are sent back to the login page.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace StandIn.Server
{
    public static class SkywardPortal
    {
        private const string LoginUrl = "/skyward/";

        /// <summary>Grade columns in the order the gradebook shows them.</summary>
        private static readonly string[] Columns = { "C1", "C2", "C3", "E1", "S1", "C4", "C5", "C6", "E2", "S2" };

        public static void Map(WebApplication app, Portal portal)
        {
            var sky = app.MapGroup("/skyward");

            sky.MapGet("/", () => LoginPage(""));

            sky.MapPost("/Login.aspx", async (HttpContext http) =>
            {
                var form = await http.Request.ReadFormAsync();
                var account = portal.Authenticate(form["login"], form["password"]);
                if (account == null)
                    return LoginPage("Invalid login ID or password.");
                portal.SignIn(http, account);
                return Results.Redirect("/skyward/Home.aspx");
            });

            sky.MapGet("/Logout.aspx", (HttpContext http) =>
            {
                portal.SignOut(http);
                return Results.Redirect(LoginUrl);
            });

            sky.MapPost("/SelectStudent.aspx", async (HttpContext http) =>
            {
                var session = portal.GetSession(http);
                if (session == null)
                    return Results.Redirect(LoginUrl);
                var form = await http.Request.ReadFormAsync();
                session.Student = session.Account.Students.FirstOrDefault(s => s.Id == form["studentId"]) ?? session.Student;
                return Results.Redirect("/skyward/Home.aspx");
            });

            MapPage(sky, portal, "/Home.aspx", (session, query) =>
                Table("students", Heading("Student", "ID", "Grade", "School"),
                    session.Account.Students.Select(s => Row("student", s.Name, s.Id, s.Grade, s.School))));

            MapPage(sky, portal, "/Gradebook.aspx", (session, query) =>
            {
                var student = session.Student;
                var columns = Columns.Where(c => student.Courses.Any(course => course.Grades.ContainsKey(c))).ToList();
                return Table("grades", Heading(new[] { "Course", "Period", "Teacher" }.Concat(columns).ToArray()),
                    student.Courses.Select(course => "<tr class=\"course\">" + Cell(course.Name) + Cell(course.Period) +
                        $"<td><a href=\"mailto:{E(course.Teacher.Email)}\">{E(course.Teacher.Name)}</a></td>" +
                        string.Concat(columns.Select(c => GradeCell(course, c))) + "</tr>"));
            });

            MapPage(sky, portal, "/GradeDetails.aspx", (session, query) =>
            {
                var column = (string)query["column"];
                var rows = new List<string>();
                foreach (var course in session.Student.Courses.Where(c => c.Id == query["course"] && c.Section == query["section"]))
                {
                    foreach (var category in course.Categories)
                    {
                        var work = course.Assignments.Where(a => a.Cycle == column && a.Category == category.Name).ToList();
                        var scores = work.Select(a => double.TryParse(a.Score, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : (double?)null)
                            .Where(n => n != null).ToList();
                        var average = scores.Count > 0 ? Math.Round(scores.Average().Value).ToString(CultureInfo.InvariantCulture) : "";
                        rows.Add(Row("category", category.Name, category.Weight, average));
                        rows.AddRange(work.Select(a => Row("assignment", a.Name, Date(a.Assigned), Date(a.Due), a.Score, a.Note)));
                    }
                }
                return Table("categories", "", rows);
            });

            MapPage(sky, portal, "/Assignments.aspx", (session, query) =>
                Table("assignments", Heading("Class", "Category", "Assignment", "Assigned", "Due", "Score"),
                    session.Student.Courses.SelectMany(c => c.Assignments.Select(a =>
                        Row("assignment", c.Name, a.Category, a.Name, Date(a.Assigned), Date(a.Due), a.Score)))));

            MapPage(sky, portal, "/Attendance.aspx", (session, query) =>
                Table("attendance", Heading("Date", "Period", "Description", "Code", "Course", "Teacher"),
                    session.Student.Attendance.Select(e => Row("event", Date(e.Date), e.Period, e.Description, e.Code, e.Course,
                        session.Student.Courses.FirstOrDefault(c => c.Name == e.Course)?.Teacher?.Name))));
        }

        /// <summary>
        /// A signed-in page: the header for the session, then the body; without a session, the
        /// login page.
        /// </summary>
        private static void MapPage(RouteGroupBuilder sky, Portal portal, string path, Func<PortalSession, IQueryCollection, string> body)
        {
            sky.MapGet(path, (HttpContext http) =>
            {
                var session = portal.GetSession(http);
                if (session == null)
                    return Results.Redirect(LoginUrl);
                return Page(Header(session) + body(session, http.Request.Query));
            });
        }

        private static string Header(PortalSession session)
        {
            var options = string.Concat(session.Account.Students.Select(s =>
                $"<option value=\"{E(s.Id)}\"{(s == session.Student ? " selected=\"selected\"" : "")}>{E(s.Name)}</option>"));
            return "<div id=\"header\"><form id=\"studentSelect\" method=\"post\" action=\"SelectStudent.aspx\">" +
                $"<select name=\"studentId\">{options}</select><input type=\"submit\" value=\"Go\"></form>" +
                "<a href=\"Home.aspx\">Home</a> <a href=\"Gradebook.aspx\">Gradebook</a> <a href=\"Assignments.aspx\">Assignments</a> " +
                "<a href=\"Attendance.aspx\">Attendance</a> <a id=\"logout\" href=\"Logout.aspx\">Sign out</a></div>";
        }

        private static IResult LoginPage(string error)
        {
            return Page("<form name=\"loginForm\" method=\"post\" action=\"Login.aspx\">" +
                (error == "" ? "" : $"<p class=\"error\">{E(error)}</p>") +
                "<label for=\"login\">Login ID</label><input type=\"text\" id=\"login\" name=\"login\">" +
                "<label for=\"password\">Password</label><input type=\"password\" id=\"password\" name=\"password\">" +
                "<input type=\"submit\" name=\"bLogin\" value=\"Sign In\"></form>");
        }

        /// <summary>A grade links to its assignments; an empty grade is an empty cell.</summary>
        private static string GradeCell(PortalCourse course, string column)
        {
            if (!course.Grades.TryGetValue(column, out var grade) || string.IsNullOrEmpty(grade))
                return "<td></td>";
            var url = $"GradeDetails.aspx?course={Uri.EscapeDataString(course.Id)}&section={Uri.EscapeDataString(course.Section)}&column={column}";
            return $"<td><a href=\"{E(url)}\">{E(grade)}</a></td>";
        }

        private static IResult Page(string body)
        {
            return Results.Content("<!DOCTYPE html><html><head><title>Skyward Family Access</title></head><body>" + body + "</body></html>", "text/html");
        }

        private static string Table(string id, string heading, IEnumerable<string> rows)
        {
            return $"<table id=\"{id}\">{heading}{string.Concat(rows)}</table>";
        }

        private static string Heading(params string[] names)
        {
            return "<tr>" + string.Concat(names.Select(n => $"<th>{E(n)}</th>")) + "</tr>";
        }

        private static string Row(string rowClass, params string[] cells)
        {
            return $"<tr class=\"{rowClass}\">" + string.Concat(cells.Select(Cell)) + "</tr>";
        }

        private static string Cell(string text)
        {
            return $"<td>{E(text)}</td>";
        }

        private static string Date(int offset)
        {
            return Portal.Day(offset).ToString("MMM d", CultureInfo.InvariantCulture);
        }

        private static string E(string text)
        {
            return Portal.Encode(text);
        }
    }
}
