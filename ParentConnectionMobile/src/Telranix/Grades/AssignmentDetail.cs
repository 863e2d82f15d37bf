/*
 * A title and text pair; the parameterless constructor starts both as empty strings rather than
 * null.
 */
namespace Telranix.Grades
{
    public class AssignmentDetail
    {
        public string Title;
        public string Text;
        public AssignmentDetail()
        {
            Title = "";
            Text = "";
        }
        public AssignmentDetail(string title, string text)
        {
            Title = title;
            Text = text;
        }
    }
}
