/*
 * Static helpers that move data between streams, strings, byte arrays and base64; the private
 * constructor means the class is used only through its static methods. Seekable streams are read
 * from position 0, while non-seekable ones are first drained into a MemoryStream. The string
 * conversions use UTF-8, except StringToStream, which uses Encoding.Default.
 */
using System;
using System.IO;
using System.Text;

namespace Galmeza.WebAPIClient.Utilities {
    /// <summary>
    /// Conversions between streams, strings and byte arrays.
    /// </summary>
    public class StreamUtilities {
        private StreamUtilities() {
        }

        public static byte[] StreamToByteArray(Stream stream) {
            return StreamToByteArray(stream, 0);
        }

        /// <summary>
        /// Reads a stream from its start. A size of 0 reads the whole stream.
        /// </summary>
        public static byte[] StreamToByteArray(Stream stream, int size) {
            // The copy is left positioned at its end, and the recursive call rewinds it to 0
            // before reading.
            if (!stream.CanSeek)
                return StreamToByteArray(CopyNonSeekableStream(stream), size);

            stream.Position = 0L;
            // A size of 0 means the whole stream; Convert.ToInt32 throws an OverflowException for
            // a length beyond int.MaxValue.
            if (size == 0)
                size = Convert.ToInt32(stream.Length);

            byte[] bytes = new byte[size];
            // A single Read call is made, and any bytes it does not fill stay 0.
            stream.Read(bytes, 0, size);
            return bytes;
        }

        public static Stream ByteArrayToStream(byte[] bytes) {
            return new MemoryStream(bytes);
        }

        public static string StreamToString(Stream stream) {
            if (!stream.CanSeek)
                return StreamToString(CopyNonSeekableStream(stream));

            stream.Position = 0L;
            // The reader is not disposed, so the caller's stream stays open.
            return new StreamReader(stream).ReadToEnd();
        }

        public static Stream StringToStream(string s) {
            // Unlike StringToByteArray, this uses Encoding.Default rather than an explicit UTF-8
            // encoder.
            byte[] bytes = Encoding.Default.GetBytes(s);
            MemoryStream stream = new MemoryStream(bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
            // The stream is rewound so the caller reads from the first byte.
            stream.Position = 0L;
            return stream;
        }

        public static byte[] StringToByteArray(string text, Encoding encoding) {
            return encoding.GetBytes(text);
        }

        public static byte[] StringToByteArray(string text) {
            return new UTF8Encoding().GetBytes(text);
        }

        public static string ByteArrayToString(byte[] bytes) {
            return new UTF8Encoding().GetString(bytes);
        }

        public static string Base64EncodeString(string text) {
            return Base64Encode(StringToByteArray(text));
        }

        public static string Base64Encode(byte[] bytes) {
            return Convert.ToBase64String(bytes);
        }

        public static byte[] Base64Decode(string encoded) {
            return Convert.FromBase64String(encoded);
        }

        public static string Base64DecodeString(string encoded) {
            return ByteArrayToString(Base64Decode(encoded));
        }

        /// <summary>
        /// The copy is returned positioned at its end; both callers in this class rewind it before
        /// reading.
        /// </summary>
        public static Stream CopyNonSeekableStream(Stream sourceStream) {
            MemoryStream copy = new MemoryStream();
            CopyNonSeekableStream(sourceStream, copy);
            return copy;
        }

        public static void CopyNonSeekableStream(Stream sourceStream, Stream destinationStream) {
            CopyNonSeekableStream(sourceStream, destinationStream, 0L);
        }

        /// <summary>
        /// Copies the whole source stream into the destination in blocks of 1024 bytes.
        /// </summary>
        public static void CopyNonSeekableStream(Stream sourceStream, Stream destinationStream, long length) {
            int read;
            do {
                byte[] buffer = new byte[1024];
                // A Read of 0 marks the end of the source, and each partial read writes only the
                // bytes it got.
                read = sourceStream.Read(buffer, 0, buffer.Length);
                if (read > 0)
                    destinationStream.Write(buffer, 0, read);
            } while (read > 0);
        }
    }
}
