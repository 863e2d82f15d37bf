/*
 * The courses of one student. SortGrades sorts each course's CycleGrades list in place using that
 * type's default ordering, which must exist for List.Sort to succeed.
 */
using System;
using System.Collections.Generic;

namespace Telranix.Grades
{
    public class Courses : List<Course>
    {
        private Student p_student;
        public Courses(Student student)
        {
            p_student = student;
        }
        public Student Student
        {
            get
            {
                return p_student;
            }
        }
        public void SortGrades()
        {
            foreach (Course course in this)
            {
                course.Grades.Sort();
            }
        }
    }
}
