/*
 * Wraps MD5 so callers can get a digest as raw bytes, as base64 or as lower-case hex. Strings are
 * hashed as their UTF-8 bytes through StreamUtilities.StringToByteArray, and streams are hashed
 * from their current position to the end.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Galmeza.WebAPIClient.Utilities;

namespace Galmeza.WebAPIClient.Encryption {
    /// <summary>
    /// MD5 hashing helpers.
    /// </summary>
    public static class Hash {
        public static string GetMD5HashBase64(string value) {
            return Convert.ToBase64String(GetMD5Hash(value));
        }

        public static string GetMD5HashBase64(byte[] value) {
            return Convert.ToBase64String(GetMD5Hash(value));
        }

        public static string GetMD5HashBase64(Stream stream) {
            return Convert.ToBase64String(GetMD5Hash(stream));
        }

        /// <summary>
        /// The hex form adds the 0x prefix by default, which is the form used in cache file names.
        /// </summary>
        public static string GetMD5HashBaseHex(string value) {
            return GetMD5HashBaseHex(value, true);
        }

        public static string GetMD5HashBaseHex(string value, bool appendPrefix) {
            return ToHexString(GetMD5Hash(value), appendPrefix);
        }

        public static string GetMD5HashBaseHex(byte[] value) {
            return GetMD5HashBaseHex(value, true);
        }

        public static string GetMD5HashBaseHex(byte[] value, bool appendPrefix) {
            return ToHexString(GetMD5Hash(value), appendPrefix);
        }

        public static byte[] GetMD5Hash(string value) {
            return GetMD5Hash(StreamUtilities.StringToByteArray(value));
        }

        public static byte[] GetMD5Hash(byte[] value) {
            // A new provider is created for each call, so these methods share no state between
            // calls.
            return new MD5CryptoServiceProvider().ComputeHash(value);
        }

        public static byte[] GetMD5Hash(Stream stream) {
            return new MD5CryptoServiceProvider().ComputeHash(stream);
        }

        /// <summary>
        /// Converts bytes to a lower case hex string, optionally prefixed with "0x".
        /// </summary>
        public static string ToHexString(byte[] value, bool appendPrefix) {
            StringBuilder builder = new StringBuilder();
            if (appendPrefix)
                builder.Append("0x");
            // BitConverter gives "AB-01-FF". Lowering the case and removing the dashes gives
            // "ab01ff", or "0xab01ff" with the prefix.
            builder.Append(BitConverter.ToString(value).ToLower());
            builder.Replace("-", "");
            return builder.ToString();
        }
    }
}
