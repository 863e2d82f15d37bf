using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Galmeza.WebAPIClient {
    /// <summary>
    /// Client of the district web service: signs each site request and keeps responses that carry a
    /// cache key in a file cache, used within their time to live and when the network is down.
    /// </summary>
    public class APIClient {
        private static readonly HttpClient p_httpClient = new HttpClient();
        private readonly string p_cachePath;

        public string PublicKey { get; set; }
        public string PrivateKey { get; set; }
        public string SiteRootUrl { get; set; }
        public string UserAgent { get; set; }
        public string DeviceId { get; set; }
        public string Language { get; set; }
        /// <summary>
        /// Tells whether the network can be reached; null counts as reachable.
        /// </summary>
        public Func<bool> NetworkReachabilityDelegate { get; set; }

        public APIClient(string cachePath) {
            p_cachePath = cachePath;
        }

        /// <summary>
        /// A relative url resolves against the site root; an absolute one stays as it is.
        /// </summary>
        public Uri RelativeUri(string url) {
            return new Uri(new Uri(SiteRootUrl), url);
        }

        public string RelativeUrl(string url) {
            return RelativeUri(url).AbsoluteUri;
        }

        public Task<CachedHttpResponse> GetAsync(string url) {
            return SendAsync(new AuthenticatedHttpRequest(this, HttpMethod.Get, url, null));
        }

        public Task<CachedHttpResponse> PostAsync(string url, BinaryHttpRequestData data) {
            return SendAsync(new AuthenticatedHttpRequest(this, HttpMethod.Post, url, data.GetContent()));
        }

        public async Task<T> GetObjectAsync<T>(string url) {
            var response = await GetAsync(url);
            return response.GetObject<T>();
        }

        private async Task<CachedHttpResponse> SendAsync(AuthenticatedHttpRequest request) {
            CachedHttpResponse cached = null;
            if (request.Method == HttpMethod.Get) {
                cached = new CachedHttpResponse(p_cachePath, Language, request.Uri);
                if (cached.Exists && cached.CacheWithinTTL())
                    return cached;
            }

            try {
                if (NetworkReachabilityDelegate != null && !NetworkReachabilityDelegate())
                    throw new HttpRequestException("The network cannot be reached.");

                using (var message = new HttpRequestMessage(request.Method, request.Uri)) {
                    message.Content = request.Content;
                    foreach (var header in await request.GetRequestHeaders())
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    if (!string.IsNullOrEmpty(UserAgent))
                        message.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
                    if (cached != null && cached.Exists && !string.IsNullOrEmpty(cached.CacheKey))
                        message.Headers.TryAddWithoutValidation("CacheKey", cached.CacheKey);

                    using (var response = await p_httpClient.SendAsync(message)) {
                        if (response.StatusCode == HttpStatusCode.NotModified && cached != null && cached.Exists) {
                            cached.SetCacheTTLPeriod();
                            return cached;
                        }

                        response.EnsureSuccessStatusCode();
                        byte[] data = await response.Content.ReadAsByteArrayAsync();
                        CreateCacheDirectory();
                        return new CachedHttpResponse(p_cachePath, Language, request, response, data);
                    }
                }
            } catch (Exception) when (cached != null && cached.Exists) {
                return cached;
            }
        }

        /// <summary>
        /// The cache files go to the cache path, in a folder of the language unless it is en-US.
        /// </summary>
        private void CreateCacheDirectory() {
            if (string.IsNullOrEmpty(p_cachePath))
                return;

            bool english = string.IsNullOrEmpty(Language) || string.Equals("en-US", Language, StringComparison.OrdinalIgnoreCase);
            Directory.CreateDirectory(english ? p_cachePath : Path.Combine(p_cachePath, Language));
        }
    }
}
