/*
 * Checks the HTML parsing and form helpers on fixed pages. SelectorTests runs CSS selectors,
 * nth-child equations and text extraction through Html.Find. FormTests reads forms, sets and
 * clones field values, and turns ASP.NET __doPostBack links into forms ready to submit. Each test
 * parses its own Html from a const page, with a base URL that relative actions and links resolve
 * against.
 */
using System.Linq;
using Galmeza.Selectors;
using Galmeza.WebParsing;
using Xunit;

namespace ParentConnectionMobile.Tests
{
    public class SelectorTests
    {
        /// <summary>
        /// Five list items: class a, none, "a b", a lang attribute, none; the paragraph contains a
        /// comment, and the second div holds an empty span.
        /// </summary>
        private const string Page =
            "<html><body><div id='main' class='box wide'>" +
            "<ul><li class='a'>1</li><li>2</li><li class='a b'>3</li><li lang='en-US'>4</li><li>5</li></ul>" +
            "<p>x <!--hidden--> y<b>z</b></p><a href='/x?a=1'>link</a>" +
            "</div><div class='box'><span></span></div></body></html>";

        /// <summary>
        /// Reduces matches to their inner text so results compare as plain arrays.
        /// </summary>
        private static string[] Texts(HtmlNodes nodes) => nodes.Select(n => n.InnerText).ToArray();

        [Fact]
        public void FindsNodesWithCssSelectors()
        {
            var html = new Html("http://example.test/page", Page);

            // The class list "a b" still matches .a, so items 1 and 3.
            Assert.Equal(new[] { "1", "3" }, Texts(html.Find("#main li.a")));
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Texts(html.Find("div > ul > li")));
            // The items sit under ul, not directly under body, so the child combinator finds none.
            Assert.Empty(html.Find("body > li"));
            Assert.Equal(new[] { "2", "4", "5" }, Texts(html.Find("li:not(.a)")));
            // 2n picks positions 2 and 4, whose texts are the same numbers.
            Assert.Equal(new[] { "2", "4" }, Texts(html.Find("li:nth-child(2n)")));
            // The next sibling of item 1 is 2, and of item 3 is 4.
            Assert.Equal(new[] { "2", "4" }, Texts(html.Find("li.a + li")));
            // Prefix match on an unquoted value.
            Assert.Equal(new[] { "link" }, Texts(html.Find("a[href^=/x]")));
            // |= matches "en" itself or "en-" followed by more, so en-US qualifies.
            Assert.Equal(new[] { "4" }, Texts(html.Find("li[lang|=en]")));
            Assert.Single(html.Find("span:empty"));
            // $= matches the end of the id, so "ain" finds main.
            Assert.Equal("box wide", html.Find("div[id$=ain]").GetDecodedAttributeValue("class"));
            // Find on a result set searches below each found node.
            Assert.Equal(new[] { "1", "3" }, Texts(html.Find("ul").Find("li.a")));
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Texts(html.Find("* li")));
            // The general sibling combinator matches every item that has an earlier item sibling,
            // which is all but the first.
            Assert.Equal(new[] { "2", "3", "4", "5" }, Texts(html.Find("li ~ li")));
        }

        [Fact]
        public void WordAttributeMatchesOneWordOfTheValue()
        {
            var html = new Html("http://example.test/", Page);

            // ~= matches one whole word of a space-separated value, so "a" and "a b" both match,
            // and both divs carry the word box.
            Assert.Equal(new[] { "1", "3" }, Texts(html.Find("li[class~=a]")));
            Assert.Equal(2, html.Find("div[class~=box]").Count);
        }

        [Fact]
        public void NthChildWithNegativeOffsetReachesEverySibling()
        {
            // For n from 0, n-3 gives -3, -2, -1, 0, 1, 2 and onward; only positive positions up
            // to the five siblings count, which gives 1 to 5.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, new NthEquation("n-3").Eval(5));
            // 3n-20 first turns positive at n=7 (1), then n=8 gives 4, and n=9 gives 7, past the
            // five siblings.
            Assert.Equal(new[] { 1, 4 }, new NthEquation("3n-20").Eval(5));
        }

        [Fact]
        public void DecodedInnerTextLeavesOutComments()
        {
            var html = new Html("http://example.test/", Page);

            // The comment between "x " and " y" drops out and leaves both spaces, then the bold z
            // follows.
            Assert.Equal("x  yz", html.Find("p")[0].DecodedInnerText());
        }

        [Fact]
        public void MissingNodesAndAttributesGiveEmptyResults()
        {
            var html = new Html("http://example.test/", Page);
            // The page has no table, so this set is empty.
            var none = html.Find("table td");

            Assert.Empty(none);
            // On an empty set, attribute reads give "", ImmediateText gives null, a missing
            // AspNetForm gives null, and a null page yields no matches.
            Assert.Equal("", none.GetDecodedAttributeValue("href"));
            Assert.Null(none.ImmediateText());
            Assert.Equal("", html.Find("a").GetDecodedAttributeValue("title"));
            Assert.Null(html.Forms.AspNetForm());
            Assert.Empty(new Html("http://example.test/", null).Find("p"));
        }
    }

    public class FormTests
    {
        /// <summary>
        /// A GET search form comes first, then the ASP.NET form with an entity-escaped view state
        /// and a select whose postback is wrapped in setTimeout.
        /// </summary>
        private const string Page =
            "<html><body>" +
            "<form name='search' action='/find' method='get'><input name='q'></form>" +
            "<form id='aspnetForm' name='aspnetForm' action='Default.aspx' method='post'>" +
            "<input type='hidden' name='__VIEWSTATE' value='vs&amp;1'>" +
            "<input type='hidden' name='__EVENTTARGET' value=''>" +
            "<input type='hidden' name='__EVENTARGUMENT' value=''>" +
            "<label for='user'>User</label><input type='text' id='user' name='user' value='old'>" +
            "<input type='checkbox' name='remember'>" +
            "<select name='ctl00$ddlSemester' id='ctl00_ddlSemester' onchange=\"javascript:setTimeout('__doPostBack(\\'ctl00$ddlSemester\\',\\'\\')', 0)\">" +
            "<option value='1'>First</option><option value='2' selected>Second</option></select>" +
            "<input type='submit' name='go' value='Go'>" +
            "<a id='next' href=\"javascript:__doPostBack('ctl00$tabs$lnkGrades','Page$2')\">Grades</a>" +
            "<a id='plain' href='Other.aspx?x=1'>Other</a>" +
            "</form></body></html>";

        [Fact]
        public void ReadsFormsSetsValuesAndClonesKeepingHiddenFields()
        {
            var html = new Html("http://example.test/app/Default.aspx", Page);

            Assert.Equal(2, html.Forms.Count);
            var form = html.Forms.AspNetForm();
            Assert.Equal("aspnetForm", form.Name);
            // Both actions resolve against the page URL: Default.aspx stays under /app/, while
            // /find goes to the host root.
            Assert.Equal("http://example.test/app/Default.aspx", form.Action);
            // FindForm returns the form holding every named field, and null if any name is
            // missing.
            Assert.Same(form, html.Forms.FindForm(new[] { "user", "go" }));
            Assert.Null(html.Forms.FindForm(new[] { "user", "password" }));
            Assert.Equal("http://example.test/find", html.Forms.FirstForm().Action);

            Assert.Equal("old", form.GetElementValue("user"));
            // The label is tied to the input by its for attribute matching the input's id.
            Assert.Equal("User", form["user"].Label);
            Assert.True(form.SetElementValue("user", "parent1"));
            // Setting a name the form lacks returns false.
            Assert.False(form.SetElementValue("password", "x"));
            // An unchecked checkbox has no value until one is set.
            Assert.Null(form.GetElementValue("remember"));
            Assert.True(form.SetElementValue("remember", "on"));
            // The select's value comes from its option marked selected.
            Assert.Equal("2", form.GetElementValue("ctl00$ddlSemester"));
            // A submit button carries no value until it is activated, so only the activated button
            // would be posted.
            Assert.Null(form.GetElementValue("go"));
            form.ActivateSubmitButton("go");
            Assert.Equal("Go", form.GetElementValue("go"));

            // The clone holds the decoded view state and the values set so far, and changing it
            // leaves the original form unchanged.
            var clone = form.Clone();
            Assert.Equal("vs&1", clone.GetElementValue("__VIEWSTATE"));
            Assert.Equal("parent1", clone.GetElementValue("user"));
            Assert.Equal("on", clone.GetElementValue("remember"));
            clone.SetElementValue("user", "changed");
            Assert.Equal("parent1", form.GetElementValue("user"));
        }

        [Fact]
        public void PostBackLinkGivesFormWithEventFields()
        {
            var html = new Html("http://example.test/app/Default.aspx", Page);
            var form = html.Forms.AspNetForm();
            var href = html.Find("a#next").GetDecodedAttributeValue("href");

            var link = new AspNetHyperlink(form, "Grades", href);
            Assert.True(link.IsAspNetPostBackScript);
            Assert.True(link.MatchesText("grades"));
            // The posted form is a copy with both event fields filled and the view state kept,
            // while the source form's __EVENTTARGET stays "".
            var posted = link.AspNetPostBack.GetForm();
            Assert.Equal("ctl00$tabs$lnkGrades", posted.GetElementValue("__EVENTTARGET"));
            Assert.Equal("Page$2", posted.GetElementValue("__EVENTARGUMENT"));
            Assert.Equal("vs&1", posted.GetElementValue("__VIEWSTATE"));
            Assert.Equal("", form.GetElementValue("__EVENTTARGET"));

            // A postback for the select sets the select's own value as well as the target.
            var semester = new AspNetPostBack(form, "ctl00$ddlSemester", "1").GetForm();
            Assert.Equal("ctl00$ddlSemester", semester.GetElementValue("__EVENTTARGET"));
            Assert.Equal("1", semester.GetElementValue("ctl00$ddlSemester"));
        }

        [Fact]
        public void PlainLinkGivesGetFormAndBrokenScriptIsNoPostBack()
        {
            var html = new Html("http://example.test/app/Default.aspx", Page);
            var form = html.Forms.AspNetForm();

            var plain = new AspNetHyperlink(form, "Other", html.Find("a#plain").GetDecodedAttributeValue("href"));
            Assert.False(plain.IsAspNetPostBackScript);
            // A link that is not a postback becomes a GET form aimed at the link resolved against
            // the page URL.
            var get = plain.GetForm();
            Assert.Equal("GET", get.Method);
            Assert.Equal("http://example.test/app/Other.aspx?x=1", get.Action);

            // A truncated script, a null script and a postback on a control the form lacks are all
            // reported as not being a __doPostBack.
            Assert.False(new AspNetPostBackScript("__doPostBack(").IsDoPostBack);
            Assert.False(new AspNetPostBackScript(null).IsDoPostBack);
            Assert.False(new AspNetPostBack(form, "missing", "x").Script.IsDoPostBack);
        }
    }
}
