// Shared part of the grade portal stand-ins (GradeSpeed, txConnect, Skyward): the accounts of a
// district in data.json, read into plain classes, and the signed-in sessions kept by cookie.
// Dates in the data are whole days from today, so the pages always show recent and upcoming work.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public class PortalAccount
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public List<PortalStudent> Students { get; set; } = new List<PortalStudent>();
    }

    public class PortalStudent
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Grade { get; set; }
        public string School { get; set; }
        public List<PortalCourse> Courses { get; set; } = new List<PortalCourse>();
        public List<PortalAttendance> Attendance { get; set; } = new List<PortalAttendance>();
    }

    public class PortalCourse
    {
        public string Id { get; set; }
        public string Section { get; set; }
        public string Name { get; set; }
        public string Period { get; set; }
        public PortalTeacher Teacher { get; set; }
        /// <summary>Grade per column: C1..C6 cycles, E1/E2 semester exams, S1/S2 semesters.</summary>
        public Dictionary<string, string> Grades { get; set; } = new Dictionary<string, string>();
        public List<PortalCategory> Categories { get; set; } = new List<PortalCategory>();
        public List<PortalAssignment> Assignments { get; set; } = new List<PortalAssignment>();
    }

    public class PortalTeacher
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public class PortalCategory
    {
        public string Name { get; set; }
        public string Weight { get; set; }
    }

    public class PortalAssignment
    {
        /// <summary>The grade column it counts toward, such as C1.</summary>
        public string Cycle { get; set; }
        public string Category { get; set; }
        public string Name { get; set; }
        /// <summary>Days from today.</summary>
        public int Assigned { get; set; }
        /// <summary>Days from today.</summary>
        public int Due { get; set; }
        public string Score { get; set; }
        public string Note { get; set; }
    }

    public class PortalAttendance
    {
        /// <summary>Days from today.</summary>
        public int Date { get; set; }
        public string Period { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        public string Course { get; set; }
    }

    public class PortalSession
    {
        public PortalAccount Account { get; set; }
        public PortalStudent Student { get; set; }
    }

    /// <summary>
    /// One portal of one district: its accounts and the sessions signed in to it.
    /// </summary>
    public class Portal
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        private readonly ConcurrentDictionary<string, PortalSession> p_sessions = new ConcurrentDictionary<string, PortalSession>();
        private readonly string p_cookieName;

        public JsonObject District { get; }
        public List<PortalAccount> Accounts { get; }

        /// <summary>
        /// The district of data.json whose portal url starts with the given path, such as "gradespeed/".
        /// </summary>
        public Portal(DistrictService service, string path, string cookieName)
        {
            District = service.Data["districts"].AsArray().Select(d => d.AsObject())
                .First(d => d["urls"].AsArray().Any(u => (string)u["url"] == path));
            Accounts = District["accounts"].Deserialize<List<PortalAccount>>(JsonOptions);
            p_cookieName = cookieName;
        }

        /// <summary>The account with that username (any case) and exactly that password, or null.</summary>
        public PortalAccount Authenticate(string username, string password)
        {
            return Accounts.FirstOrDefault(a => string.Equals(a.Username, username?.Trim(), StringComparison.OrdinalIgnoreCase) && a.Password == password);
        }

        /// <summary>The session of the request's cookie, or null when it is not signed in.</summary>
        public PortalSession GetSession(HttpContext http)
        {
            var id = http.Request.Cookies[p_cookieName];
            return id != null && p_sessions.TryGetValue(id, out var session) ? session : null;
        }

        /// <summary>Signs the account in on a new session cookie, with its first student selected.</summary>
        public PortalSession SignIn(HttpContext http, PortalAccount account)
        {
            var id = Guid.NewGuid().ToString("N");
            var session = new PortalSession { Account = account, Student = account.Students.FirstOrDefault() };
            p_sessions[id] = session;
            http.Response.Cookies.Append(p_cookieName, id, new CookieOptions { Path = "/", HttpOnly = true });
            return session;
        }

        public void SignOut(HttpContext http)
        {
            var id = http.Request.Cookies[p_cookieName];
            if (id != null)
                p_sessions.TryRemove(id, out _);
            http.Response.Cookies.Delete(p_cookieName, new CookieOptions { Path = "/" });
        }

        /// <summary>Changes the account's password and ends its sessions, as a portal does.</summary>
        public void ChangePassword(string username, string password)
        {
            var account = Accounts.Single(a => a.Username == username);
            account.Password = password;
            foreach (var session in p_sessions.Where(s => s.Value.Account == account))
                p_sessions.TryRemove(session.Key, out _);
        }

        /// <summary>The date that lies the given number of days from today.</summary>
        public static DateTime Day(int offset)
        {
            return DateTime.Today.AddDays(offset);
        }

        public static string Encode(string text)
        {
            return WebUtility.HtmlEncode(text ?? "");
        }
    }
}
