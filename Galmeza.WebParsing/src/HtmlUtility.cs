/*
 * Parses HTML text into an HtmlAgilityPack document; null input parses as an empty document.
 */
using HtmlAgilityPack;

namespace Galmeza.WebParsing
{
    public static class HtmlUtility
    {
        public static HtmlDocument ParseHtml(string html)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html ?? "");
            return document;
        }
    }
}
