/*
 * Turns one assignment into read-only display values for a list row: a title, a multi-line detail
 * block and a grade, each text paired with a visibility flag. The constructor copies the name and
 * grade straight from the assignment. It builds the detail block by joining the non-empty
 * description, the optional due date, the assigned date and the class name, one per line. Each
 * flag is false exactly when its text is null or empty, so a bound label can hide itself.
 */
using System;
using Xamarin.Forms;
using System.Text;
using Telranix;

namespace ParentConnectionMobile
{
    public class RecentAssignmentData
    {
        private string p_title;
        private string p_detailText;
        private bool p_detailTextVisible;
        private string p_gradeReceived;
        private bool p_gradeReceivedVisible;

        public string Title
        {
            get { return p_title; }
        }
        public string DetailText
        {
            get { return p_detailText; }
        }
        public bool DetailTextVisible
        {
            get { return p_detailTextVisible; }
        }
        public string GradeReceived
        {
            get { return p_gradeReceived; }
        }
        public bool GradeReceivedVisible
        {
            get { return p_gradeReceivedVisible; }
        }

        public RecentAssignmentData(Telranix.Grades.Assignment assignment, bool showDueDate)
        {
            p_title = assignment.Name;
            p_detailText = GetDetailText(assignment, showDueDate);
            // The flag is computed once from the finished text, so an assignment whose detail
            // fields are all empty gives an empty string and a hidden detail label.
            p_detailTextVisible = string.IsNullOrEmpty(p_detailText) ? false : true;
            p_gradeReceived = assignment.GradeReceived;
            p_gradeReceivedVisible = string.IsNullOrEmpty(p_gradeReceived) ? false : true;
        }

        private string GetDetailText(Telranix.Grades.Assignment assignment, bool showDueDate)
        {
            StringBuilder detailText = new StringBuilder();

            // An empty title means the description is written bare, with no "label: " prefix.
            AppendDetail("", assignment.Description, detailText);
            if (showDueDate)
                AppendDetail("Due", assignment.DueDateLabel, detailText);
            AppendDetail("Assigned", assignment.DateAssignedLabel, detailText);
            AppendDetail("Class", assignment.ClassName, detailText);

            return detailText.ToString();
        }

        private void AppendDetail(string title, string text, StringBuilder detailText)
        {
            // Null or empty values are skipped entirely, so no blank line or dangling label
            // appears. A newline is written before an entry only when text already exists. For
            // example, description "Read ch. 4" and class "Math" give "Read ch. 4", a newline,
            // then "Class: Math".
            if (!string.IsNullOrEmpty(text))
            {
                if (detailText.Length > 0)
                    detailText.Append(Environment.NewLine);
                if (!string.IsNullOrEmpty(title))
                {
                    detailText.Append(title);
                    detailText.Append(": ");
                    detailText.Append(text);
                }
                else
                    detailText.Append(text);
            }
        }
    }
}
