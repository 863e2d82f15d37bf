/*
 * Holds a header title and a list of event rows, so a grouped list view can show them as one
 * section. Indexing, Count and enumeration all pass straight through to the stored list.
 */
using System.Collections;
using System.Collections.Generic;
using Telranix.Grades;


namespace ParentConnectionMobile
{
    public class AttendanceEventDataGroup : IReadOnlyList<AttendanceEventData>
    {
        private string p_groupTitle;
        public string GroupTitle
        {
            get { return p_groupTitle; }
        }

        /// <summary>
        /// The list passed to the constructor is kept as is, not copied, so the group shows
        /// whatever that list holds.
        /// </summary>
        private List<AttendanceEventData> p_events;

        public AttendanceEventDataGroup(string groupTitle, List<AttendanceEventData> events)
        {
            p_groupTitle = groupTitle;
            p_events = events;
        }

        public IEnumerator<AttendanceEventData> GetEnumerator()
        {
            return p_events.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return p_events.GetEnumerator();
        }

        public AttendanceEventData this[int index]
        {
            get { return p_events[index]; }
        }

        public int Count
        {
            get { return p_events.Count; }
        }
    }
}
