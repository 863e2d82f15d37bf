/*
 * Represents a link found on a page together with the form it belongs to, and turns following it
 * into a form to submit. When the href holds an ASP.NET __doPostBack call that evaluates
 * successfully, GetForm hands off to a lazily built AspNetPostBack, which returns a copy of the
 * owning form with the postback fields filled. Otherwise it builds a plain GET form aimed at the
 * href.
 */
using System;

namespace Galmeza.WebParsing
{
    public class AspNetHyperlink
    {
        private HtmlForm p_form;
        private string p_text;
        private string p_href;
        /// <summary>
        /// Set once the postback wrapper is built, so the href is parsed at most once per link.
        /// </summary>
        private bool p_aspNetPostBackInitialized;
        private AspNetPostBack p_aspNetPostBack;

        public HtmlForm Form { get { return p_form; } }
        public string Text { get { return p_text; } }
        public string Href { get { return p_href; } }

        public AspNetHyperlink(HtmlForm form, string text, string href)
        {
            p_form = form;
            p_text = text;
            p_href = href;
        }

        public bool IsAspNetPostBackScript
        {
            get { return AspNetPostBack.Script.IsDoPostBack; }
        }

        public AspNetPostBack AspNetPostBack
        {
            get
            {
                if (!p_aspNetPostBackInitialized)
                {
                    p_aspNetPostBack = new AspNetPostBack(p_form, Href);
                    p_aspNetPostBackInitialized = true;
                }

                return p_aspNetPostBack;
            }
        }

        /// <summary>
        /// True when the link text equals any given string, ignoring case; an empty argument list
        /// gives false.
        /// </summary>
        public bool MatchesText(params string[] text)
        {
            foreach (var t in text)
            {
                if (String.Equals(Text, t, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public HtmlForm GetForm()
        {
            if (IsAspNetPostBackScript)
            {
                return AspNetPostBack.GetForm();
            }

            var form = new HtmlForm { Method = "GET", BaseUrl = p_form.BaseUrl };
            form.Action = UrlUtilities.GetRelativeUrl(form.BaseUrl, Href);
            return form;
        }
    }
}
