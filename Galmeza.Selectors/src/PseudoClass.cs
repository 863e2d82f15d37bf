/*
 * Represents one parsed pseudo-class, such as :first-child or :not(...), and decides whether a
 * node satisfies it. Names are mapped to a PseudoClassType during parsing, and the raw argument
 * text is kept as Value. Matching dispatches on the type. The position kinds compute the node's
 * index and sibling count among the parent's document-element children. The nth kinds and :not
 * turn the argument into an NthEquation or a nested RootSelectors on first use and cache it.
 * Selector calls MatchesNode with the list of nodes already matched at its level.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galmeza.Selectors
{
    public class PseudoClass
    {
        private PseudoClassType p_classType;
        private string p_value;
        /// <summary>
        /// Built from p_value on the first nth match and reused afterwards; only the nth kinds
        /// touch it.
        /// </summary>
        private NthEquation p_equation;

        //Used only for the 'not' selector
        private RootSelectors p_rootSelector;

        #region Constructors

        public PseudoClassType ClassType
        {
            get { return p_classType; }
        }
        public string Value
        {
            get { return p_value; }
        }

        public PseudoClass(PseudoClassType classType)
        {
            Init(classType);
        }

        public PseudoClass(PseudoClassType classType, string value)
        {
            Init(classType, value);
        }

        /// <summary>
        /// The name is lowercased before the switch, so ":First-Child" also works. Only contains,
        /// not and the nth kinds keep their argument; the others store an empty Value. Names not
        /// listed here, such as nth-of-type, throw NotImplementedException while the selector
        /// string is parsed.
        /// </summary>
        public PseudoClass(string name, string value)
        {
            switch (name.ToLower())
            {
                case "checked":
                    Init(PseudoClassType.Checked);
                    break;
                case "contains":
                    Init(PseudoClassType.Contains, value);
                    break;
                case "disabled":
                    Init(PseudoClassType.Disabled);
                    break;
                case "empty":
                    Init(PseudoClassType.Empty);
                    break;
                case "enabled":
                    Init(PseudoClassType.Enabled);
                    break;
                case "first-child":
                    Init(PseudoClassType.FirstChild);
                    break;
                case "first":
                    Init(PseudoClassType.First);
                    break;
                case "first-of-type":
                    Init(PseudoClassType.FirstOfType);
                    break;
                case "in-range":
                    Init(PseudoClassType.InRange);
                    break;
                case "last-child":
                    Init(PseudoClassType.LastChild);
                    break;
                case "last-of-type":
                    Init(PseudoClassType.LastOfType);
                    break;
                case "link":
                    Init(PseudoClassType.Link);
                    break;
                case "not":
                    Init(PseudoClassType.Not, value);
                    break;
                case "nth-child":
                    Init(PseudoClassType.NthChild, value);
                    break;
                case "nth-last-child":
                    Init(PseudoClassType.NthLastChild, value);
                    break;
                case "nth-last-of-type":
                    Init(PseudoClassType.NthLastOfType, value);
                    break;
                case "only-child":
                    Init(PseudoClassType.OnlyChild);
                    break;
                case "only-of-type":
                    Init(PseudoClassType.OnlyOfType);
                    break;
                case "optional":
                    Init(PseudoClassType.Optional);
                    break;
                case "out-of-range":
                    Init(PseudoClassType.OutOfRange);
                    break;
                case "required":
                    Init(PseudoClassType.Required);
                    break;
                case "root":
                    Init(PseudoClassType.Root);
                    break;
                case "parent":
                    Init(PseudoClassType.Parent);
                    break;
                case "selected":
                    Init(PseudoClassType.Selected);
                    break;

                //Any other name is not supported
                default:
                    throw new NotImplementedException();
            }
        }

        private void Init(PseudoClassType classType)
        {
            // Kinds without an argument store an empty string as their Value.
            Init(classType, "");
        }

        private void Init(PseudoClassType classType, string value)
        {
            p_classType = classType;
            p_value = value;
        }

        #endregion Constructors

        /// <summary>
        /// The sibling count can differ on each call, so only the parsed equation is cached and
        /// Eval runs every time.
        /// </summary>
        private List<int> EvalNthEquation(int count)
        {
            //Lazily initialize the nth equation
            if(p_equation == null)
            {
                p_equation = new NthEquation(p_value);
            }

            return p_equation.Eval(count);
        }

        /// <summary>
        /// Treats the argument as a full selector list: each comma group is a hierarchy. The node
        /// matches when every selector in some group matches the node itself. Combinators in the
        /// argument are not followed, so ":not(ul li)" requires both ul and li to hold for the same
        /// node. A group with no selectors never matches.
        /// </summary>
        private bool MatchesSelector<T>(List<T> currentNodes, T node, ISelectable<T> selectable)
        {
            //Lazily initialize the root selectors
            if(p_rootSelector == null)
            {
                p_rootSelector = new RootSelectors(p_value);
            }

            //Loop through all the selectors, return true as soon as one of them matches
            foreach (var hierarchy in p_rootSelector)
            {
                bool selectorMatch = false;
                foreach (var selector in hierarchy)
                {
                    if (selector.MatchesNode(currentNodes, node, selectable))
                    {
                        selectorMatch = true;
                    }
                    else
                    {
                        selectorMatch = false;
                        break;
                    }
                }
                if(selectorMatch)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// currentNodes is the list that Selector.GetMatchingNodes is still filling at this level;
        /// :first and :not depend on it.
        /// </summary>
        public bool MatchesNode<T>(List<T> currentNodes, T node, ISelectable<T> selectable)
        {
            switch (this.ClassType)
            {
                case PseudoClassType.Checked:

                    //Only allow checked check against input and option elements
                    switch (selectable.GetTagName(node).ToLower())
                    {
                        case "input":
                            return selectable.ContainsAttribute(node, "checked");
                        // For an option element, the selected attribute counts as checked.
                        case "option":
                            return selectable.ContainsAttribute(node, "selected");
                        default:
                            return false;
                    }

                case PseudoClassType.Contains:
                    // Only the node's own text is searched, using an ordinal, case-sensitive
                    // IndexOf. Null or empty text never matches and falls through to return false.
                    string immediateText = selectable.GetImmediateText(node);
                    if (!string.IsNullOrEmpty(immediateText) && immediateText.IndexOf(this.Value, StringComparison.Ordinal) > -1)
                    {
                        return true;
                    }
                    break;

                case PseudoClassType.Disabled:
                    return selectable.ContainsAttribute(node, "disabled");

                case PseudoClassType.Empty:
                    return selectable.IsEmpty(node);

                case PseudoClassType.Enabled:
                    // Any node without a disabled attribute counts as enabled, whatever its tag.
                    return !selectable.ContainsAttribute(node, "disabled");

                case PseudoClassType.First:
                    // This is true only while nothing has been matched yet at this level, so
                    // :first keeps the first node in traversal order and rejects the rest.
                    return currentNodes.Count == 0;

                case PseudoClassType.FirstChild:
                    // A node without a parent gets index -1, so it is never a first child.
                    return (GetNodeIndex(node, selectable) == 0);

                case PseudoClassType.LastChild:
                    // Index and count both skip non-document-element children. With 3 element
                    // children, the last one has index 2, which equals 3 - 1. A parentless node
                    // gives -1 and -1, which fail the test.
                    int nodeIndex = GetNodeIndex(node, selectable);
                    int siblingNodesCount = GetSiblingNodeCount(node, selectable);
                    return (nodeIndex == (siblingNodesCount - 1));

                case PseudoClassType.NthChild:
                    //Get the index of the matching node relative to a flattened array of
                    //its sibling nodes
                    return MatchesNthEquation(
                        GetNodeIndex(node, selectable),
                        GetSiblingNodeCount(node, selectable), false);

                case PseudoClassType.NthLastChild:
                    return MatchesNthEquation(
                        GetNodeIndex(node, selectable),
                        GetSiblingNodeCount(node, selectable), true);

                case PseudoClassType.Link:
                    return (selectable.GetTagName(node).ToLower() == "a" && selectable.ContainsAttribute(node, "href"));

                case PseudoClassType.Not:
                    // The nodes matched so far are passed on, so a :first inside the argument
                    // refers to this level's list.
                    return !MatchesSelector(currentNodes, node, selectable);

                case PseudoClassType.OnlyChild:
                    // The count includes the node itself, so 1 means it has no element siblings; a
                    // parentless node gives -1 and fails.
                    return GetSiblingNodeCount(node, selectable) == 1;

                case PseudoClassType.Optional:
                    return !selectable.ContainsAttribute(node, "required");

                case PseudoClassType.Parent:
                    // This is the negation of IsEmpty, so whatever the provider counts as content
                    // decides both :parent and :empty.
                    return !selectable.IsEmpty(node);

                case PseudoClassType.Required:
                    return selectable.ContainsAttribute(node, "required");

                case PseudoClassType.Root:
                    return selectable.IsRoot(node);

                case PseudoClassType.Selected:
                    // Unlike :checked, this accepts only option elements.
                    string tagName = selectable.GetTagName(node).ToLower();
                    return (tagName == "option" && selectable.ContainsAttribute(node, "selected"));

                //Below are the pseudo-classes which are not supported
                case PseudoClassType.InRange:
                case PseudoClassType.OnlyOfType:
                case PseudoClassType.FirstOfType:
                case PseudoClassType.LastOfType:
                case PseudoClassType.NthLastOfType:
                case PseudoClassType.NthOfType:
                // OutOfRange has no case either, so it also reaches this default and throws at
                // match time, even though the name constructor accepts it.
                default:
                    throw new NotImplementedException();
            }

            // Reached only from the Contains case when the text test fails; every other case
            // returns or throws.
            return false;
        }

        /// <summary>
        /// Returns the node's 0-based position among the parent's direct children for which
        /// IsDocumentElement is true. Children are matched by reference identity. Returns -1 when
        /// there is no parent or the node is not among those children.
        /// </summary>
        private int GetNodeIndex<T>(T node, ISelectable<T> selectable)
        {
            T parentNode = selectable.GetParentNode(node);

            if (parentNode != null)
            {
                int documentElementIndex = -1;
                foreach (var descendentNode in selectable.GetDirectDescendents(parentNode))
                {
                    if (selectable.IsDocumentElement(descendentNode))
                    {
                        //This is a valid document element, increment the count
                        documentElementIndex++;

                        //If the current node matches the node we're checking, then
                        //we've found our location
                        if ((object)descendentNode == (object)node)
                        {
                            return documentElementIndex;
                        }
                    }
                }
                return -1;
            }
            return -1;
        }

        /// <summary>
        /// Counts the same children that GetNodeIndex walks, including the node itself, so index
        /// and count share one numbering; -1 means the node has no parent.
        /// </summary>
        private int GetSiblingNodeCount<T>(T node, ISelectable<T> selectable)
        {
            T parentNode = selectable.GetParentNode(node);

            if (parentNode != null)
            {
                int documentElementCount = 0;

                //Get the number of direct descendents for the parent node
                foreach (var descendentNode in selectable.GetDirectDescendents(parentNode))
                {
                    if (selectable.IsDocumentElement(descendentNode))
                    {
                        //This is a valid document element, increment the count
                        documentElementCount++;
                    }
                }
                return documentElementCount;
            }
            return -1;
        }

        /// <summary>
        /// The position is looked up with BinarySearch, which works because Eval returns an
        /// ascending list. For example, "2n+1" with count 5 gives [1, 3, 5], so position 3 matches
        /// and position 4 does not.
        /// </summary>
        private bool MatchesNthEquation(int index, int count, bool reverse)
        {
            // Converts the 0-based index to the 1-based position that the equation uses. Forward
            // adds 1; reverse computes count - index, so with 5 siblings index 4 gives 1 and index
            // 0 gives 5.
            if (reverse)
            {
                //Reverse the count
                index = count - index;
            }
            else
            {
                //Indices are zero based. Sum with one to fix
                index++;
            }

            //Get the array of matching array indices using the nth equation
            //and search for our value
            if (EvalNthEquation(count).BinarySearch(index) > -1)
            {
                return true;
            }
            return false;
        }
    }
}
