/*
 * Reads the semester drop-down of an ASP.NET grades page into a list of numbered semesters,
 * keeping the page, its form and the select's form name. Each SemesterInfo can build the postback
 * form that switches the page to that semester, using the parent's form and input name.
 * PreviousSemesters returns the current semester and those numbered at or below it.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using Galmeza.WebParsing;

namespace Telranix.Grades.txConnect {
    public class Semesters : List<SemesterInfo> {
        private LoginCredentials p_credentials;
        private Student p_student;
        private SemesterInfo p_currentSemester;
        private HtmlResponse p_page;
        private HtmlForm p_htmlForm;
        private string p_semesterInputName;
        public LoginCredentials Credentials => p_credentials;
        public Student Student => p_student;
        public SemesterInfo CurrentSemester => p_currentSemester;
        public HtmlResponse Page => p_page;
        public HtmlForm Form => p_htmlForm;
        public string SemesterInputName => p_semesterInputName;

        private string GetSemesterInputName(Html page) {
            // Finds the select whose id ends with "_ddlSemester" and returns its name attribute,
            // which is the field name the postback must use.
            return page.Find("select[id$=_ddlSemester]").GetDecodedAttributeValue("name");
        }

        public Semesters(LoginCredentials credentials, Student student, HtmlResponse page, HtmlForm form) : base() {
            Init(credentials, student, page, form);
        }
        public Semesters(LoginCredentials credentials, Student student, HtmlResponse page) : base() {
            // Takes the form from page.Forms.AspNetForm() instead of from the caller.
            Init(credentials, student, page, page.Forms.AspNetForm());
        }
        private void Init(LoginCredentials credentials, Student student, HtmlResponse page, HtmlForm form) {
            p_credentials = credentials;
            p_student = student;
            p_page = page;
            p_htmlForm = form;
            p_semesterInputName = GetSemesterInputName(page);
            if (p_htmlForm != null) {
                // Options are read from the form's element with that name. Values that don't parse
                // as integers are skipped, and a null form leaves the list empty.
                foreach (HtmlInputValue inputValue in p_htmlForm.GetElement(p_semesterInputName).Values) {
                    int semester = 0;
                    if (int.TryParse(inputValue.Value, out semester)) {
                        SemesterInfo info = new SemesterInfo(this, semester, inputValue.Selected);
                        Add(info);
                        if (inputValue.Selected) {
                            // If several options are marked selected, the last one becomes the
                            // current semester.
                            p_currentSemester = info;
                        }
                    }
                }
            }
        }

        public List<SemesterInfo> PreviousSemesters {
            get {
                List<SemesterInfo> list = new List<SemesterInfo>();
                int currentSemester = CurrentSemester.Semester;
                foreach (SemesterInfo info in this) {
                    // Keeps drop-down order and includes the current semester. Options 1, 2, 3 and
                    // 4 with 2 selected give [1, 2].
                    if (info.Semester <= currentSemester) {
                        list.Add(info);
                    }
                }
                return list;
            }
        }
    }
    public class SemesterInfo {
        private Semesters p_parent;
        private int p_semester;
        private bool p_selected;

        public Semesters Parent => p_parent;
        public int Semester => p_semester;
        public bool Selected => p_selected;

        public SemesterInfo(Semesters parent, int semester, bool selected) {
            p_parent = parent;
            p_semester = semester;
            p_selected = selected;
        }

        public HtmlForm GetForm() {
            string semesterValue = Convert.ToString(p_semester);
            // Posts the semester number as the select's value on the parent form; for example,
            // semester 3 posts "3".
            AspNetPostBack semesterPostBack = new AspNetPostBack(Parent.Form, Parent.SemesterInputName, semesterValue);
            return semesterPostBack.GetForm();
        }
    }
}
