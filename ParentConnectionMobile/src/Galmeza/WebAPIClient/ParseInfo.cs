namespace Galmeza.WebAPIClient {
    /// <summary>
    /// Splits a text at the first occurrence of a delimiter. Either part may keep the delimiter;
    /// when it is missing, the parts take the given defaults (the whole text on the left).
    /// </summary>
    public class ParseInfo {
        public string LeftPart { get; private set; }
        public string RightPart { get; private set; }
        public bool DelimeterFound { get; private set; }

        public ParseInfo(string text, string delimiter)
            : this(text, delimiter, false, false) {
        }

        public ParseInfo(string text, string delimiter, bool leftIncludesDelimiter, bool rightIncludesDelimiter)
            : this(text, delimiter, leftIncludesDelimiter, rightIncludesDelimiter, text, "") {
        }

        public ParseInfo(string text, string delimiter, bool leftIncludesDelimiter, bool rightIncludesDelimiter, string leftIfNotFound, string rightIfNotFound) {
            int index = string.IsNullOrEmpty(text) || string.IsNullOrEmpty(delimiter) ? -1 : text.IndexOf(delimiter, System.StringComparison.Ordinal);
            DelimeterFound = index > -1;
            if (!DelimeterFound) {
                LeftPart = leftIfNotFound;
                RightPart = rightIfNotFound;
                return;
            }

            int rightStart = index + delimiter.Length;
            LeftPart = text.Substring(0, leftIncludesDelimiter ? rightStart : index);
            RightPart = text.Substring(rightIncludesDelimiter ? index : rightStart);
        }
    }
}
