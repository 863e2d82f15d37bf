using HtmlAgilityPack;
using System;
using System.Collections.Generic;

namespace Galmeza.WebParsing
{
    /// <summary>
    /// Attempt to parse html, not always correctly. At least tries to get the content like titles.
    /// </summary>
    public class Html
    {
        private string p_url;
        private string p_html;
        private string p_originalString;
        private HtmlForms p_forms;
        private HtmlDocument p_document;

        /// <summary>
        /// Url
        /// </summary>
        public string Url { get { return p_url; } }

        /// <summary>
        /// Raw html 
        /// </summary>
        public string RawHtml 
        { 
            get { return p_html; }
            // Setting the markup resets the cached document and forms, so both are parsed again
            // from the new text on next access.
            set { initHtml(value); }
        }

        /// <summary>
        /// Html string as originally supplied
        /// </summary>
        public string OriginalString { get { return p_originalString; } }


        /// <summary>
        /// All forms on the page
        /// </summary>
        public HtmlForms Forms
        {
            get
            {
                // Forms are parsed from Document on first access and kept until RawHtml is set
                // again.
                if (p_forms == null)
                {
                    p_forms = new HtmlForms(p_url, Document);
                }

                return p_forms;
            }
        }

        /// <summary>
        /// HtmlDocument, loads document from HTML
        /// </summary>
        public HtmlDocument Document
        {
            get
            {
                // The document is parsed lazily on first access and reused after that.
                if (p_document == null)
                {
                    p_document = HtmlUtility.ParseHtml(p_html);
                }
                
                return p_document;
            }
        }

        /// <summary>
        /// Construct a Html object, passing in the url and html
        /// </summary>
        /// <param name="url"></param>
        /// <param name="html"></param>
        public Html(string url, string html)
        {
            p_url = url;
            
            initHtml(html);
        }

        /// <summary>
        /// Clears the caches first so no forms or document from earlier markup survive the reset.
        /// </summary>
        private void initHtml(string html)
        {
            p_forms = null;
            p_document = null;

            // The text is kept exactly as given, including null or whitespace, before any
            // substitution.
            p_originalString = html;

            // Ensure there is atleast a container
            if(string.IsNullOrWhiteSpace(html))
            {
                // Blank or null input becomes an empty skeleton page, so parsing and selector
                // queries always have a root to work on while OriginalString still shows what came
                // in.
                html = "<html><head></head><body></body></html>";
            }

            p_html = html;
        }

        /// <summary>
        /// Gets the text inbetween prefix and suffix, using current culture comparison
        /// </summary>
        /// <param name="index">Starting index</param>
        /// <param name="prefix">Substring to look for</param>
        /// <param name="suffix">Substring to look for</param>
        /// <returns></returns>
        public string GetStringInBetween(int index, string prefix, string suffix)
        {
            return GetStringInBetween(index, prefix, suffix, true, StringComparison.CurrentCulture, null);
        }

        /// <summary>
        /// Gets the text inbetween prefix and suffix, using current culture comparison
        /// </summary>
        /// <param name="index">Starting index</param>
        /// <param name="prefix">Substring to look for</param>
        /// <param name="suffix">Substring to look for</param>
        /// <param name="removePrefixAndSuffix">Should the prefix and suffix be removed?</param>
        /// <returns></returns>
        public string GetStringInBetween(int index, string prefix, string suffix, bool removePrefixAndSuffix)
        {
            return GetStringInBetween(index, prefix, suffix, removePrefixAndSuffix, StringComparison.CurrentCulture, null);
        }

        /// <summary>
        /// Gets the text inbetween prefix and suffix
        /// </summary>
        /// <param name="index">Starting index</param>
        /// <param name="prefix">Substring to look for</param>
        /// <param name="suffix">Substring to look for</param>
        /// <param name="removePrefixAndSuffix">Should the prefix and suffix be removed?</param>
        /// <param name="comparisonType">Enum that controls how strings are compared. System.StringComparison.OrdinalIgnoreCase</param>
        /// <returns></returns>
        public string GetStringInBetween(int index, string prefix, string suffix, bool removePrefixAndSuffix, StringComparison comparisonType)
        {
            return GetStringInBetween(index, prefix, suffix, removePrefixAndSuffix, comparisonType, null);
        }

        /// <summary>
        /// Gets the text inbetween prefix x and suffix y.
        /// </summary>
        /// <param name="index">Starting index.</param>
        /// <param name="prefix">Prefix text.</param>
        /// <param name="suffix">Suffix text.</param>
        /// <param name="removePrefixAndSuffix">should the original prefix and suffix be removed from the string.</param>
        /// <param name="comparisonType">How strings should be compared.</param>
        /// <param name="defaultValue">Returned value if nothing is found.</param>
        /// <returns></returns>
        public string GetStringInBetween(int index, string prefix, string suffix, bool removePrefixAndSuffix, StringComparison comparisonType, string defaultValue)
        {
            // Searches the stored markup, which is the skeleton page when the input was blank, not
            // OriginalString.
            return StringUtilities.GetStringInBetween(index, p_html, prefix, suffix, removePrefixAndSuffix, comparisonType, defaultValue);
        }

        /// <summary>
        /// Gets list of all strings inbetween prefix and suffix, current culture comparison.
        /// </summary>
        /// <param name="prefix">Starting text.</param>
        /// <param name="suffix">Ending text.</param>
        /// <returns></returns>
        public System.Collections.Generic.List<string> GetStringsInBetween(string prefix, string suffix)
        {
            // A count of 0 is passed through by each overload that leaves it out.
            return GetStringsInBetween(prefix, suffix, true, StringComparison.CurrentCulture, 0);
        }

        /// <summary>
        /// Gets list of all strings inbetween prefix and suffix
        /// </summary>
        /// <param name="prefix">Starting text.</param>
        /// <param name="suffix">Ending text.</param>
        /// <param name="removePrefixAndSuffix">when true, removes the matching prefix and suffix</param>
        /// <returns></returns>
        public System.Collections.Generic.List<string> GetStringsInBetween(string prefix, string suffix, bool removePrefixAndSuffix)
        {
            return GetStringsInBetween(prefix, suffix, removePrefixAndSuffix, StringComparison.CurrentCulture, 0);
        }

        /// <summary>
        /// Gets list of all strings inbetween prefix and suffix
        /// </summary>
        /// <param name="prefix">Starting text.</param>
        /// <param name="suffix">Ending text.</param>
        /// <param name="removePrefixAndSuffix">when true, removes the matching prefix and suffix</param>
        /// <param name="comparisonType">enum that controls how strings are compared. System.StringComparison.OrdinalIgnoreCase :  like vb.net with true</param>
        /// <returns></returns>
        public System.Collections.Generic.List<string> GetStringsInBetween(string prefix, string suffix, bool removePrefixAndSuffix, StringComparison comparisonType)
        {
            return GetStringsInBetween(prefix, suffix, removePrefixAndSuffix, comparisonType, 0);
        }

        /// <summary>
        /// Gets list of all strings inbetween prefix and suffix
        /// </summary>
        /// <param name="prefix">Starting text.</param>
        /// <param name="suffix">Ending text.</param>
        /// <param name="removePrefixAndSuffix">when true, removes the matching prefix and suffix</param>
        /// <param name="comparisonType">enum that controls how strings are compared. System.StringComparison.OrdinalIgnoreCase :  like vb.net with true</param>
        /// <param name="count">Number of items to return</param>
        /// <returns></returns>
        public System.Collections.Generic.List<string> GetStringsInBetween(string prefix, string suffix, bool removePrefixAndSuffix, StringComparison comparisonType, int count)
        {
            return StringUtilities.GetStringsInBetween(p_html, prefix, suffix, removePrefixAndSuffix, comparisonType, count);
        }

        /// <summary>
        /// Runs a CSS selector over the whole parsed document.
        /// </summary>
        public HtmlNodes Find(string cssSelector)
        {
            return Document.Find(cssSelector);
        }

        /// <summary>
        /// Resolves the given URL against this page's URL.
        /// </summary>
        public string RelativeUrl(string url)
        {
            return UrlUtilities.GetRelativeUrl(p_url, url);
        }
    }
}
