/*
 * Eleven style names; the members carry no explicit values, so they number from zero in declared
 * order.
 */
namespace ParentConnectionMobile
{
    /// <summary>
    /// The label styles AppStyle.ApplyStyle applies.
    /// </summary>
    public enum LabelStyle
    {
        BigChar,
        AssignmentGrade,
        Details,
        LargeTitle,
        MedChar,
        StudentHeaderTitle,
        StudentName,
        SubDetails,
        SectionHeader,
        UserLabel,
        UserDetailLabel
    }
}
