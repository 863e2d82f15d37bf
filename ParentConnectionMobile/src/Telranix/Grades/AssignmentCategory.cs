/*
 * One grading category whose weight and average are kept as text, owning the list of assignment
 * grades in it; that list is created with the category and cannot be replaced.
 */
namespace Telranix.Grades
{
    public class AssignmentCategory
    {
        public string Name;
        public string Weight;
        public string Average;
        private AssignmentGrades p_assignments;
        public AssignmentCategory()
        {
            p_assignments = new AssignmentGrades();
        }
        public AssignmentGrades Assignments
        {
            get
            {
                return p_assignments;
            }
        }
    }
}
