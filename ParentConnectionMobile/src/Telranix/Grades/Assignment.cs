/*
 * Holds one assignment's details as text, with the due date kept both as the raw label and, when
 * that label parses, as a DateTime. Setting DueDateLabel drives HasDueDate and DueDate, and the
 * due-date helpers choose between the parsed date and the raw label. Assignments are ordered by
 * their SortOrder string.
 */
using System;
using System.Collections.Generic;

namespace Telranix.Grades
{
    public class Assignment : IComparable<Assignment>
    {
        public string Name;
        private string p_dueDateLabel;
        private bool p_hasDueDate;
        private DateTime p_dueDate;
        public string ClassName;
        public string ClassUrl;
        public string CategoryName;
        public string AssignmentId;
        public string Description;
        public string DateAssignedLabel;
        public string GradeReceived;
        public bool Dropped = false;
        public bool Missing = false;
        public string Cycle;
        public string Period;
        private List<string> p_retakes;
        public string PointsAdded;
        public string Override;
        public string Note;
        public string SortOrder;
        /// <summary>
        /// Every set re-parses the label with DateTime.TryParse under the current culture; a null,
        /// empty or unparsable label such as "TBA" clears HasDueDate.
        /// </summary>
        public string DueDateLabel
        {
            get
            {
                return p_dueDateLabel;
            }
            set
            {
                p_dueDateLabel = value;
                if (!string.IsNullOrEmpty(value))
                {
                    DateTime date;
                    if (DateTime.TryParse(value, out date))
                    {
                        p_hasDueDate = true;
                        p_dueDate = date;
                    }
                    else
                    {
                        // A failed parse leaves p_dueDate at its earlier value, so DueDate is only
                        // meaningful while HasDueDate is true.
                        p_hasDueDate = false;
                    }
                }
                else
                {
                    p_hasDueDate = false;
                }
            }
        }
        public bool HasDueDate
        {
            get
            {
                return p_hasDueDate;
            }
        }
        public DateTime DueDate
        {
            get
            {
                return p_dueDate;
            }
        }
        /// <summary>
        /// Builds a grouping heading: a parsed date is grouped through DateUtilities.GetDateGroup,
        /// otherwise the raw label is used, so "TBA" gives "Due: TBA".
        /// </summary>
        public string GetDueDateGroup()
        {
            string group = "";
            if (p_hasDueDate)
            {
                group = DateUtilities.GetDateGroup(p_dueDate);
            }
            else
            {
                group = p_dueDateLabel;
            }
            if (!string.IsNullOrEmpty(group))
            {
                return "Due: " + group;
            }
            else
            {
                // A single space, not an empty string, comes back when there is neither a date nor
                // a label.
                return " ";
            }
        }
        /// <summary>
        /// Falls back to the raw label, which may be null or empty, when the label did not parse.
        /// </summary>
        public string FormatDueDate(string format)
        {
            if (p_hasDueDate)
            {
                return p_dueDate.ToString(format);
            }
            else
            {
                return p_dueDateLabel;
            }
        }
        public List<string> Retakes
        {
            get
            {
                return p_retakes;
            }
        }
        public Assignment()
        {
            p_retakes = new List<string>();
        }
        public int Number = -1;

        /// <summary>
        /// Culture-sensitive string.Compare on SortOrder; a null SortOrder sorts before any string,
        /// while x and y themselves must be non-null.
        /// </summary>
        public static int Compare(Assignment x, Assignment y)
        {
            return string.Compare(x.SortOrder, y.SortOrder);
        }

        public int CompareTo(Assignment other)
        {
            return Compare(this,other);
        }
    }
}
