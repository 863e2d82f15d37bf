/*
 * One graded assignment with its dates, grade, weight and note as text, plus a list of extra title
 * and text details that is created with the grade and exposed read-only, so callers add to it
 * rather than replace it.
 */
namespace Telranix.Grades
{
    public class AssignmentGrade
    {
        public string AssignmentName;
        public string DateAssignedLabel;
        public string DateDueLabel;
        public string Grade;
        public string Weight;
        public string Note;
        private AssignmentDetails p_details;
        public AssignmentDetails Details
        {
            get
            {
                return p_details;
            }
        }
        public AssignmentGrade()
        {
            p_details = new AssignmentDetails();
        }
    }
}
