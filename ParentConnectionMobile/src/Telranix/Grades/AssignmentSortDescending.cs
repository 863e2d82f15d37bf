/*
 * Reverses Assignment's SortOrder ordering by negating CompareTo, for sorting assignments in
 * descending order.
 */
using System;
using System.Collections.Generic;

namespace Telranix.Grades
{
    public class AssignmentSortDescending : IComparer<Assignment>
    {
        public int Compare(Assignment x, Assignment y)
        {
            return x.CompareTo(y) * -1;
        }
    }
}
