/*
 * One course with its teachers and per-cycle grades, tied back to the Courses list that owns it.
 * The student is not stored on the course but read through that list, so a course reports the
 * student of the list it was built for.
 */
namespace Telranix.Grades
{
    public class Course
    {
        private Teachers p_teachers;
        public string CourseName;
        public string Period;

        private Courses p_courses;
        private CycleGrades p_grades;
        public Teachers Teachers
        {
            get
            {
                return p_teachers;
            }
        }
        /// <summary>
        /// The owning list is recorded but the course is not added to it here; the caller does
        /// that.
        /// </summary>
        public Course(Courses courses)
        {
            this.p_teachers = new Teachers();
            this.p_courses = courses;
            p_grades = new CycleGrades();
        }
        public Courses Courses
        {
            get
            {
                return p_courses;
            }
        }
        public CycleGrades Grades
        {
            get
            {
                return p_grades;
            }
        }
        public Student Student
        {
            get
            {
                return p_courses.Student;
            }
        }
    }
}
