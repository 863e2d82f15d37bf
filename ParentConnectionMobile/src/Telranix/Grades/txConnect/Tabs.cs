/*
 * Reads the tab strip of an ASP.NET grades page into TabInfo entries. Each entry is an
 * AspNetHyperlink bound to the page's form, so it can post back like the tab's link. Cells marked
 * active_tab or tab contribute their links, and the links in the active cell are flagged selected;
 * other cells are ignored. FindTabWithText then picks a tab by its text.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using Galmeza.WebParsing;

namespace Telranix.Grades.txConnect {
    public class Tabs : List<TabInfo> {
        private LoginCredentials p_credentials;
        private Student p_student;
        private HtmlResponse p_page;
        private HtmlForm p_form;
        public LoginCredentials Credentials => p_credentials;
        public Student Student => p_student;
        public HtmlResponse Page => p_page;
        public HtmlForm Form => p_form;

        public Tabs(LoginCredentials credentials, Student student, HtmlResponse page, HtmlForm form) : base() {
            Init(credentials, student, page, form);
        }
        public Tabs(LoginCredentials credentials, Student student, HtmlResponse page) : base() {
            Init(credentials, student, page, page.Forms.AspNetForm());
        }

        private void Init(LoginCredentials credentials, Student student, HtmlResponse page, HtmlForm form) {
            p_credentials = credentials;
            p_student = student;
            p_page = page;
            // The form must be stored before the loop, because each TabInfo passes parent.Form to
            // its base constructor.
            p_form = form;
            foreach (HtmlNode cellNode in page.Find("td.tab_titles > table > tr > td")) {
                bool selected = false;
                bool found = false;
                // active_tab is tested first, so a cell with both classes counts as selected.
                if (cellNode.HasCssClass("active_tab")) {
                    selected = true;
                    found = true;
                } else if (cellNode.HasCssClass("tab")) {
                    selected = false;
                    found = true;
                }
                if (found) {
                    foreach (HtmlNode linkNode in cellNode.Find("a")) {
                        string name = linkNode.DecodedInnerText();
                        // Links with blank text are skipped. Each non-blank link becomes its own
                        // entry, so a cell with two links adds two tabs.
                        if (!string.IsNullOrWhiteSpace(name)) {
                            name = name.Trim();
                            string href = linkNode.GetDecodedAttributeValue("href");
                            // An onclick script is what the tab follows, with or without an href.
                            string onclick = linkNode.GetDecodedAttributeValue("onclick");
                            if (!string.IsNullOrEmpty(onclick)) {
                                // For example, onclick "__doPostBack('x','')" becomes
                                // "javascript:__doPostBack('x','')" and replaces any href.
                                href = "javascript:" + onclick;
                            }
                            if (!string.IsNullOrWhiteSpace(href)) {
                                href = href.Trim();
                            } else {
                                // A missing or blank href becomes "" rather than null.
                                href = "";
                            }
                            Add(name, href, selected);
                        }
                    }
                }
            }
        }

        public TabInfo FindTabWithText(params string[] text) {
            foreach (TabInfo ti in this) {
                // The first match in page order wins, and null means no tab matched. MatchesText
                // is inherited from AspNetHyperlink.
                if (ti.MatchesText(text)) {
                    return ti;
                }
            }
            return null;
        }

        public TabInfo Add(string text, string href, bool selected) {
            TabInfo ti = new TabInfo(this, text, href, selected);
            base.Add(ti);
            return ti;
        }
    }
    public class TabInfo : AspNetHyperlink {
        private Tabs p_parent;
        private bool p_selected;
        public Tabs Parent => p_parent;
        public bool Selected => p_selected;

        /// <summary>
        /// Binds to the parent's form, so all tabs built from the same page share one form.
        /// </summary>
        public TabInfo(Tabs parent, string text, string href, bool selected) : base(parent.Form, text, href) {
            p_parent = parent;
            p_selected = selected;
        }
    }
}
