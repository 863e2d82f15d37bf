namespace Telranix.Grades.GradeSpeed
{
    /// <summary>
    /// What a grade table column holds. Other is the default, so a heading no case names reads as
    /// Other.
    /// </summary>
    public enum GradeCellDefinitionTypes
    {
        Other,
        Teacher,
        Course,
        Period,
        Cycle,
        Exam,
        Semester
    }

    /// <summary>
    /// What an attendance table column holds.
    /// </summary>
    public enum AttendanceCellDefinitionTypes
    {
        Other,
        Date,
        Period,
        Description
    }
}

namespace DRAROTIX.DirectoryServices
{
    /// <summary>
    /// Element of RDNList.
    /// </summary>
    public class RDN
    {
    }
}
