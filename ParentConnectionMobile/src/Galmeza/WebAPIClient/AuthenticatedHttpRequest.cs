/*
 * Builds the signed headers for one API call. The constructor resolves the url against the client.
 * GetRequestHeaders then hashes the path and the body with MD5, joins both hashes with a UTC
 * timestamp into a url-encoded query string, and encrypts that string with the client's private
 * key to form the signature. A request whose absolute uri does not start with the client's site
 * root gets an empty header set, so it carries no authid or signature. Reading the body for the
 * hash moves the stream's position, so stream content is rewound afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Galmeza.WebAPIClient.Encryption;

namespace Galmeza.WebAPIClient {
    /// <summary>
    /// A request which is signed for the site's API.
    /// </summary>
    public class AuthenticatedHttpRequest {
        /// <summary>
        /// Gets the API client.
        /// </summary>
        public APIClient APIClient { get; private set; }
        /// <summary>
        /// Gets the method.
        /// </summary>
        public HttpMethod Method { get; private set; }
        /// <summary>
        /// Gets the uri.
        /// </summary>
        public Uri Uri { get; private set; }
        /// <summary>
        /// Gets the content.
        /// </summary>
        public HttpContent Content { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticatedHttpRequest"/> class.
        /// </summary>
        public AuthenticatedHttpRequest(APIClient apiClient, HttpMethod method, string url, HttpContent content) {
            this.APIClient = apiClient;
            this.Method = method;
            // The stored Uri is what GetRequestHeaders checks against SiteRootUrl and hashes, so
            // it has to be absolute for AbsoluteUri to work.
            this.Uri = apiClient.RelativeUri(url);
            this.Content = content;
        }

        /// <summary>
        /// Gets the authentication headers. Requests outside the site root get none.
        /// </summary>
        public async Task<Dictionary<string, string>> GetRequestHeaders() {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            // This is an ordinal prefix test: the uri is signed only when its absolute text begins
            // with SiteRootUrl exactly, with case included.
            if (!this.Uri.AbsoluteUri.StartsWith(this.APIClient.SiteRootUrl, StringComparison.Ordinal))
                return headers;

            string requestPathHash = Hash.GetMD5HashBase64(this.Uri.PathAndQuery);
            // With no content the body hash stays empty, and the signature string then ends in
            // "requestBodyHash=".
            string requestBodyHash = "";
            if (this.Content != null) {
                // Stream content is hashed and then rewound instead of disposed, so the stream can
                // still be read from its start afterwards.
                if (this.Content is StreamContent) {
                    Stream stream = await this.Content.ReadAsStreamAsync();
                    requestBodyHash = Hash.GetMD5HashBase64(stream);
                    stream.Position = 0L;
                } else {
                    // Any other content type gets a fresh stream, which is disposed after hashing.
                    using (Stream stream = await this.Content.ReadAsStreamAsync()) {
                        requestBodyHash = Hash.GetMD5HashBase64(stream);
                    }
                }
            }

            // The invariant culture keeps the timestamp format the same whatever the device's
            // locale. The text holds spaces, slashes and colons, which is why it is url-encoded
            // below.
            string requestDateUtc = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
            StringBuilder signatureData = new StringBuilder();
            signatureData.Append("requestDateUtc=");
            signatureData.Append(WebUtility.UrlEncode(requestDateUtc));
            signatureData.Append("&requestPathHash=");
            signatureData.Append(WebUtility.UrlEncode(requestPathHash));
            signatureData.Append("&requestBodyHash=");
            signatureData.Append(WebUtility.UrlEncode(requestBodyHash));

            // Only deviceid is optional; authid and language are added for every request that
            // passes the site-root check.
            headers.Add("authid", this.APIClient.PublicKey);
            if (!string.IsNullOrEmpty(this.APIClient.DeviceId))
                headers.Add("deviceid", this.APIClient.DeviceId);
            headers.Add("language", this.APIClient.Language);

            // The url-encoded query string is encrypted with the key pair built from PrivateKey to
            // give the base64 signature. If encryption fails, Encrypt returns null and the
            // signature header holds null.
            EncryptionBase encryption = new EncryptionBase(new PrivateKeyPair(this.APIClient.PrivateKey));
            headers.Add("signature", encryption.Encrypt(signatureData.ToString()));

            return headers;
        }
    }
}
