/*
 * Adapts HtmlAgilityPack nodes to the ISelectable interface for the Galmeza.Selectors engine. The
 * navigation members walk the node tree and filter it through IsDocumentElement. The tag, id,
 * class and attribute members read the node's own attributes, each with its own default when the
 * attribute is absent.
 */
using Galmeza.Selectors;
using HtmlAgilityPack;
using System.Collections.Generic;
using System.Linq;

namespace Galmeza.WebParsing
{
    /// <summary>
    /// Lets the selector engine walk HtmlAgilityPack nodes. Only elements are handed out as
    /// children and siblings, so text and comments never match a selector.
    /// </summary>
    public class SelectableHtml : ISelectable<HtmlNode>
    {
        public IEnumerable<HtmlNode> GetDirectDescendents(HtmlNode node)
        {
            return node.ChildNodes.Where(IsDocumentElement);
        }

        public IEnumerable<HtmlNode> GetAllDescendents(HtmlNode node)
        {
            return node.Descendants().Where(IsDocumentElement);
        }

        public IEnumerable<HtmlNode> GetAdjacentSiblings(HtmlNode node)
        {
            // Takes only the first element after the node, skipping any text or comments in
            // between; for <a/> text <b/>, a yields b.
            return GetGeneralSiblings(node).Take(1);
        }

        public IEnumerable<HtmlNode> GetGeneralSiblings(HtmlNode node)
        {
            // The loop yields lazily, so Take(1) above stops walking at the first element it
            // finds.
            for (var sibling = node.NextSibling; sibling != null; sibling = sibling.NextSibling)
            {
                if (IsDocumentElement(sibling))
                {
                    yield return sibling;
                }
            }
        }

        public HtmlNode GetParentNode(HtmlNode node)
        {
            return node.ParentNode;
        }

        public bool IsDocumentElement(HtmlNode node)
        {
            return node.NodeType == HtmlNodeType.Element;
        }

        public string GetTagName(HtmlNode node)
        {
            return node.Name ?? "";
        }

        public string GetElementId(HtmlNode node)
        {
            // Gives null, not an empty string, when there is no id attribute, unlike GetClassName,
            // which falls back to "".
            return node.GetAttributeValue("id", null);
        }

        public string GetClassName(HtmlNode node)
        {
            return node.GetAttributeValue("class", "");
        }

        public bool ContainsAttribute(HtmlNode node, string name)
        {
            return node.Attributes.Contains(name);
        }

        public string GetAttributeValue(HtmlNode node, string name, string defaultValue)
        {
            return node.GetAttributeValue(name, defaultValue);
        }

        public bool IsRoot(HtmlNode node)
        {
            // True only for a top-level element whose parent is the document node itself.
            return node.ParentNode != null && node.ParentNode.NodeType == HtmlNodeType.Document;
        }

        public bool IsEmpty(HtmlNode node)
        {
            // Comment nodes do not count as content, so an element holding only a comment is
            // empty, while whitespace text still makes it non-empty.
            return !node.ChildNodes.Any(c => c.NodeType == HtmlNodeType.Element || c.NodeType == HtmlNodeType.Text);
        }

        public string GetImmediateText(HtmlNode node)
        {
            return node.InnerTextImmediate();
        }
    }
}
