/*
 * Turns the header texts of grade and attendance tables into typed column definitions that callers
 * look up by column index, getting Other for indexes outside the list. Grade headers are split
 * into a label and a trailing number, and the latest cycle and semester numbers carry across Add
 * calls, so each column's Cycle depends on the columns added before it. The file also finds the
 * page form that switches students, decodes a grade link's data parameter into its seven key
 * fields, and wraps an RDN array as an enumerable list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using Galmeza.WebParsing;
using Galmeza.WebAPIClient.Utilities;
using ParentConnectionMobile.Shared.Services;

namespace Telranix.Grades.GradeSpeed
{
    /// <summary>
    /// Definitions must be added in left-to-right header order, because p_lastSemester and
    /// p_lastCycle carry over between Add calls; reusing one instance for a second table continues
    /// from the first table's numbers.
    /// </summary>
    public class GradeCellDefinitions : List<GradeCellDefinition>
    {
        /// <summary>
        /// Number from the latest Exam or Semester header; it starts at 0, so cycle columns before
        /// any semester header resolve against semester 1.
        /// </summary>
        int p_lastSemester;
        /// <summary>
        /// Number from the latest Cycle header, passed as the cycle argument for the Exam and
        /// Semester columns that follow it.
        /// </summary>
        int p_lastCycle;

        /// <summary>
        /// True only when 0 &lt;= index &lt; Count; with 3 definitions, both 3 and -1 are rejected.
        /// </summary>
        public bool ValidIndex(int index)
        {
            if (index >= 0 && index < Count)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lets callers ask about any column position without their own bounds check.
        /// </summary>
        public GradeCellDefinitionTypes Definition(int index)
        {
            if (ValidIndex(index))
            {
                return this[index].DefinitionType;
            }
            return GradeCellDefinitionTypes.Other;
        }

        /// <summary>
        /// Returns the new definition after appending it, so the caller can also read the resolved
        /// Cycle.
        /// </summary>
        public GradeCellDefinition Add(Cycles cycles, string s)
        {
            string lower;
            GradeCellDefinition definition = new GradeCellDefinition();
            definition.OriginalString = s;
            int number = 0;

            if (!string.IsNullOrEmpty(s))
            {
                s = s.FixWhiteSpace();
                string s2;
                // The text is split at its last space into label and number: "Cycle 3" gives label
                // "Cycle" and number 3, while "Teacher" has no space, keeps number 0 and uses the
                // whole text as the label.
                int idx = s.LastIndexOf(" ");
                if (idx > -1)
                {
                    s2 = s.Substring(0, idx);
                    number = TryConvert.GetInt(s.Substring(idx + 1));
                }
                else
                {
                    s2 = s;
                }

                lower = s2.ToLower();
                // Labels match in English or Spanish, ignoring case; a non-empty label not listed
                // here leaves DefinitionType at the enum's default value and Cycle null.
                switch (lower)
                {
                    case "teacher":
                    case "maestro":
                        definition.DefinitionType = GradeCellDefinitionTypes.Teacher;
                        break;
                    case "course":
                    case "curso":
                        definition.DefinitionType = GradeCellDefinitionTypes.Course;
                        break;
                    case "period":
                    case "período":
                        definition.DefinitionType = GradeCellDefinitionTypes.Period;
                        break;
                    case "cycle":
                    case "ciclo":
                        definition.DefinitionType = GradeCellDefinitionTypes.Cycle;
                        // Trace: "Cycle 2", then "Sem 1", then "Cycle 4" resolves as (Cycle, 2,
                        // 1), then (Semester, 2, 1), then (Cycle, 4, 2), because the semester
                        // header raised p_lastSemester to 1.
                        definition.Cycle = cycles.GetCycle(CycleGradeTypes.Cycle, number, (p_lastSemester + 1));
                        p_lastCycle = number;
                        break;
                    case "exam":
                    case "examen":
                        definition.DefinitionType = GradeCellDefinitionTypes.Exam;
                        // An exam pairs the latest cycle number with its own number as the
                        // semester, and it also advances p_lastSemester.
                        definition.Cycle = cycles.GetCycle(CycleGradeTypes.SemesterExam, p_lastCycle, number);
                        p_lastSemester = number;
                        break;
                    case "sem":
                    case "semester":
                    case "semestre":
                        definition.DefinitionType = GradeCellDefinitionTypes.Semester;
                        definition.Cycle = cycles.GetCycle(CycleGradeTypes.Semester, p_lastCycle, number);
                        p_lastSemester = number;
                        break;

                }
            }
            else
            {
                definition.DefinitionType = GradeCellDefinitionTypes.Other;
            }
            // Empty or null headers are still appended as Other, so list positions stay aligned
            // with table column indexes.
            this.Add(definition);
            return definition;
        }
    }

    public class GradeCellDefinition
    {
        public string OriginalString;
        public GradeCellDefinitionTypes DefinitionType;
        public Cycle Cycle;
    }

    public class AttendanceCellDefinitions : List<AttendanceCellDefinition>
    {
        public bool ValidIndex(int index)
        {
            if (index >= 0 && index < Count)
            {
                return true;
            }
            return false;
        }

        public AttendanceCellDefinitionTypes Definition(int index)
        {
            if (ValidIndex(index))
            {
                return this[index].DefinitionType;
            }
            return AttendanceCellDefinitionTypes.Other;
        }

        /// <summary>
        /// Matches the whole lowercased text without normalizing whitespace or splitting off a
        /// number, so "Date 1" falls to Other; Number is 0 for every definition built here.
        /// </summary>
        public AttendanceCellDefinition Add(string s)
        {
            AttendanceCellDefinition definition = new AttendanceCellDefinition();
            definition.Number = 0;
            definition.OriginalString = s;
            if (!string.IsNullOrEmpty(s))
            {
                s = s.ToLower();
                switch (s)
                {
                    case "date":
                    case "fecha":
                        definition.DefinitionType = AttendanceCellDefinitionTypes.Date;
                        break;
                    case "class period":
                    case "período de la clase":
                        definition.DefinitionType = AttendanceCellDefinitionTypes.Period;
                        break;
                    case "description":
                    case "descripción":
                        definition.DefinitionType = AttendanceCellDefinitionTypes.Description;
                        break;
                    default:
                        definition.DefinitionType = AttendanceCellDefinitionTypes.Other;
                        break;
                }
            }
            else
            {
                definition.DefinitionType = AttendanceCellDefinitionTypes.Other;
            }
            // Appended whatever the match, which keeps positions aligned with columns as in the
            // grade list.
            this.Add(definition);
            return definition;
        }
    }

    public class AttendanceCellDefinition
    {
        public string OriginalString;
        public AttendanceCellDefinitionTypes DefinitionType;
        public int Number;
    }

    public class SwitchStudentForms : List<SwitchStudentForm>
    {
        /// <summary>
        /// Linear search by exact, case-sensitive student id.
        /// </summary>
        public bool Contains(string studentId)
        {
            return (IndexOf(studentId) > -1);
        }

        /// <summary>
        /// Returns the first entry for a different student: ids [A, A, B] with "A" give 2; returns
        /// -1 when the list is empty or every entry has this id.
        /// </summary>
        public int GetFirstNonMatching(string studentId)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].StudentId != studentId)
                {
                    return i;
                }
            }
            return -1;
        }

        public int IndexOf(string studentId)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].StudentId == studentId)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    public class SwitchStudentForm
    {
        public string StudentId;
        public string StudentDropDownName;
        public HtmlForm Form;


        /// <summary>
        /// Form is null when the page has no matching form.
        /// </summary>
        public SwitchStudentForm(string studentId, string studentDropDownName, Html page)
        {
            this.StudentId = studentId;
            this.StudentDropDownName = studentDropDownName;
            this.Form = this.getSwitchStudentForm(studentDropDownName, page);
        }

        /// <summary>
        /// Prefers a form named aspnetForm and only then one with id Form1, both compared without
        /// case. Setting __EVENTTARGET to the dropdown name marks that control as the source of the
        /// ASP.NET postback, and this changes the form object held by the page.
        /// </summary>
        private HtmlForm getSwitchStudentForm(string studentDropDownName, Html page)
        {
            foreach (HtmlForm temp in page.Forms)
            {
                if (string.Compare(temp.Name, "aspnetForm", true) == 0)
                {
                    temp.SetElementValue("__EVENTTARGET", studentDropDownName);
                    return temp;
                }
            }
            foreach (HtmlForm temp in page.Forms)
            {
                if (string.Compare(temp.Id, "Form1", true) == 0)
                {
                    temp.SetElementValue("__EVENTTARGET", studentDropDownName);
                    return temp;
                }
            }
            return null;
        }
    }

    public class GradeLinkDetail
    {
        /// <summary>
        /// This and the following six fields stay null unless the decoded data has exactly seven
        /// fields.
        /// </summary>
        string p_globalCycle;
        public string GlobalCycle
        {
            get { return p_globalCycle; }
        }

        string p_studentId;
        public string StudentId
        {
            get { return p_studentId; }
        }

        string p_teacherId;
        public string TeacherId
        {
            get { return p_teacherId; }
        }
        string p_courseId;
        public string CourseId
        {
            get { return p_courseId; }
        }
        string p_sectionId;
        public string SectionId
        {
            get { return p_sectionId; }
        }
        string p_districtId;
        public string DistrictId
        {
            get { return p_districtId; }
        }
        string p_schoolId;
        public string SchoolId
        {
            get { return p_schoolId; }
        }

        /// <summary>
        /// Starts as an empty string rather than null so that FileNameKey can still run when
        /// decoding fails.
        /// </summary>
        string p_naturalKey = "";
        public string NaturalKey
        {
            get { return p_naturalKey; }
        }

        public string FileNameKey
        {
            get 
            {
                // Pipes become hyphens: "1|22|3" gives "1-22-3".
                return (p_naturalKey.Replace("|", "-"));
            }
        }

        /// <summary>
        /// Reads the base64 "data" query parameter and splits it on '|' into global cycle, student,
        /// teacher, course, section, district and school ids, in that order. Any exception raised
        /// inside the try is swallowed and leaves the object with empty or null fields;
        /// query-string parsing happens before the try.
        /// </summary>
        public GradeLinkDetail(string url)
        {
            // DECODE THE data 
            NameValueCollection nameValueCollection = System.Web.HttpUtility.ParseQueryString(url.GetQueryString(false));
            try
            {
                string decodedString = nameValueCollection["data"].Base64Decode();
                if (!string.IsNullOrEmpty(decodedString))
                {
                    string[] keyArray = decodedString.Split('|');
                    p_naturalKey = decodedString;
                    // With any other field count, NaturalKey still holds the full decoded text,
                    // but the individual properties stay null.
                    if (keyArray.Length == 7)
                    {
                        p_globalCycle = keyArray[0];
                        p_studentId = keyArray[1];
                        p_teacherId = keyArray[2];
                        p_courseId = keyArray[3];
                        p_sectionId = keyArray[4];
                        p_districtId = keyArray[5];
                        p_schoolId = keyArray[6];
                    }
                }
            }
            catch
            {
            }
        }
    }

}
namespace DRAROTIX.DirectoryServices
{
    /// <summary>
    /// A read-only, indexable view over an RDN array, enumerated in the array's order.
    /// </summary>
    public class RDNList : IEnumerable
    {
        private RDN[] rDNs;
        internal RDNList(RDN[] rDNs)
        {
            // Holds the caller's array reference, so later changes to that array show through this
            // list.
            this.rDNs = rDNs;
        }

        public int Length
        {
            get { return rDNs.Length; }
        }

        public RDN this[int index]
        {
            // An index outside 0..Length-1 throws IndexOutOfRangeException.
            get { return rDNs[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return rDNs.GetEnumerator();
        }

    }
}
