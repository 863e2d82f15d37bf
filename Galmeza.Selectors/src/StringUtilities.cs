using System;
using System.Linq;

namespace Galmeza.Selectors
{
    /// <summary>
    /// Contains useful extension methods for the string object.
    /// </summary>
    public static class StringUtilities
    {
        /// <summary>
        /// Determines whether a whole word is present in this string
        /// </summary>
        public static bool ContainsWholeWord(this string words, string find, StringComparison comparisonType)
        {
            // A null or empty string has no words, so it never contains the word being searched
            // for.
            return words.GetWords().Contains(find, comparisonType);
        }

        /// <summary>
        /// Returns an array of strings from this string, split along whitespace characters,
        /// removing any empty entries.
        /// </summary>
        public static string[] GetWords(this string words)
        {
            if (!string.IsNullOrEmpty(words))
            {
                // Splits only on tab, newline, carriage return and space, so other whitespace
                // characters stay inside words.
                char[] delimeters ={'\t', '\n', '\r', ' '};
                return words.Split(delimeters, StringSplitOptions.RemoveEmptyEntries);
            }

            return new string[] { };
        }

        /// <summary>
        /// Determines whether a string is present in an array of strings
        /// </summary>
        public static bool Contains(this string[] items, string s, StringComparison comparisonType)
        {
            return StringIndex(items, s, comparisonType) > -1;
        }

        /// <summary>
        /// Gets the index of a string in an array of strings
        /// </summary>
        public static int StringIndex(this string[] items, string s, StringComparison comparisonType)
        {
            // A null array counts as not found and returns -1, without throwing.
            if (items != null)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    if (string.Equals(items[i], s, comparisonType))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
