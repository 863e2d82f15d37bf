/*
 * Turns loosely typed values into strings, booleans, ints and dates. Values may be null, DBNull or
 * text; instead of throwing, each method returns a default chosen by the caller when the value is
 * missing or does not parse.
 */
using System;

namespace Galmeza.WebAPIClient.Utilities {
    /// <summary>
    /// Conversions which fall back to a default value instead of throwing.
    /// </summary>
    public static class TryConvert {
        public static string GetString(object value) {
            return GetString(value, null);
        }

        public static string GetString(object value, string defaultValue) {
            if (value == null || Convert.IsDBNull(value))
                return defaultValue;

            // Any other object is converted through its own ToString.
            return value.ToString();
        }

        public static bool GetBoolean(object value) {
            return GetBoolean(value, false);
        }

        /// <summary>
        /// Reads a boolean from its first character: 1, Y or T is true; 0, N or F is false.
        /// </summary>
        public static bool GetBoolean(object value, bool defaultValue) {
            // DBNull falls through to an empty ToString and so also gives the default.
            if (value == null)
                return defaultValue;

            if (value is bool)
                return (bool)value;

            string text = value.ToString();
            if (!string.IsNullOrEmpty(text)) {
                // Dashes are removed before the first character is taken. For example, " -yes"
                // becomes "YES" and is true, while "maybe" starts with M and gives the default.
                text = text.Trim().ToUpper().Replace("-", "");
                if (text.Length > 0) {
                    switch (text.Substring(0, 1)) {
                        case "1":
                        case "Y":
                        case "T":
                            return true;
                        case "0":
                        case "N":
                        case "F":
                            return false;
                    }
                }
            }

            return defaultValue;
        }

        public static int GetInt(object value) {
            return GetInt(value, 0);
        }

        public static int GetInt(object value, int defaultValue) {
            if (value == null)
                return defaultValue;

            // Only a boxed int or a string is converted; other numeric types such as long or
            // double give the default rather than being cast.
            if (value is int)
                return (int)value;

            if (Convert.IsDBNull(value))
                return defaultValue;

            string text = value as string;
            int parsed;
            // int.TryParse rejects decimals, so "3.5" gives the default.
            if (text != null && int.TryParse(text, out parsed))
                return parsed;

            return defaultValue;
        }

        public static DateTime GetDate(object value) {
            return GetDate(value, default(DateTime));
        }

        public static DateTime GetDate(object value, DateTime defaultDate) {
            if (value == null)
                return defaultDate;

            // Only a boxed DateTime or a string is converted; any other type returns the default
            // date.
            if (value is DateTime)
                return (DateTime)value;

            if (Convert.IsDBNull(value))
                return defaultDate;

            string text = value as string;
            DateTime parsed;
            // DateTime.TryParse uses the current culture, so the same day-and-month text can parse
            // differently on devices set to different cultures.
            if (text != null && DateTime.TryParse(text, out parsed))
                return parsed;

            return defaultDate;
        }
    }
}
