/*
 * Orders attendance events by date through CompareUtility.DateComp and, only when dates tie, by
 * period with the sign of the logical string comparison flipped, so periods run in the reverse
 * direction.
 */
using System.Collections.Generic;

namespace Telranix.Grades
{
    public class AttendanceEventDateAndPeriod : IComparer<AttendanceEvent>
    {
        public int Compare(AttendanceEvent x, AttendanceEvent y)
        {
            int result = CompareUtility.DateComp(x.EventDate,y.EventDate);
            if (result == 0)
            {
                return CompareUtility.StrCompLogical(x.Period, y.Period) * -1;
            }
            else
            {
                return result;
            }
        }
    }
}
