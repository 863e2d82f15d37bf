/*
 * Mutable record of one course grade: its value and description, external id, grade type, cycle
 * and semester placement, and missing-assignment count.
 */
using System;

namespace Telranix.Grades
{
    public class TempCourseGrade
    {
        public string Description;
        public string GradeValue;
        public Object ExternalId;
        public CycleGradeTypes CycleGradeType;
        public int CycleNumber;
        public int SemesterNumber;
        public int MissingAssignments;
    }
}
