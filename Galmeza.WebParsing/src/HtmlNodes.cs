using HtmlAgilityPack;
using System.Collections.Generic;

namespace Galmeza.WebParsing
{
    /// <summary>
    /// Nodes matched by a CSS selector, in the order the selector found them.
    /// </summary>
    public class HtmlNodes : List<HtmlNode>
    {
        public HtmlNodes(List<HtmlNode> nodes) : base(nodes)
        {
        }

        /// <summary>
        /// Runs the selector below each node in turn and joins the results.
        /// </summary>
        public HtmlNodes Find(string cssSelector)
        {
            var result = new List<HtmlNode>();
            foreach (var node in this)
            {
                result.AddRange(node.Find(cssSelector));
            }

            return new HtmlNodes(result);
        }

        /// <summary>
        /// The immediate text of the first node, or null when there is none.
        /// </summary>
        public string ImmediateText()
        {
            return FirstNode.InnerTextImmediate();
        }

        /// <summary>
        /// The decoded attribute of the first node, or "" when there is none.
        /// </summary>
        public string GetDecodedAttributeValue(string name)
        {
            return FirstNode.GetDecodedAttributeValue(name);
        }

        private HtmlNode FirstNode
        {
            get { return Count > 0 ? this[0] : null; }
        }
    }
}
