/*
 * Wraps one Student for a list row. Name exposes the original string of the student's name for the
 * row label to bind to.
 */
using Telranix.Grades;


namespace ParentConnectionMobile
{
    public class StudentGroupItem
    {
        private Student p_student;

        public Student Student
        {
            get { return p_student; }
        }

        public string Name
        {
            get { return p_student.Name.OriginalString; }
        }

        public StudentGroupItem(Student student)
        {
            p_student = student;
        }
    }
}
