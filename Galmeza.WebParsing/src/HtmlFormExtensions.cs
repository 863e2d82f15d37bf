using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using HtmlAgilityPack;

namespace Galmeza.WebParsing
{
    /// <summary>
    /// What a form sends: every named field that has a value, in field order. Fields whose value
    /// is null (an unchecked box, a submit button not activated, a plain button) are left out.
    /// </summary>
    public static class HtmlFormExtensions
    {
        public static List<KeyValuePair<string, string>> GetPostData(HtmlForm form)
        {
            return form.InputElements
                .Where(input => !string.IsNullOrEmpty(input.Name) && input.Value != null)
                .Select(input => new KeyValuePair<string, string>(input.Name, input.Value))
                .ToList();
        }

        public static string UrlEncode(HtmlForm form)
        {
            return string.Join("&", GetPostData(form).Select(p => WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(p.Value)));
        }

        public static HttpContent GetPostContent(HtmlForm form)
        {
            return new FormUrlEncodedContent(GetPostData(form));
        }
    }

    public static class MailtoUtility
    {
        /// <summary>
        /// The address of a mailto: link, without any ?subject part; "" for other links.
        /// </summary>
        public static string GetMailtoAddress(HtmlNode link)
        {
            string href = link.GetDecodedAttributeValue("href").Trim();
            if (!href.StartsWith("mailto:", System.StringComparison.OrdinalIgnoreCase))
                return "";
            return WebUtility.UrlDecode(href.Substring("mailto:".Length).Split('?')[0]).Trim();
        }
    }
}
