/*
 * A list of assignment categories with no behaviour beyond List<AssignmentCategory>.
 */
using System.Collections.Generic;

namespace Telranix.Grades
{
    public class AssignmentCategories : List<AssignmentCategory>
    {
        public AssignmentCategories()
        {
        }
    }
}
