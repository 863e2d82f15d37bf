/*
 * Parses a selector string into comma-separated groups and runs them against a tree. The
 * constructor walks the text one character at a time, filling a mutable TempSelector. A space
 * closes the current selector into the current SelectorHierarchy, and a comma closes that
 * hierarchy into this list. Combinator characters set how the selector being built is reached from
 * the previous one. An open attribute bracket or unbalanced pseudo-class parentheses capture every
 * character, so spaces and commas inside them do not split the selector. Find runs each hierarchy
 * from a start node and concatenates the results.
 */
using System.Collections.Generic;
using System.Linq;

namespace Galmeza.Selectors
{
    public class RootSelectors : List<SelectorHierarchy>
    {
        /// <summary>
        /// Trace of "div &gt; p": d, i and v fill TagName, and the space stores the div selector
        /// and starts a fresh one. The '&gt;' marks that fresh selector DirectDescendants, and the
        /// second space is ignored because nothing is built yet. The p then fills its TagName,
        /// giving the hierarchy [div (AllDescendants), p (DirectDescendants)].
        /// </summary>
        public RootSelectors(string selector)
        {
            char[] chars = selector.ToCharArray();
            char curChar;
            //Create the temporary selector
            TempSelector thisSelector = new TempSelector();

            //Create the selector hierarchy and add it to the selector collection
            SelectorHierarchy thisHierarchy = new SelectorHierarchy();

            for(int i = 0; i < chars.Length; i++)
            {
                curChar = chars[i];
                bool processChar = true;
                // While an attribute has not seen its ']', or a pseudo-class has more '(' than
                // ')', each character belongs to that part. For example, in "[title=a b]" the
                // space goes into the value instead of splitting the selector.
                switch (thisSelector.SelectorMode)
                {
                    case TempSelectorMode.Attributes:
                        if (!thisSelector.CurrentAttribute.IsFinished())
                        {
                            thisSelector.CurrentAttribute.Append(curChar);
                            processChar = false;
                        }
                        break;
                    case TempSelectorMode.PseudoClass:
                        if (thisSelector.CurrentPseudoClass.InParenthesis())
                        {
                            thisSelector.CurrentPseudoClass.Append(curChar);
                            processChar = false;
                        }
                        break;
                }

                if(processChar)
                {
                    switch (curChar)
                    {
                        case ' ':
                            // Leading or repeated spaces do nothing, because an empty TempSelector
                            // is not stored.
                            if (thisSelector.Length() > 0)
                            {
                                thisHierarchy.Add(thisSelector.ToSelector());
                                thisSelector = new TempSelector();
                            }
                            break;
                        case '>':
                        case '<':
                            // '<' is treated the same as '>'.
                            thisSelector.ChildSelectorMode = ChildSelectorMode.DirectDescendants;
                            break;
                        case '+':
                            thisSelector.ChildSelectorMode = ChildSelectorMode.AdjacentSiblings;
                            break;
                        case '~':
                            if (thisSelector.SelectorMode == TempSelectorMode.Attributes)
                            {
                                thisSelector.CurrentAttribute.Append(curChar);
                            }
                            else
                            {
                                thisSelector.ChildSelectorMode = ChildSelectorMode.GeneralSiblings;
                            }
                            break;
                        case '.':
                            // Later plain characters go to ClassName until another mode character
                            // appears.
                            thisSelector.SetMode(TempSelectorMode.ClassName);
                            break;
                        case ',':
                            // A comma ends both the selector and the hierarchy, so "h1, h2" gives
                            // two hierarchies of one selector each.
                            if (thisSelector.Length() > 0)
                            {
                                thisHierarchy.Add(thisSelector.ToSelector());
                                thisSelector = new TempSelector();
                            }
                            if (thisHierarchy.Count > 0)
                            {
                                this.Add(thisHierarchy);
                                thisHierarchy = new SelectorHierarchy();
                            }
                            break;
                        case '#':
                            thisSelector.SetMode(TempSelectorMode.ElementId);
                            break;
                        case ':':
                            // Each ':' starts a new TempPseudoClass. The '(' of an argument goes
                            // through the default branch below, and from then on InParenthesis
                            // captures everything up to the matching ')'.
                            thisSelector.SetMode(TempSelectorMode.PseudoClass);
                            thisSelector.CurrentPseudoClass = new TempPseudoClass();
                            thisSelector.PseudoClasses.Add(thisSelector.CurrentPseudoClass);
                            break;
                        case '[':
                            thisSelector.SetMode(TempSelectorMode.Attributes);
                            // The new attribute receives characters through the capture check
                            // above until its ']' arrives.
                            thisSelector.CurrentAttribute = new TempAttributeSelector();
                            thisSelector.Attributes.Add(thisSelector.CurrentAttribute);
                            break;
                        case ']':
                            thisSelector.CurrentAttribute.Append(curChar);
                            break;

                        //Any other characters that match the default
                        default:
                            // Ordinary characters go to whichever part the last mode character
                            // selected. A selector starts in TagName mode, so "a.b" gives tag a
                            // and class b.
                            switch (thisSelector.SelectorMode)
                            {
                                case TempSelectorMode.TagName:
                                    thisSelector.TagName.Append(curChar);
                                    break;
                                case TempSelectorMode.ClassName:
                                    thisSelector.ClassName.Append(curChar);
                                    break;
                                case TempSelectorMode.ElementId:
                                    thisSelector.ElementId.Append(curChar);
                                    break;
                                case TempSelectorMode.PseudoClass:
                                    thisSelector.CurrentPseudoClass.Append(curChar);
                                    break;
                                case TempSelectorMode.Attributes:
                                    thisSelector.CurrentAttribute.Append(curChar);
                                    break;
                            }
                            break;
                    }
                }
            }

            // The text ends without a separator, so the last selector and hierarchy are stored
            // here; an empty or all-space string leaves the list empty.
            if (thisSelector.Length() > 0)
            {
                thisHierarchy.Add(thisSelector.ToSelector());
                thisSelector = new TempSelector();
            }

            if (thisHierarchy.Count > 0)
            {
                this.Add(thisHierarchy);
                thisHierarchy = new SelectorHierarchy();
            }
        }

        /// <summary>
        /// Each hierarchy starts from the same node, and its results are appended in hierarchy
        /// order; nodes returned by more than one hierarchy are not removed.
        /// </summary>
        public List<T> Find<T>(T node, ISelectable<T> selectable)
        {
            List<T> selectedNodes = new List<T>();

            foreach(var hierarchy in this)
            {
                List<T> matchingNodes = hierarchy.GetMatchingNodes<T>(node, selectable);
                if(matchingNodes != null && matchingNodes.Count > 0)
                {
                    foreach(var matchingNode in matchingNodes)
                    {
                        selectedNodes.Add(matchingNode);
                    }
                }
            }

            return selectedNodes;
        }
    }
}
