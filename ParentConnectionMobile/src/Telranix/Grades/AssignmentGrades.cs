/*
 * A plain list of assignment grades, used as a category's assignment collection.
 */
using System.Collections.Generic;

namespace Telranix.Grades
{
    public class AssignmentGrades : List<AssignmentGrade>
    {
        public AssignmentGrades()
        {
        }
    }
}
