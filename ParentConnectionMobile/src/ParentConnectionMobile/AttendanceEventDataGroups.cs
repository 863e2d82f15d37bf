/*
 * Builds the sections of an attendance list from an AttendanceEvents collection, walking it from
 * the last element to the first. When the events have periods, they are split into date groups
 * whose rows show period titles. Otherwise every event goes into one untitled group whose rows
 * show their date. Each group's title and rows are fixed at construction.
 */
using System.Collections;
using System.Collections.Generic;
using Telranix.Grades;


namespace ParentConnectionMobile
{
    public class AttendanceEventDataGroups : IReadOnlyList<AttendanceEventDataGroup>
    {
        private List<AttendanceEventDataGroup> p_items;
        private bool p_hasPeriods;
        public bool HasPeriods
        {
            get { return p_hasPeriods; }
        }

        public AttendanceEventDataGroups(AttendanceEvents attendanceEvents)
        {
            p_items = new List<AttendanceEventDataGroup>();

            p_hasPeriods = attendanceEvents.HasPeriods;
            // An empty collection still gives one empty group on the no-periods path, but gives no
            // groups on the date-grouping path.
            if (p_hasPeriods)
            {
                GroupByDate(attendanceEvents);
            }
            else
            {
                List<AttendanceEventData> events;
                events = new List<AttendanceEventData>();
                // The backwards loop puts the rows in reverse of the collection's order.
                for (int index = attendanceEvents.Count - 1; index >= 0; index--)
                {
                    events.Add(new AttendanceEventData(attendanceEvents[index], true));
                }
                p_items.Add(new AttendanceEventDataGroup(
                    "", events
                ));
            }
        }

        /// <summary>
        /// Consecutive events, in reverse order, that share a DateUtilities.GetDateGroup string
        /// form one group. The same string turning up again after a different one starts a new
        /// group. A group is only added once its run ends: either a new title appears or the loop
        /// finishes.
        /// </summary>
        private void GroupByDate(AttendanceEvents attendanceEvents)
        {
            string previousGroupTitle = "";
            bool eventGroupSame = false;
            string firstEventDescription = null;
            string groupTitle = null;

            List<AttendanceEventData> dateEvents = null;
            for (int index = attendanceEvents.Count - 1; index >= 0; index--)
            {
                AttendanceEvent attendanceEvent = attendanceEvents[index];
                string eventGroupTitle = DateUtilities.GetDateGroup(attendanceEvent.EventDate);
                // The dateEvents null test makes the first event always open a group, even if its
                // title equals the starting "".
                if (dateEvents == null || previousGroupTitle != eventGroupTitle)
                {
                    if (dateEvents != null)
                    {
                        // A description suffix is added only when every event in the group had the
                        // same description as the first one. Example: two events in "Today", both
                        // "Absent", give the title "Today - Absent". If one of them were "Tardy",
                        // the title would stay "Today".
                        if (eventGroupSame && !string.IsNullOrEmpty(firstEventDescription))
                        {
                            groupTitle += " - " + firstEventDescription;
                        }
                        p_items.Add(new AttendanceEventDataGroup(
                            groupTitle, dateEvents
                        ));
                    }

                    firstEventDescription = attendanceEvent.Description;
                    eventGroupSame = true;
                    dateEvents = new List<AttendanceEventData>();
                    groupTitle = eventGroupTitle;
                    previousGroupTitle = eventGroupTitle;
                }
                else if (attendanceEvent.Description != firstEventDescription)
                {
                    eventGroupSame = false;
                }

                dateEvents.Add(new AttendanceEventData(attendanceEvent, false));
            }

            // Flushes the last open group, which the loop never closes itself. It uses the same
            // suffix rule.
            if (dateEvents != null)
            {
                if (eventGroupSame && !string.IsNullOrEmpty(firstEventDescription))
                {
                    groupTitle += " - " + firstEventDescription;
                }
                p_items.Add(new AttendanceEventDataGroup(
                    groupTitle, dateEvents
                ));
            }
        }

        public IEnumerator<AttendanceEventDataGroup> GetEnumerator()
        {
            return p_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return p_items.GetEnumerator();
        }

        public AttendanceEventDataGroup this[int index]
        {
            get { return p_items[index]; }
        }

        public int Count
        {
            get { return p_items.Count; }
        }
    }
}
