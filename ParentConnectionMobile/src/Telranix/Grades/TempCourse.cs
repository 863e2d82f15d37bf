/*
 * Holds course data parsed from a grade source before it is merged into an existing Courses list.
 * GetCourse returns the first course whose name, period and teacher set all match, or otherwise
 * creates, fills and appends a new course. Teacher sets match when they have equal counts and
 * every teacher is contained, comparing email and name without regard to case or order. Parsed
 * grades collect in TempCourseGrades, and GetCourse does not transfer them.
 */
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using Galmeza.WebParsing;

namespace Telranix.Grades
{
    using Models;
    // temporary class to hold parsed data about courses we are loading from
    // gradespeed before we match them up to an existing list of courses
    public class TempCourse
    {
        private Teachers p_teachers;
        public string CourseName;
        public string Period;
        private TempCourseGrades p_grades;

        public Teachers Teachers
        {
            get
            {
                return p_teachers;
            }
        }

        public TempCourseGrades Grades
        {
            get
            {
                return p_grades;
            }
        }

        // return the matching course and add it if there is no match
        public Course GetCourse(Courses courses)
        {
            int index = CourseIndex(courses);
            if (index > -1)
            {
                return courses[index];
            }
            else
            {
                Course course = new Course(courses);
                // AddUnique skips teachers with blank names and duplicates, so the new course may
                // hold fewer teachers than this parsed course.
                course.Teachers.AddUnique(Teachers);
                course.CourseName = this.CourseName;
                course.Period = this.Period;
                courses.Add(course);
                return course;
            }
        }

        // return the index of the matching course
        private int CourseIndex(Courses courses)
        {
            for (int i = 0; i < courses.Count; i++)
            {
                if (MatchesCourse(courses[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        private bool MatchesCourse(Course course)
        {
            // Name and period use case-sensitive ordinal ==, while teacher order does not matter.
            return (CourseName == course.CourseName && Teachers.Matches(course.Teachers) && Period == course.Period);
        }

        public TempCourse()
        {
            p_grades = new TempCourseGrades();
            p_teachers = new Teachers();
        }
    }

    public class TempCourseGrades : List<TempCourseGrade>
    {
        /// <summary>
        /// Builds the grade from the cycle values and appends it, returning the item so the caller
        /// can set further fields.
        /// </summary>
        public TempCourseGrade Add(string gradeValue, object externalId, CycleGradeTypes cycleGradeType, int cycleNumber, int semesterNumber)
        {
            TempCourseGrade tempCycleGrade = new TempCourseGrade();
            tempCycleGrade.GradeValue = gradeValue;
            tempCycleGrade.ExternalId = externalId;
            tempCycleGrade.CycleGradeType = cycleGradeType;
            tempCycleGrade.CycleNumber = cycleNumber;
            tempCycleGrade.SemesterNumber = semesterNumber;
            this.Add(tempCycleGrade);
            return tempCycleGrade;
        }
    }
}
