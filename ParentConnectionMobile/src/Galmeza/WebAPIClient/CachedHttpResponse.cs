/*
 * Keeps an HTTP response on disk as a text head followed by raw bytes. The head's first line holds
 * the method and the absolute url, then comes one "Name: value" line per header value, then a
 * blank line, then the body. The first constructor takes a live response, copies its headers, and
 * writes the file only when the response has a CacheKey header. The second constructor reads such
 * a file back, parsing the head and locating the body with GetSplitPosition. Both constructors
 * derive the file name from the cache path, a language folder and an MD5 hex of the absolute url,
 * and the file's last write time serves as the cache timestamp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Galmeza.WebAPIClient.Encryption;
using Galmeza.WebAPIClient.Utilities;

namespace Galmeza.WebAPIClient {
    /// <summary>
    /// An HTTP response which can be written to and read back from a cache file.
    /// </summary>
    public class CachedHttpResponse {
        /// <summary>
        /// Each p_ field below caches one parsed header value. Its Initialized flag records that
        /// the header was already looked at, so a missing or unparsable header is not parsed again.
        /// </summary>
        private int p_cacheTTL;
        private bool p_cacheTTLInitialized;
        private string p_cacheKey;
        private bool p_cacheKeyInitialized;
        /// <summary>
        /// These are the defaults used when the headers lack ImageCachingEnabled or
        /// ImageCacheValidity, or fail to parse; ClearHeaders restores the same values.
        /// </summary>
        private bool p_imageCachingEnabled = true;
        private bool p_imageCachingEnabledInitialized;
        private TimeSpan p_imageCacheValidity = TimeSpan.FromDays(180d);
        private bool p_imageCacheValidityInitialized;

        /// <summary>
        /// Gets the name of the cache file.
        /// </summary>
        public string FileName { get; private set; }
        /// <summary>
        /// Gets a value indicating whether the response exists.
        /// </summary>
        public bool Exists { get; private set; }
        /// <summary>
        /// Gets the request method.
        /// </summary>
        public HttpMethod RequestMethod { get; private set; }
        /// <summary>
        /// Gets the request url.
        /// </summary>
        public string RequestUrl { get; private set; }
        /// <summary>
        /// Gets the response headers.
        /// </summary>
        public Dictionary<string, string> ResponseHeaders { get; private set; }
        /// <summary>
        /// Gets the response data.
        /// </summary>
        public byte[] ResponseData { get; private set; }

        /// <summary>
        /// Gets the response data decoded as UTF-8.
        /// </summary>
        public string ResponseString {
            get {
                // ResponseData is null when no cache file was read, and GetString then throws
                // ArgumentNullException, so check Exists first.
                return Encoding.UTF8.GetString(this.ResponseData);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedHttpResponse"/> class from a live response
        /// and writes it to the cache when the response carries a cache key.
        /// </summary>
        public CachedHttpResponse(string cachePath, string language, AuthenticatedHttpRequest request, HttpResponseMessage response, byte[] responseData) {
            // Exists is true even if nothing gets written to disk, because the data comes from the
            // live response.
            this.Exists = true;
            this.RequestMethod = request.Method;
            this.RequestUrl = request.Uri.AbsoluteUri;
            this.ResponseData = responseData;
            // The comparer ignores case, so "cachekey" and "CacheKey" find the same entry.
            this.ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Headers are copied before the cache-key check, so a response that is not cached
            // still exposes its headers. A null response adds nothing.
            this.CopyHeaders(response);

            // The null test comes first because GetCacheKey dereferences the response. Without a
            // non-empty CacheKey nothing is written and FileName stays null.
            if (response == null || string.IsNullOrEmpty(GetCacheKey(response)))
                return;

            // Any failure while writing is swallowed; the object keeps the live headers and data
            // either way.
            try {
                // A null or empty cachePath yields no file name, so nothing is cached.
                string fileName = this.GetCacheFileName(cachePath, language, request.Uri);
                if (string.IsNullOrEmpty(fileName))
                    return;
                this.FileName = fileName;

                // Deleting first matters because File.OpenWrite does not truncate: a shorter
                // response written over a longer file would leave old bytes after the new body.
                try {
                    if (File.Exists(fileName))
                        File.Delete(fileName);
                } catch {
                }

                using (FileStream file = File.OpenWrite(fileName))
                using (StreamWriter writer = new StreamWriter(file)) {
                    writer.Write(request.Method.ToString());
                    writer.Write(" ");
                    writer.WriteLine(request.Uri.AbsoluteUri);

                    // Response headers and content headers are both written, one line per
                    // non-empty value, so a header with two values gives two lines. On reading,
                    // only the first of them is kept.
                    foreach (HttpHeaders headers in this.GetHeaderSources(response)) {
                        if (headers == null)
                            continue;

                        foreach (KeyValuePair<string, IEnumerable<string>> header in headers) {
                            if (string.IsNullOrEmpty(header.Key))
                                continue;

                            foreach (string value in header.Value) {
                                if (string.IsNullOrEmpty(value))
                                    continue;

                                // Line breaks inside a value become spaces, so a value cannot
                                // produce an empty line that would end the head early.
                                string cleaned = value.Replace('\n', ' ').Replace('\r', ' ').Trim();
                                writer.Write(header.Key.Trim());
                                writer.Write(": ");
                                writer.WriteLine(cleaned);
                            }
                        }
                    }

                    // This empty line ends the head; the reading constructor stops parsing at the
                    // first empty line.
                    writer.WriteLine("");
                    // Flushing pushes the buffered text to the file before the raw body bytes go
                    // straight to the base stream, which keeps the head and the body in order.
                    writer.Flush();
                    writer.BaseStream.Write(responseData, 0, responseData.Length);
                }

                // The write time is set to now; CacheWithinTTL measures the file's age from it.
                File.SetLastWriteTimeUtc(fileName, DateTime.UtcNow);
            } catch {
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedHttpResponse"/> class from the cache file of a uri.
        /// </summary>
        public CachedHttpResponse(string cachePath, string language, Uri uri) {
            // This uses the same naming rule as the writing constructor, so a uri and language
            // cached earlier are found again.
            this.FileName = this.GetCacheFileName(cachePath, language, uri);
            this.ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // With no cache path or no file, Exists is false and RequestMethod, RequestUrl and
            // ResponseData stay unset.
            if (string.IsNullOrEmpty(this.FileName) || !File.Exists(this.FileName)) {
                this.Exists = false;
                return;
            }

            try {
                using (FileStream file = File.OpenRead(this.FileName))
                using (StreamReader reader = new StreamReader(file)) {
                    // These defaults apply when the request line has no method or its method is
                    // not recognised.
                    this.RequestMethod = HttpMethod.Get;
                    this.RequestUrl = "";
                    bool firstLine = true;

                    while (!reader.EndOfStream) {
                        string line = reader.ReadLine();
                        // The first empty line ends the head, so a file whose first line is empty
                        // yields no request line and no headers.
                        if (string.IsNullOrEmpty(line))
                            break;

                        if (firstLine) {
                            // The request line goes through ParseInfo with a space as separator;
                            // LeftPart is taken as the method and RightPart as the url.
                            ParseInfo requestLine = new ParseInfo(line, " ");
                            string method = requestLine.LeftPart;
                            this.RequestUrl = requestLine.RightPart;

                            if (!string.IsNullOrEmpty(method)) {
                                // Matching is done after ToUpper and Trim, so "get" works; an
                                // unknown method such as PATCH keeps the Get default.
                                switch (method.ToUpper().Trim()) {
                                    case "GET":
                                        this.RequestMethod = HttpMethod.Get;
                                        break;
                                    case "POST":
                                        this.RequestMethod = HttpMethod.Post;
                                        break;
                                    case "DELETE":
                                        this.RequestMethod = HttpMethod.Delete;
                                        break;
                                    case "HEAD":
                                        this.RequestMethod = HttpMethod.Head;
                                        break;
                                    case "OPTIONS":
                                        this.RequestMethod = HttpMethod.Options;
                                        break;
                                    case "PUT":
                                        this.RequestMethod = HttpMethod.Put;
                                        break;
                                    case "TRACE":
                                        this.RequestMethod = HttpMethod.Trace;
                                        break;
                                }
                            }

                            firstLine = false;
                            continue;
                        }

                        // Header lines go through ParseInfo with ": " as separator, and a repeated
                        // name keeps its first value.
                        ParseInfo header = new ParseInfo(line, ": ");
                        if (!this.ResponseHeaders.ContainsKey(header.LeftPart))
                            this.ResponseHeaders.Add(header.LeftPart, header.RightPart);
                    }

                    // The StreamReader has read ahead into the file, so the file position does not
                    // show where the head ended. The body offset is found instead by scanning the
                    // raw bytes. A result of -1 makes the Position setter throw, and the catch
                    // then reports Exists as false.
                    file.Position = this.GetSplitPosition(file);
                    using (MemoryStream data = new MemoryStream()) {
                        // Copying from the base stream skips the reader's buffer, so the body
                        // bytes come out exactly as stored, with no text decoding.
                        reader.BaseStream.CopyTo(data);
                        this.ResponseData = data.ToArray();
                    }
                }

                this.Exists = true;
            } catch (Exception ex) {
                // Any read or parse error is written to the console and reported as Exists false.
                if (ex != null)
                    Console.WriteLine(ex.Message);
                this.Exists = false;
            }
        }

        /// <summary>
        /// Gets a response header, or null when it is missing.
        /// </summary>
        public string GetResponseHeader(string name) {
            return this.GetResponseHeader(name, null);
        }

        /// <summary>
        /// Gets a response header, or the default value when it is missing.
        /// </summary>
        public string GetResponseHeader(string name, string defaultValue) {
            // The lookup ignores case because of the dictionary's comparer.
            if (this.ResponseHeaders.ContainsKey(name))
                return this.ResponseHeaders[name];

            return defaultValue;
        }

        /// <summary>
        /// Deserializes the JSON response into an object.
        /// </summary>
        public T GetObject<T>() {
            string json = this.ResponseString;
            // An empty body and the JSON literal null both give default(T), for example null for a
            // class or 0 for int.
            if (!string.IsNullOrEmpty(json) && json != "null")
                return JsonConvert.DeserializeObject<T>(json);

            return default(T);
        }

        /// <summary>
        /// Clears the headers and the values read from them.
        /// </summary>
        public void ClearHeaders() {
            this.ResponseHeaders.Clear();
            this.p_cacheTTL = 0;
            this.p_cacheKey = null;
            this.p_imageCachingEnabled = true;
            this.p_imageCacheValidity = TimeSpan.FromDays(180d);
            this.p_cacheTTLInitialized = false;
            this.p_cacheKeyInitialized = false;
            this.p_imageCachingEnabledInitialized = false;
            this.p_imageCacheValidityInitialized = false;
        }

        /// <summary>
        /// The TTL is in seconds, parsed from the CacheTTL header; it is 0 when the header is
        /// missing or not an integer, and cached after the first read.
        /// </summary>
        private int CacheTTL {
            get {
                if (!this.p_cacheTTLInitialized) {
                    if (this.ResponseHeaders.ContainsKey("CacheTTL")) {
                        string value = this.ResponseHeaders["CacheTTL"];
                        int ttl;
                        if (!string.IsNullOrEmpty(value) && int.TryParse(value, out ttl))
                            this.p_cacheTTL = ttl;
                    }
                    this.p_cacheTTLInitialized = true;
                }
                return this.p_cacheTTL;
            }
        }

        /// <summary>
        /// Gets the cache key from the headers.
        /// </summary>
        public string CacheKey {
            get {
                if (!this.p_cacheKeyInitialized) {
                    if (this.ResponseHeaders.ContainsKey("CacheKey"))
                        this.p_cacheKey = this.ResponseHeaders["CacheKey"];
                    this.p_cacheKeyInitialized = true;
                }
                return this.p_cacheKey;
            }
        }

        /// <summary>
        /// Gets a value indicating whether image caching is enabled.
        /// </summary>
        public bool ImageCachingEnabled {
            get {
                if (!this.p_imageCachingEnabledInitialized) {
                    // TryConvert looks only at the first character, so "yes" or "true" count as
                    // true. Text it does not recognise keeps the current value.
                    if (this.ResponseHeaders.ContainsKey("ImageCachingEnabled"))
                        this.p_imageCachingEnabled = TryConvert.GetBoolean(this.ResponseHeaders["ImageCachingEnabled"], this.p_imageCachingEnabled);
                    this.p_imageCachingEnabledInitialized = true;
                }
                return this.p_imageCachingEnabled;
            }
        }

        /// <summary>
        /// Gets how long cached images stay valid.
        /// </summary>
        public TimeSpan ImageCacheValidity {
            get {
                if (!this.p_imageCacheValidityInitialized) {
                    if (this.ResponseHeaders.ContainsKey("ImageCacheValidity")) {
                        TimeSpan validity;
                        // TimeSpan.TryParse accepts forms such as "7" for seven days or
                        // "1.12:00:00"; if parsing fails, the 180-day default stays.
                        if (TimeSpan.TryParse(this.ResponseHeaders["ImageCacheValidity"], out validity))
                            this.p_imageCacheValidity = validity;
                    }
                    this.p_imageCacheValidityInitialized = true;
                }
                return this.p_imageCacheValidity;
            }
        }

        /// <summary>
        /// Gets the first non-empty cache key of a response.
        /// </summary>
        public static string GetCacheKey(HttpResponseMessage response) {
            IEnumerable<string> values;
            // Only response.Headers is searched. The first non-empty value is returned, or null
            // when the header is missing or all its values are empty; the response itself must not
            // be null.
            if (response.Headers.TryGetValues("CacheKey", out values)) {
                foreach (string value in values) {
                    if (!string.IsNullOrEmpty(value))
                        return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the headers of a response.
        /// </summary>
        public void CopyHeaders(HttpResponseMessage response) {
            this.CopyHeaders(this.GetHeaderSources(response));
        }

        /// <summary>
        /// Gets the response and content headers of a response.
        /// </summary>
        public IEnumerable<HttpHeaders> GetHeaderSources(HttpResponseMessage response) {
            // This is a lazy iterator yielding the response headers and then the content headers,
            // so on a duplicate name CopyHeaders keeps the response header's value.
            if (response != null) {
                yield return response.Headers;
                if (response.Content != null)
                    yield return response.Content.Headers;
            }
        }

        /// <summary>
        /// Copies the headers of several sources.
        /// </summary>
        public void CopyHeaders(IEnumerable<HttpHeaders> headerSources) {
            if (headerSources == null)
                return;

            foreach (HttpHeaders headers in headerSources)
                this.CopyHeaders(headers);
        }

        /// <summary>
        /// Copies the headers of a source, keeping the first value of each header.
        /// </summary>
        public void CopyHeaders(HttpHeaders headerSource) {
            if (headerSource == null)
                return;

            foreach (KeyValuePair<string, IEnumerable<string>> header in headerSource) {
                if (string.IsNullOrEmpty(header.Key))
                    continue;

                foreach (string value in header.Value) {
                    // Keys already present are skipped, so the first value seen wins, including
                    // values copied by earlier calls.
                    if (!string.IsNullOrEmpty(value) && !this.ResponseHeaders.ContainsKey(header.Key))
                        this.ResponseHeaders.Add(header.Key, value);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the cache file was written within the time to live.
        /// </summary>
        public bool CacheWithinTTL() {
            // A TTL of 0 or less, including a missing header, means the cache never counts as
            // fresh.
            int ttl = this.CacheTTL;
            if (ttl <= 0)
                return false;

            string fileName = this.FileName;
            // File.Exists returns false for a null FileName, so a response that was never written
            // counts as stale.
            if (!File.Exists(fileName))
                return false;

            // The difference is taken as an absolute value. With a TTL of 300 and a file written
            // 120 seconds ago, 120 <= 300 and the cache is fresh; a write time 120 seconds in the
            // future counts the same way.
            return Math.Abs((File.GetLastWriteTimeUtc(fileName) - DateTime.UtcNow).TotalSeconds) <= ttl;
        }

        /// <summary>
        /// Restarts the time to live of the cache file.
        /// </summary>
        public void SetCacheTTLPeriod() {
            // The file's age is reset to zero, so the cached response counts as fresh for another
            // full TTL; any failure is ignored.
            try {
                string fileName = this.FileName;
                if (File.Exists(fileName))
                    File.SetLastWriteTimeUtc(fileName, DateTime.UtcNow);
            } catch {
            }
        }

        private string GetCacheFileName(string cachePath, string language, Uri uri) {
            if (string.IsNullOrEmpty(cachePath))
                return null;

            // en-US, or no language at all, uses the cache root; any other language gets its own
            // subfolder, such as cachePath/fr-FR.
            if (!string.IsNullOrEmpty(language) && !string.Equals("en-US", language, StringComparison.OrdinalIgnoreCase))
                cachePath = Path.Combine(cachePath, language);

            // With the default 0x prefix this gives names like "APIClient-0x" followed by 32 hex
            // digits and ".bin".
            string hash = Hash.GetMD5HashBaseHex(uri.AbsoluteUri);
            return Path.Combine(cachePath, "APIClient-" + hash + ".bin");
        }

        /// <summary>
        /// Scans the stream in 1024-byte chunks and returns the offset just past the earliest
        /// separator, or -1 when none is found.
        /// </summary>
        private long GetSplitPosition(Stream stream) {
            stream.Position = 0L;
            const int bufferSize = 1024;
            byte[] buffer = new byte[bufferSize];
            List<byte[]> separators = new List<byte[]> {
                new byte[] { 10, 10 },
                new byte[] { 13, 13 },
                new byte[] { 10, 13, 10, 13 },
                new byte[] { 13, 10, 13, 10 }
            };

            while (true) {
                long chunkStart = stream.Position;
                int read = stream.Read(buffer, 0, bufferSize);
                if (read <= 0)
                    break;

                // The earliest separator in the chunk ends the headers, whichever kind it is.
                int first = -1;
                byte[] found = null;
                foreach (byte[] separator in separators) {
                    int index = this.GetSplitPosition(buffer, read, separator);
                    if (index > -1 && (first == -1 || index < first)) {
                        first = index;
                        found = separator;
                    }
                }
                // For example, a 2-byte separator at index 40 of the chunk that starts at 0
                // returns 42, the first byte of the body.
                if (found != null)
                    return chunkStart + first + found.Length;

                // The next chunk starts 3 bytes back, so a separator across the boundary is found.
                if (read == bufferSize)
                    stream.Position -= 3;
            }

            return -1L;
        }

        private int GetSplitPosition(byte[] buffer, int length, byte[] find) {
            // last bounds i so that i + j stays below length: for a length of 10 and a 4-byte
            // pattern, i runs from 0 to 6.
            int last = length - (find.Length - 1);
            for (int i = 0; i < last; i++) {
                int matched = 0;
                for (int j = 0; j < find.Length; j++) {
                    if (buffer[i + j] != find[j])
                        break;
                    matched++;
                }

                // The first index at which every byte of the pattern matches is returned.
                if (matched == find.Length)
                    return i;
            }

            return -1;
        }
    }
}
