/*
 * Turns one AttendanceEvent into the strings a list row shows: a title from date and period, a
 * multi-line detail text, a flag for whether that detail has any content, and a short attendance
 * code. Every value is worked out once in the constructor and then only read through getters. When
 * the event has no code of its own, the code is guessed from keywords in the description.
 */
using Telranix.Grades;
using System.Text;


namespace ParentConnectionMobile
{
    public class AttendanceEventData
    {
        private string p_title;
        public string Title
        {
            get { return p_title; }
        }

        private string p_detailText;
        public string DetailText
        {
            get { return p_detailText; }
        }

        private bool p_detailTextVisible;
        public bool DetailTextVisible
        {
            get { return p_detailTextVisible; }
        }

        private string p_attendanceCode;
        public string AttendanceCode
        {
            get { return p_attendanceCode; }
        }

        private bool p_displayDate;
        public bool DisplayDate
        {
            get { return p_displayDate; }
        }

        private AttendanceEvent p_attendanceEvent;
        public AttendanceEvent AttendanceEvent
        {
            get { return p_attendanceEvent; }
        }

        public AttendanceEventData(AttendanceEvent attendanceEvent, bool displayDate)
        {
            p_attendanceEvent = attendanceEvent;
            p_displayDate = displayDate;
            // The displayDate flag picks the title form. Flat lists pass true, so the date is part
            // of the title. Date-grouped lists pass false, because the group header already
            // carries the date.
            p_title = GetEventTitle(attendanceEvent, displayDate);
            p_detailText = GetEventDetail(attendanceEvent);
            // The visibility flag comes from the finished detail string, so an event with no
            // description, course or teacher shows no detail line at all.
            p_detailTextVisible = !string.IsNullOrEmpty(p_detailText);
            p_attendanceCode = GetAttendanceCode(attendanceEvent);
        }

        /// <summary>
        /// Worked cases: with displayDate true and Period "3", the title is the short date followed
        /// by " - Period 3". With displayDate false and Period "3", it is "Period 3". With
        /// displayDate false and an empty Period, it is "All Day". With displayDate true and an
        /// empty Period, it is the date alone.
        /// </summary>
        private string GetEventTitle(AttendanceEvent attendanceEvent, bool displayDate)
        {
            StringBuilder title = new StringBuilder();
            if (displayDate)
            {
                title.Append(attendanceEvent.EventDate.ToShortDateString());
                if (!string.IsNullOrEmpty(attendanceEvent.Period))
                {
                    title.Append(" - Period ");
                    title.Append(attendanceEvent.Period);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(attendanceEvent.Period))
                {
                    title.Append("All Day");
                }
                else
                {
                    title.Append("Period ");
                    title.Append(attendanceEvent.Period);
                }
            }
            return title.ToString();
        }

        /// <summary>
        /// Builds up to three "Label: value" lines in a fixed order: description, course, teacher.
        /// Empty values are skipped, so no blank lines appear. Example: description "Absent", an
        /// empty course and a teacher name give "Description: Absent", a newline, then "Teacher: "
        /// plus the name.
        /// </summary>
        private string GetEventDetail(AttendanceEvent attendanceEvent)
        {
            StringBuilder detailText = new StringBuilder();

            AppendDetail("Description", attendanceEvent.Description, detailText);
            AppendDetail("Course", attendanceEvent.Course, detailText);
            // TeacherName is an object rather than a string, so it is checked for null before
            // OriginalString is read.
            if (attendanceEvent.TeacherName != null)
            {
                AppendDetail("Teacher", attendanceEvent.TeacherName.OriginalString, detailText);
            }

            return detailText.ToString();
        }

        /// <summary>
        /// Puts a newline before every entry except the first. This lets the result carry no
        /// leading or trailing newline whatever the mix of empty values.
        /// </summary>
        private void AppendDetail(string title, string text, StringBuilder detailText)
        {
            if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(text))
            {
                if (detailText.Length > 0)
                {
                    detailText.Append(System.Environment.NewLine);
                }
                detailText.Append(title);
                detailText.Append(": ");
                detailText.Append(text);
            }
        }

        /// <summary>
        /// An explicit Code always wins. Otherwise the lower-cased description is searched for
        /// keywords, and the result is "" when nothing matches.
        /// </summary>
        private string GetAttendanceCode(AttendanceEvent attendanceEvent)
        {
            string attendanceCode = attendanceEvent.Code;
            if (string.IsNullOrEmpty(attendanceCode))
            {
                attendanceCode = "";

                if (!string.IsNullOrEmpty(attendanceEvent.Description))
                {
                    string description = attendanceEvent.Description.ToLower();
                    // "tardy" is checked first, so any tardy description gives TDY or EXC and
                    // never ABS.
                    if (description.Contains("tardy"))
                    {
                        // "unexcuse" must be tested before "excuse" because "unexcused" also
                        // contains "excuse". Examples: "Unexcused Tardy" gives TDY, "Excused
                        // Tardy" gives EXC and plain "Tardy" gives TDY.
                        if (description.Contains("unexcuse"))
                        {
                            attendanceCode = "TDY";
                        }
                        else if (description.Contains("excuse"))
                        {
                            attendanceCode = "EXC";
                        }
                        else
                        {
                            attendanceCode = "TDY";
                        }
                    }
                    else if (description.Contains("unexcuse"))
                    {
                        attendanceCode = "ABS";
                    }
                    else if (description.Contains("excuse"))
                    {
                        attendanceCode = "EXC";
                    }
                    else if (description.Contains("absen"))
                    {
                        attendanceCode = "ABS";
                    }
                }
                return attendanceCode;
            }
            return attendanceCode;
        }
    }
}
