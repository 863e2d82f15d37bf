using HtmlAgilityPack;
using System;
using System.Linq;
using System.Net;
using System.Text;
using Galmeza.Selectors;

namespace Galmeza.WebParsing
{
    /// <summary>
    /// Extensions to HtmlAgilityPack for easy query and manipulation of html. Build around Csss selectors.
    /// </summary>
    public static class HtmlAgilityPackExtensions
    {
        /// <summary>
        /// Returns html nodes that match the supplied CSS Selector string of the HtmlDocument
        /// </summary>
        /// <param name="document"></param>
        /// <param name="cssSelector"></param>
        /// <returns></returns>
        public static HtmlNodes Find(this HtmlDocument document, string cssSelector)
        {
            return Find(document.DocumentNode, cssSelector);
        }

        /// <summary>
        /// Returns html nodes that match the supplied CSS Selector string of the HtmlNode
        /// </summary>
        /// <param name="htmlNode"></param>
        /// <param name="cssSelector"></param>
        /// <returns></returns>
        public static HtmlNodes Find(this HtmlNode htmlNode, string cssSelector)
        {
            // The selector string is parsed each time this is called; nothing is cached between
            // calls.
            RootSelectors rootSelector = new RootSelectors(cssSelector);
            ISelectable<HtmlNode> selectable = new SelectableHtml();

            return new HtmlNodes(rootSelector.Find(htmlNode, selectable));
        }

        /// <summary>
        /// Safe version of GetAttributeValue. Does not throw an exception on null. Return empty string result.
        /// </summary>
        /// <param name="htmlNode">Node to access.</param>
        /// <param name="name">Attribute name.</param>
        /// <returns></returns>
        public static string GetAttributeValue(this HtmlNode htmlNode, string name)
        {
            if (htmlNode != null)
            {
                // Missing attributes come back as an empty string rather than null.
                return htmlNode.GetAttributeValue(name, "");
            }

            return "";
        }

        /// <summary>
        /// Safe version of GetAttributeValue that html-decodes the value. Does not throw an exception on null. Returns an empty string when missing.
        /// </summary>
        /// <param name="htmlNode">Node to access.</param>
        /// <param name="name">Attribute name.</param>
        /// <returns></returns>
        public static string GetDecodedAttributeValue(this HtmlNode htmlNode, string name)
        {
            return GetDecodedAttributeValue(htmlNode, name, "");
        }

        /// <summary>
        /// Safe version of GetAttributeValue that html-decodes the value. Does not throw an exception on null.
        /// </summary>
        /// <param name="htmlNode">Node to access.</param>
        /// <param name="name">Attribute name.</param>
        /// <param name="defaultValue">Value returned when the node or attribute is missing.</param>
        /// <returns></returns>
        public static string GetDecodedAttributeValue(this HtmlNode htmlNode, string name, string defaultValue)
        {
            if (htmlNode != null)
            {
                // The default is decoded along with any real value when the attribute is missing,
                // but it is returned as given when the node is null.
                return WebUtility.HtmlDecode(htmlNode.GetAttributeValue(name, defaultValue));
            }

            return defaultValue;
        }

        /// <summary>
        /// Safe version of InnerText that html-decodes text. Does not throw an exception on null.
        /// </summary>
        /// <param name="htmlNode">Node to access.</param>
        /// <returns></returns>
        public static string DecodedInnerText(this HtmlNode htmlNode)
        {
            if (htmlNode != null)
            {
                // Text nodes are decoded one at a time and the results joined, so every entity is
                // decoded exactly once.
                if (htmlNode.NodeType == HtmlNodeType.Text)
                {
                    return WebUtility.HtmlDecode(((HtmlTextNode)htmlNode).Text);
                }
                else if (htmlNode.NodeType == HtmlNodeType.Comment || !htmlNode.HasChildNodes)
                {
                    return string.Empty;
                }

                StringBuilder sb = new StringBuilder();
                foreach (HtmlNode childNode in htmlNode.ChildNodes)
                {
                    // Recurses into every descendant, so text from nested elements is included in
                    // document order.
                    sb.Append(DecodedInnerText(childNode));
                }

                return sb.ToString();
            }

            return null;
        }

        /// <summary>
        /// Safe version of InnerText that also trims whitespace from the result.
        /// </summary>
        /// <param name="htmlNode">Node to access.</param>
        /// <returns></returns>
        public static string TrimmedInnerText(this HtmlNode htmlNode)
        {
            // Calls on a null node go through, since DecodedInnerText gives null for them.
            return StringUtilities.Trim(htmlNode.DecodedInnerText());
        }

        /// <summary>
        /// Safe version of InnerTextImmediate that also trims whitespace from the result.
        /// </summary>
        /// <param name="htmlNode">Node to access.</param>
        /// <returns></returns>
        public static string TrimmedInnerTextImmediate(this HtmlNode htmlNode)
        {
            return StringUtilities.Trim(htmlNode.InnerTextImmediate());
        }

        /// <summary>
        /// Safe and more clear version of xxx.InnerText. Does not throw an exception on null. Returns just the immediate innerText.
        /// </summary>
        /// <param name="htmlNode">Node to access.</param>
        /// <returns></returns>
        public static string InnerTextImmediate(this HtmlNode htmlNode)
        {
            if (htmlNode != null)
            {
                if (htmlNode.NodeType == HtmlNodeType.Text)
                {
                    return WebUtility.HtmlDecode(((HtmlTextNode)htmlNode).Text);
                }
                else if (htmlNode.NodeType == HtmlNodeType.Comment)
                {
                    return ((HtmlCommentNode)htmlNode).Comment;
                }
                else if (!htmlNode.HasChildNodes)
                {
                    return string.Empty;
                }

                StringBuilder sb = new StringBuilder();
                foreach (HtmlNode childNode in htmlNode.ChildNodes)
                {
                    if (childNode.NodeType == HtmlNodeType.Text)
                    {
                        sb.Append(DecodedInnerText(childNode));
                    }
                }

                return sb.ToString();
            }

            return null;
        }

        /// <summary>
        /// Does node have one of the supplied css classes.
        /// </summary>
        /// <param name="htmlNode">Node to access.</param>
        /// <param name="classNames">Class names to find.</param>
        /// <returns></returns>
        public static bool HasCssClass(this HtmlNode htmlNode, params string[] classNames)
        {
            // Matching is exact and case-sensitive against each space-separated class.
            return (htmlNode != null && !string.IsNullOrEmpty(htmlNode.GetMatchingCssClassName(classNames)));
        }

        /// <summary>
        /// Returns the first css class of the html node that matches one of the supplied values
        /// </summary>
        /// <param name="htmlNode">Node to access.</param>
        /// <param name="classNames">Array of classnames to try</param>
        /// <returns></returns>
        public static string GetMatchingCssClassName(this HtmlNode htmlNode, params string[] classNames)
        {
            if (htmlNode != null)
            {
                // Get the decoded class value of the node.
                string classValue = htmlNode.GetDecodedAttributeValue("class");
                if (!string.IsNullOrEmpty(classValue))
                {
                    // Splitting on a single space leaves empty entries for runs of spaces; they
                    // match only an empty class name.
                    string[] classValues = classValue.Split(' ');

                    // Try and find each classname in the list of classnames.
                    foreach (string cv in classValues)
                    {
                        foreach (string cn in classNames)
                        {
                            if (cv == cn)
                            {
                                return cn;
                            }
                        }
                    }

                    return "";
                }
                else
                {
                    return "";
                }
            }

            return null;
        }
    }
}
