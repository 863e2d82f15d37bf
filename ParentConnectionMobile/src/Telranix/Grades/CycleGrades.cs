/*
 * A list of the grades that link a course to a cycle, searched linearly from either side. Both
 * lookups compare by reference and return the first match or null, so they rely on each cycle and
 * course existing as a single instance, as Cycles.GetCycle arranges for cycles.
 */
using System.Collections.Generic;

namespace Telranix.Grades
{
    public class CycleGrades : List<CycleGrade>
    {
        public CycleGrade ItemByCycle(Cycle cycle)
        {
            foreach (CycleGrade grade in this)
            {
                if (grade.Cycle == cycle)
                {
                    return grade;
                }
            }
            return null;
        }
        public CycleGrade ItemByCourse(Course course)
        {
            foreach (CycleGrade grade in this)
            {
                if (grade.Course == course)
                {
                    return grade;
                }
            }
            return null;
        }
    }
}
