/*
 * Extends a parsed Html page with what the request that produced it reported: the redirect target,
 * whether the page was reached by following a redirect, its cache details, and whether redirects
 * were allowed. The constructor sets all four once, and the class exposes them only for reading.
 */
using Galmeza.WebParsing;

namespace Telranix.Grades
{
    public class HtmlResponse : Html
    {
        private string p_redirectUrl;
        private bool p_fromRedirect;
        private CacheInfo p_cacheInfo;
        private bool p_allowRedirect;

        public string RedirectUrl
        {
            get { return p_redirectUrl; }
        }

        public bool FromRedirect
        {
            get { return p_fromRedirect; }
        }

        public CacheInfo CacheInfo
        {
            get { return p_cacheInfo; }
        }

        public bool AllowRedirect
        {
            get { return p_allowRedirect; }
        }

        public HtmlResponse(string url, string html, string redirectUrl, bool fromRedirect, CacheInfo cacheInfo, bool allowRedirect) :
            base(url, html)
        {
            p_redirectUrl = redirectUrl;
            p_fromRedirect = fromRedirect;
            p_cacheInfo = cacheInfo;
            p_allowRedirect = allowRedirect;
        }
    }
}
