/*
 * The grading cycles of one student, kept as a find-or-create collection keyed by grade type,
 * cycle number and semester number. GetCycle returns the existing entry for a triple or creates
 * and appends one, so each triple maps to a single Cycle that grade lookups can match by
 * reference.
 */
using System.Collections.Generic;

namespace Telranix.Grades
{
    public class Cycles : List<Cycle>
    {
        private Student p_student;
        public Student Student
        {
            get
            {
                return p_student;
            }
        }
        /// <summary>
        /// Linear search for an exact match on all three values; returns -1 when nothing matches,
        /// including on an empty list.
        /// </summary>
        public int IndexOf(CycleGradeTypes cycleGradeType,int cycleNumber,int semesterNumber)
        {
            for (int i = 0; i < Count; i++)
            {
                Cycle cycle = this[i];
                if (cycle.CycleGradeType==cycleGradeType && cycle.CycleNumber==cycleNumber && cycle.SemesterNumber==semesterNumber)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// New cycles are appended in the order they are first requested, not in sorted order.
        /// </summary>
        public Cycle GetCycle(CycleGradeTypes cycleGradeType, int cycleNumber, int semesterNumber)
        {
            int index = IndexOf(cycleGradeType, cycleNumber, semesterNumber);
            if (index > -1)
            {
                return this[index];
            }
            Cycle result = new Cycle(this,cycleGradeType, cycleNumber, semesterNumber);
            Add(result);
            return result;
        }
        public Cycles(Student student)
        {
            p_student = student;
        }
    }
}
