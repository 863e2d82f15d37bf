namespace Telranix.Grades
{
    /// <summary>
    /// Kinds of grading column. Within a semester, cycles sort before its exam and its average.
    /// </summary>
    public enum CycleGradeTypes
    {
        Cycle,
        FinalExam,
        SemesterExam,
        Semester,
        Credits,
        FinalGrade
    }
}
