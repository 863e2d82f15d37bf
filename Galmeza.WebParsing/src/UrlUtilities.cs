using System;
using System.Net;

namespace Galmeza.WebParsing
{
    public static class UrlUtilities
    {
        /// <summary>
        /// Resolves url against baseUrl; an empty url gives the base page itself, and a url that
        /// cannot be resolved is returned as it is.
        /// </summary>
        public static string GetRelativeUrl(string baseUrl, string url)
        {
            Uri baseUri;
            Uri result;
            if (Uri.TryCreate(baseUrl, UriKind.Absolute, out baseUri) && Uri.TryCreate(baseUri, url ?? "", out result))
            {
                return result.AbsoluteUri;
            }

            return url;
        }

        /// <summary>
        /// Sets one query value of the uri, replacing the value of that name if it is there.
        /// </summary>
        public static Uri ChangeQueryString(Uri uri, string name, string value)
        {
            var builder = new UriBuilder(uri);
            var pair = WebUtility.UrlEncode(name) + "=" + WebUtility.UrlEncode(value);
            var query = builder.Query.TrimStart('?');
            var parts = string.IsNullOrEmpty(query) ? new string[0] : query.Split('&');
            var found = false;
            for (int i = 0; i < parts.Length; i++)
            {
                if (string.Equals(WebUtility.UrlDecode(parts[i].Split('=')[0]), name, StringComparison.OrdinalIgnoreCase))
                {
                    parts[i] = pair;
                    found = true;
                }
            }

            builder.Query = found ? string.Join("&", parts) : (string.IsNullOrEmpty(query) ? pair : query + "&" + pair);
            return builder.Uri;
        }
    }
}
