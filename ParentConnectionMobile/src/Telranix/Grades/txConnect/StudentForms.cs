/*
 * Parses the student picker of a grades page into one StudentForm per student, in page order.
 * Cells are walked in sequence: a name cell starts a new student, and a later divider cell
 * supplies that student's id from an input. The student shown as plain text is the selected one.
 * The others carry a link whose postback form switches to them.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using Galmeza.WebParsing;

namespace Telranix.Grades.txConnect {
    public class StudentForms : List<StudentForm> {
        public StudentForms(Html page) {
            StudentForm current = null;
            foreach (HtmlNode node in page.Find("td#student_selection td")) {
                if (node.HasCssClass("student_name") || node.HasCssClass("student_name_with_icon")) {
                    StudentForm studentForm = new StudentForm();
                    current = studentForm;
                    Add(studentForm);
                    // Paragraphs inside a div whose id ends with "_pnlAlerts" are excluded, so
                    // text from that panel isn't read as the name.
                    HtmlNodes pTags = node.Find("div:not([id$=_pnlAlerts]) p");
                    HtmlNodes links = pTags.Find("a");
                    // A link marks another student to switch to; no link marks the student already
                    // shown.
                    if (links.Count > 0) {
                        studentForm.StudentName = links.ImmediateText();
                        studentForm.LinkHref = links.GetDecodedAttributeValue("href");
                        studentForm.Selected = false;
                    } else {
                        studentForm.StudentName = pTags.ImmediateText();
                        studentForm.Selected = true;
                    }
                } else if (node.HasCssClass("divider") && current != null && string.IsNullOrEmpty(current.StudentIdFormName)) {
                    HtmlNodes inputs = node.Find("input");
                    if (inputs.Count > 0) {
                        string name = inputs.GetDecodedAttributeValue("name");
                        string value = inputs.GetDecodedAttributeValue("value");
                        if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value) && name.EndsWith("StudentId", StringComparison.OrdinalIgnoreCase)) {
                            current.StudentIdFormName = name;
                            current.StudentId = value;
                        }
                    }
                }
            }
        }
        public StudentForm this[string studentId] {
            get {
                int index = IndexOf(studentId);
                if (index > -1) return this[index];
                return null;
            }
        }
        public int IndexOf(string studentId) {
            for (int i = 0; i < Count; i++) {
                // This is an exact ordinal match. A null id finds the first student whose id was
                // never set.
                if (this[i].StudentId == studentId) {
                    return i;
                }
            }
            return -1;
        }

        public string SelectedStudentId {
            get {
                StudentForm selected = SelectedStudent;
                if (selected != null) {
                    return selected.StudentId;
                }
                return null;
            }
        }
        public StudentForm SelectedStudent {
            get {
                // Returns the first student marked selected, or null if every student has a link.
                foreach (StudentForm form in this) {
                    if (form.Selected) {
                        return form;
                    }
                }
                return null;
            }
        }
    }
    public class StudentForm {
        public string StudentName;
        public string StudentId;
        public string StudentIdFormName;
        public string LinkHref;
        public bool Selected;
        public HtmlForm GetForm(HtmlForm baseForm) {
            AspNetHyperlink hyperlink = new AspNetHyperlink(baseForm, StudentName, LinkHref);
            // Yields null unless the link's href is an ASP.NET postback script; the selected
            // student has no href at all.
            if (hyperlink.IsAspNetPostBackScript) {
                return hyperlink.AspNetPostBack.GetForm();
            }
            return null;
        }
    }
}
