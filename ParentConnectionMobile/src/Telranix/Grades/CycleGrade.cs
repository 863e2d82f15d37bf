/*
 * Holds one grade value for a course in one grading cycle, and sorts grades by the cycle's
 * semester number, then its grade type as an integer, then its cycle number. The course and cycle
 * are fixed by the constructor and never change. Student, CourseName, ShortPeriod and the teacher
 * strings read through the course on each access, so a grade built with a null course throws a
 * NullReferenceException when any of them is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Telranix.Grades
{
    using Models;
    /// <summary>
    /// Compare uses only x and y, never the instance it is called on, so any CycleGrade can act as
    /// the IComparer passed to a sort.
    /// </summary>
    public class CycleGrade : IComparer<CycleGrade>, IComparable<CycleGrade>
    {
        public string GradeValue { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Typed as object and never read inside this class.
        /// </summary>
        public object ExternalId;

        // how many missing assignments are flagged by the client code
        public int MissingAssignments;

        // parent course reference
        private Course p_course;
        public Course Course
        {
            get
            {
                return p_course;
            }
        }

        private Cycle p_cycle;
        public Cycle Cycle
        {
            get
            {
                return p_cycle;
            }
        }

        public Student Student
        {
            get
            {
                return p_course.Student;
            }
        }

        public CycleGrade(Course course, Cycle cycle)
        {
            p_course = course;
            p_cycle = cycle;
        }

        /// <summary>
        /// Each key is compared with CompareUtility.IntComp, and the first nonzero result is
        /// returned unchanged. Semester therefore outranks grade type, which outranks cycle number.
        /// Grades from different semesters never reach the grade-type check, and cycle number
        /// decides only when semester and type both tie.
        /// </summary>
        public int Compare(CycleGrade x, CycleGrade y)
        {
            int semesterCompare = CompareUtility.IntComp(x.Cycle.SemesterNumber, y.Cycle.SemesterNumber);
            if (semesterCompare == 0)
            {
                int gradeTypeCompare = CompareUtility.IntComp((int)x.Cycle.CycleGradeType, (int)y.Cycle.CycleGradeType);
                if (gradeTypeCompare == 0)
                {
                    return CompareUtility.IntComp(x.Cycle.CycleNumber, y.Cycle.CycleNumber);
                }
                else
                {
                    return gradeTypeCompare;
                }
            }
            else
            {
                return semesterCompare;
            }
        }

        /// <summary>
        /// Delegates to Compare with this as x, so a null other throws when other's Cycle is read.
        /// </summary>
        public int CompareTo(CycleGrade other)
        {
            return Compare(this, other);
        }

        public string CourseName
        {
            get
            {
                return p_course.CourseName;
            }
        }

        /// <summary>
        /// A purely numeric period such as "03" parses to 3 and becomes "P3". A non-numeric one
        /// such as "A1" is returned unchanged, and a null or empty period gives "".
        /// </summary>
        public string ShortPeriod
        {
            get
            {
                string period = p_course.Period;
                if (!String.IsNullOrEmpty(period))
                {
                    int i = 0;
                    if (int.TryParse(period, out i))
                    {
                        return ("P" + i);
                    }
                    else
                    {
                        return period;
                    }
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Always starts with TeacherHeader. The description goes after a line break only when it
        /// is non-empty, so with no description the result is just "Teacher: " followed by the
        /// names.
        /// </summary>
        public string CourseDetails
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(TeacherHeader);
                if (!String.IsNullOrEmpty(Description))
                {
                    sb.AppendLine();
                    sb.Append(Description);
                }
                return sb.ToString();
            }
        }

        public string TeacherHeader
        {
            get
            {
                return "Teacher: " + TeacherName;
            }
        }

        /// <summary>
        /// Joined names from the course's Teachers collection; empty when the course has no
        /// teachers.
        /// </summary>
        public string TeacherName
        {
            get
            {
                return p_course.Teachers.AllNames;
            }
        }
    } // end class
} // end namespace
