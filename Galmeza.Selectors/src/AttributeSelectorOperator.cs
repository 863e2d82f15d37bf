namespace Galmeza.Selectors
{
    /// <summary>
    /// Represents the different types of attribute selectors.
    /// </summary>
    public enum AttributeSelectorOperator
    {
        /// <summary>
        /// Allows attribute checks where only existence in the dictionary matters.
        /// This includes all matches to '' and ' ' as per the specification.
        /// </summary>
        MatchAny,

        /// <summary>
        /// Allows for attribute checks where exact matches of the attribute in the
        /// node must exist.
        /// </summary>
        MatchExact,

        /// <summary>
        /// Allows for attribute checks where a match can try to find the string in
        /// a group of space separated attributes.
        /// </summary>
        MatchWords,

        /// <summary>
        /// Allows for attribute checks where an attribute of language is specified 
        /// in the selector which may exist either on it's own, or followed by a dash.
        /// </summary>
        MatchLanguage,

        /// <summary>
        /// Allows for attribute checks where an attribute can start with the string
        /// specified.
        /// </summary>
        MatchStartsWith,

        /// <summary>
        /// Allows for attribute checks where an attribute can end with the string
        /// specified.
        /// </summary>
        MatchEndsWith,

        /// <summary>
        /// Allows for attribute checks where an attribute can contain the string
        /// specified.
        /// </summary>
        MatchContains
    }
}
