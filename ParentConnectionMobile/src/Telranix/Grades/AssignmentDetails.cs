/*
 * A list of title and text pairs whose Add overload builds the pair, appends it and returns it so
 * the caller can keep a reference.
 */
using System.Collections.Generic;

namespace Telranix.Grades
{
    public class AssignmentDetails : List<AssignmentDetail>
    {
        public AssignmentDetail Add(string title, string text)
        {
            var result = new AssignmentDetail(title, text);
            base.Add(result);
            return result;
        }
        public AssignmentDetails()
        {
        }
    }
}
