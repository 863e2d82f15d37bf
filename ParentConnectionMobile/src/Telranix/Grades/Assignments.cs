/*
 * A list of assignments that can sort itself in descending SortOrder and report whether any entry
 * carries a due-date label.
 */
using System.Collections.Generic;

namespace Telranix.Grades
{
    public class Assignments : List<Assignment>
    {
        public Assignments()
        {
        }
        public void SortDescending()
        {
            Sort(new AssignmentSortDescending());
        }
        public bool HasDueDate
        {
            get
            {
                // The raw label is tested, so an assignment whose label did not parse as a date
                // still counts; an empty list gives false.
                foreach (Assignment assignment in this)
                {
                    if (!string.IsNullOrEmpty(assignment.DueDateLabel))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
