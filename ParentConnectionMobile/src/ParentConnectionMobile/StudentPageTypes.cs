namespace ParentConnectionMobile
{
    /// <summary>
    /// The student tabs that are saved and restored by name under LastStudentPage; Unknown is
    /// never saved.
    /// </summary>
    public enum StudentPageTypes
    {
        Unknown,
        Grades,
        Assignments,
        Attendance
    }

    /// <summary>
    /// Pages and carousel views that load their content only when shown, and may drop it when
    /// deferred.
    /// </summary>
    public interface IStudentPage
    {
        bool IsInitialized();
        bool IsDeferred();
        void OnShow();
        void OnDefer();
        bool IsCurrentPage { get; set; }
        bool IsNextPage { get; set; }
        bool IsPreviousPage { get; set; }
    }

    /// <summary>
    /// Values are the segment indexes of the assignments page.
    /// </summary>
    public enum AssignmentSelection
    {
        Recent = 0,
        Upcoming = 1
    }
}
