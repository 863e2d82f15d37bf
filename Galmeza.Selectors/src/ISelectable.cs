/*
 * Lets the selector engine query any tree type T for navigation, names, attributes, text and
 * emptiness; Selector, AttributeSelector and PseudoClass make all their checks through it.
 */
using System;
using System.Collections.Generic;

namespace Galmeza.Selectors
{
    public interface ISelectable<T>
    {
        IEnumerable<T> GetDirectDescendents(T node);
        IEnumerable<T> GetAllDescendents(T node);
        IEnumerable<T> GetAdjacentSiblings(T node);
        IEnumerable<T> GetGeneralSiblings(T node);
        T GetParentNode(T node);
        /// <summary>
        /// PseudoClass counts only the children for which this returns true when it works out child
        /// positions and sibling counts.
        /// </summary>
        bool IsDocumentElement(T node);
        string GetTagName(T node);
        string GetElementId(T node);
        string GetClassName(T node);
        bool ContainsAttribute(T node, string name);
        string GetAttributeValue(T node, string name, string defaultValue);
        bool IsRoot(T node);
        bool IsEmpty(T node);
        String GetImmediateText(T node);
    }
}
