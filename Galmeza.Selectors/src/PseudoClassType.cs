/*
 * Lists the pseudo-class kinds a PseudoClass can hold. NthOfType is never produced by the name
 * constructor, and the range and of-type kinds throw NotImplementedException when matched.
 */
namespace Galmeza.Selectors
{
    /// <summary>
    /// Lists all the PseudoClassTypes available
    /// </summary>
    public enum PseudoClassType
    {
        Checked = 0,
        Contains,
        Disabled,
        Empty,
        Enabled,
        First,
        FirstChild,
        FirstOfType,
        InRange,
        LastChild,
        LastOfType,
        Link,
        Not,
        NthChild,
        NthLastChild,
        NthLastOfType,
        NthOfType,
        OnlyChild,
        OnlyOfType,
        Optional,
        OutOfRange,
        Parent,
        Required,
        Root,
        Selected
    }
}
