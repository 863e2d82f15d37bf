using System;
using System.Collections.Generic;
using System.Text;

namespace Galmeza.WebParsing
{
    /// <summary>
    /// String helpers for scraping text out of pages.
    /// </summary>
    public static class StringUtilities
    {
        /// <summary>
        /// Null-safe Trim: null stays null.
        /// </summary>
        public static string Trim(string s)
        {
            return s?.Trim();
        }

        /// <summary>
        /// The text between the first prefix found at or after index and the next suffix after it,
        /// or defaultValue when either is missing.
        /// </summary>
        public static string GetStringInBetween(int index, string source, string prefix, string suffix, bool removePrefixAndSuffix, StringComparison comparisonType, string defaultValue)
        {
            int end;
            return GetStringInBetween(index, source, prefix, suffix, removePrefixAndSuffix, comparisonType, out end) ?? defaultValue;
        }

        /// <summary>
        /// Every text between a prefix and the next suffix, left to right; a count of 0 means no
        /// limit.
        /// </summary>
        public static List<string> GetStringsInBetween(string source, string prefix, string suffix, bool removePrefixAndSuffix, StringComparison comparisonType, int count)
        {
            var result = new List<string>();
            int index = 0;
            string s;
            while ((count == 0 || result.Count < count) && (s = GetStringInBetween(index, source, prefix, suffix, removePrefixAndSuffix, comparisonType, out index)) != null)
            {
                result.Add(s);
            }

            return result;
        }

        private static string GetStringInBetween(int index, string source, string prefix, string suffix, bool removePrefixAndSuffix, StringComparison comparisonType, out int end)
        {
            end = -1;
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(prefix) || string.IsNullOrEmpty(suffix) || index < 0 || index >= source.Length)
            {
                return null;
            }

            int start = source.IndexOf(prefix, index, comparisonType);
            if (start < 0)
            {
                return null;
            }

            int suffixStart = source.IndexOf(suffix, start + prefix.Length, comparisonType);
            if (suffixStart < 0)
            {
                return null;
            }

            end = suffixStart + suffix.Length;
            return removePrefixAndSuffix ? source.Substring(start + prefix.Length, suffixStart - start - prefix.Length) : source.Substring(start, end - start);
        }

        /// <summary>
        /// Replaces each prefix...suffix run, the delimiters included, with the replacement.
        /// </summary>
        public static string ReplaceInBetween(string s, string prefix, string suffix, string replacement)
        {
            foreach (var found in GetStringsInBetween(s, prefix, suffix, false, StringComparison.Ordinal, 0))
            {
                s = s.Replace(found, replacement);
            }

            return s;
        }

        /// <summary>
        /// Collapses each run of whitespace to one space and trims the ends.
        /// </summary>
        public static string FixWhiteSpace(this string s)
        {
            return s == null ? null : FixWhiteSpace(s.ToCharArray());
        }

        public static string FixWhiteSpace(char[] cc)
        {
            var sb = new StringBuilder();
            bool space = false;
            foreach (char c in cc)
            {
                if (char.IsWhiteSpace(c))
                {
                    space = sb.Length > 0;
                }
                else
                {
                    if (space)
                    {
                        sb.Append(' ');
                        space = false;
                    }
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// True unless the letters mix upper and lower case.
        /// </summary>
        public static bool IsSingleCase(char[] cc)
        {
            bool upper = false, lower = false;
            foreach (char c in cc)
            {
                upper |= char.IsUpper(c);
                lower |= char.IsLower(c);
            }

            return !(upper && lower);
        }
    }
}
