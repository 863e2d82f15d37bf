/*
 * Makes one list section per account: Name is "Account: " plus the username, UserId identifies the
 * account, and each student becomes one StudentGroupItem row in collection order.
 */
using Telranix.Grades;


namespace ParentConnectionMobile
{
    public class StudentGroup : ReadOnlyList<StudentGroupItem>
    {
        private string p_name;
        public string Name
        {
            get { return p_name; }
        }

        private string p_userId;
        public string UserId
        {
            get { return p_userId; }
        }

        private Students p_students;
        public Students Students
        {
            get { return p_students; }
        }

        public StudentGroup(Students students)
        {
            // UserId is what BrandedGradePage compares, ignoring case, to find and replace an
            // account's group.
            p_userId = students.Credentials.UserId;
            p_name = "Account: " + students.Credentials.Username;
            p_students = students;

            foreach (Student student in students)
            {
                Add(new StudentGroupItem(student));
            }
        }
    }
}
