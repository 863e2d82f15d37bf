/*
 * One compound selector at one level of a hierarchy: an optional tag, class and id, plus lists of
 * attribute and pseudo-class conditions. It also has a ChildSelectorMode saying how candidates are
 * reached from the previous level's nodes. GetMatchingNodes walks from each input node along that
 * relation and keeps the candidates that MatchesNode accepts. MatchesNode requires every set
 * condition to hold. TempSelector fills the fields during parsing, and SelectorHierarchy chains
 * the results from level to level.
 */
using System;
using System.Collections.Generic;

namespace Galmeza.Selectors
{
    public class Selector
    {
        /// <summary>
        /// A null or empty value means MatchesNode skips that check.
        /// </summary>
        public string TagName;
        public string ClassName;
        public string ElementId;

        private List<AttributeSelector> p_attributes;
        private List<PseudoClass> p_pseudoClasses;

        /// <summary>
        /// When not set, this holds AllDescendants, the first enum member.
        /// </summary>
        public ChildSelectorMode ChildSelectorMode;

        public List<AttributeSelector> Attributes
        {
            get { return p_attributes; }
        }
        public List<PseudoClass> PseudoClasses
        {
            get { return p_pseudoClasses; }
        }
        public Selector()
        {
            p_attributes = new List<AttributeSelector>();
            p_pseudoClasses = new List<PseudoClass>();
        }

        /// <summary>
        /// Each node is added once, even when several input nodes share it as a descendant or
        /// sibling.
        /// </summary>
        public List<T> GetMatchingNodes<T>(List<T> nodes, ISelectable<T> selectable)
        {
            List<T> matchingNodes = new List<T>();
            // matchingNodes is shared across all input nodes and is also passed to MatchesNode as
            // the current list, so :first accepts only the first candidate found over the whole
            // level.
            foreach (var node in nodes)
            {
                switch (this.ChildSelectorMode)
                {
                    case ChildSelectorMode.AllDescendants:
                        var allDescendents = selectable.GetAllDescendents(node);
                        foreach (var descendent in allDescendents)
                        {
                            // The Contains check runs before MatchesNode, so a node already
                            // collected from an earlier input node is not tested again.
                            if (!matchingNodes.Contains(descendent) && MatchesNode(matchingNodes, descendent, selectable))
                            {
                                matchingNodes.Add(descendent);
                            }
                        }
                        break;
                    case ChildSelectorMode.AdjacentSiblings:
                        var adjacentSiblings = selectable.GetAdjacentSiblings(node);
                        foreach (var sibling in adjacentSiblings)
                        {
                            if (MatchesNode(matchingNodes, sibling, selectable))
                            {
                                matchingNodes.Add(sibling);
                            }
                        }
                        break;

                    case ChildSelectorMode.DirectDescendants:
                        var directDescendents = selectable.GetDirectDescendents(node);
                        foreach (var descendent in directDescendents)
                        {
                            if (MatchesNode(matchingNodes, descendent, selectable))
                            {
                                matchingNodes.Add(descendent);
                            }
                        }
                        break;

                    case ChildSelectorMode.GeneralSiblings:
                        var generalSiblings = selectable.GetGeneralSiblings(node);
                        foreach (var sibling in generalSiblings)
                        {
                            if (!matchingNodes.Contains(sibling) && MatchesNode(matchingNodes, sibling, selectable))
                            {
                                matchingNodes.Add(sibling);
                            }
                        }
                        break;
                }
            }

            return matchingNodes;
        }

        /// <summary>
        /// Checks run in the order tag, class, id, attributes and pseudo-classes, returning false
        /// at the first failure. match starts false and only a check sets it, so a selector with no
        /// conditions matches nothing. An example is one built from "[]", whose empty attribute is
        /// dropped.
        /// </summary>
        public bool MatchesNode<T>(List<T> currentNodes, T node, ISelectable<T> selectable)
        {
            //Check as many properties of the node as we need to
            bool match = false;

            if (!string.IsNullOrEmpty(this.TagName))
            {
                // The tag name is compared ignoring case, and '*' matches any tag.
                match = this.TagName.Equals("*", StringComparison.Ordinal) || this.TagName.Equals(selectable.GetTagName(node), StringComparison.OrdinalIgnoreCase);

                if(!match)
                {
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(this.ClassName))
            {
                // This is a whole-word ordinal match against the class list, so class "btn
                // primary" matches "primary" but not "prim". A null class string gives no words
                // and fails.
                match = selectable.GetClassName(node).ContainsWholeWord(this.ClassName, StringComparison.Ordinal);

                if(!match)
                {
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(this.ElementId))
            {
                // string.Equals here is ordinal and case-sensitive.
                match = this.ElementId.Equals(selectable.GetElementId(node));

                if(!match)
                {
                    return false;
                }
            }

            //Check the attributes
            foreach (var attribute in p_attributes)
            {
                match = attribute.MatchesNode(node, selectable);
                if (!match)
                {
                    return false;
                }
            }

            //Check the pseudo-classes
            if (p_pseudoClasses.Count > 0)
            {
                foreach (var pseudoClass in p_pseudoClasses)
                {
                    // Pseudo-classes run last and receive the list of nodes already accepted at
                    // this level.
                    match = pseudoClass.MatchesNode(currentNodes, node, selectable);
                    if (!match)
                    {
                        return false;
                    }
                }
            }

            //If we haven't got stuck anywhere, then we got a match
            return match;
        }
    }
}
