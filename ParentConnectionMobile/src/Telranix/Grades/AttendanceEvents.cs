/*
 * A list of attendance events with a note, sortable by date and period, that can report whether
 * any event has a period.
 */
using System.Collections.Generic;

namespace Telranix.Grades
{
    public class AttendanceEvents : List<AttendanceEvent>
    {
        public string Note;
        public void SortByDateAndPeriod()
        {
            Sort(new AttendanceEventDateAndPeriod());
        }
        public bool HasPeriods
        {
            get
            {
                // An empty list, or one where every Period is null or empty, gives false.
                foreach (AttendanceEvent e in this)
                {
                    if (!string.IsNullOrEmpty(e.Period))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
