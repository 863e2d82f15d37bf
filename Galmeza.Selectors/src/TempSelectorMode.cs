namespace Galmeza.Selectors
{
    /// <summary>
    /// Represents the contextual mode of a Selector while it is being processed.
    /// </summary>
    internal enum TempSelectorMode
    {
        /// <summary>
        /// Parsing of every selector starts in TagName mode.
        /// </summary>
        TagName,
        ClassName,
        ElementId,
        Attributes,
        PseudoClass
    }
}
