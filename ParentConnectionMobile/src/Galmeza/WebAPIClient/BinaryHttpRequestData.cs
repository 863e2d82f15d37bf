/*
 * Holds a request body as UTF-8 bytes with an optional content type and turns it into HttpContent
 * for a post.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Galmeza.WebAPIClient {
    /// <summary>
    /// A request body with its content type, as a form posts it.
    /// </summary>
    public class BinaryHttpRequestData {
        public string ContentType { get; private set; }
        public byte[] Data { get; private set; }

        public BinaryHttpRequestData(string contentType, string content) {
            ContentType = contentType;
            // A null content becomes an empty body.
            Data = Encoding.UTF8.GetBytes(content ?? "");
        }

        public HttpContent GetContent() {
            var content = new ByteArrayContent(Data);
            // An empty or null type leaves the content without a Content-Type header.
            if (!string.IsNullOrEmpty(ContentType))
                content.Headers.ContentType = MediaTypeHeaderValue.Parse(ContentType);
            return content;
        }
    }
}
