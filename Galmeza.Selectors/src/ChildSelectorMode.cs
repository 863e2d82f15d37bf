namespace Galmeza.Selectors
{
    /// <summary>
    /// Represents what Children a Selector should check against for its next level.
    /// </summary>
    public enum ChildSelectorMode
    {
        /// <summary>
        /// Selects all decendent elements of that type
        /// </summary>
        AllDescendants,

        /// <summary>
        /// Selects all elements that are the adjacent siblings of the application
        /// element (those element which are within the same parent element, and are
        /// right after this element in the element tree)
        /// </summary>
        AdjacentSiblings,

        /// <summary>
        /// Selects all of the direct child elements of a specific element
        /// </summary>
        DirectDescendants,

        /// <summary>
        /// Selects all next elements of the parent which are in the element tree.
        /// </summary>
        GeneralSiblings
    }
}
