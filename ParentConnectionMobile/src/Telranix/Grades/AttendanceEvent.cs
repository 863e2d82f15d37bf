/*
 * One attendance record: its date in parsed and display form, the period, code, description,
 * course and teacher name.
 */
using System;

namespace Telranix.Grades
{
    public class AttendanceEvent
    {
        public string EventDateDescription;
        public DateTime EventDate;
        public string Period;
        public string Description;
        public string Code;
        public string Course;
        public FullName TeacherName;
    }
}
