using Galmeza.WebAPIClient.Utilities;

namespace ParentConnectionMobile.Shared.Services
{
    public static class StringExtensions
    {
        /// <summary>
        /// The query part of a url, with or without its leading "?"; "" when there is none.
        /// </summary>
        public static string GetQueryString(this string url, bool includeQuestionMark)
        {
            int index = url == null ? -1 : url.IndexOf('?');
            if (index < 0)
                return "";
            return url.Substring(includeQuestionMark ? index : index + 1);
        }

        /// <summary>
        /// Base64 text decoded to a UTF-8 string.
        /// </summary>
        public static string Base64Decode(this string encoded)
        {
            return StreamUtilities.Base64DecodeString(encoded);
        }
    }
}
