using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using ValriNo;

namespace SupportedSite.YoutubeParsers
{
    /// <summary>
    /// Expands a list page by following its "load more" button links and appending each returned
    /// HTML fragment to the first page.
    /// </summary>
    public class MoreVideosExtractor
    {
        private readonly IHttpOperations _operations;

        public MoreVideosExtractor(IHttpOperations operations)
        {
            _operations = operations;
        }

        private static string DecodeFromUtf8(string utf8String)
        {
            var bytes = new byte[utf8String.Length];

            for (int i = 0; i < utf8String.Length; i++)
            {
                bytes[i] = (byte)utf8String[i];
            }

            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Returns the initial HTML with every later fragment appended. It keeps requesting until a
        /// response holds no load-more button, so the length of the page set alone decides how many
        /// requests are made.
        /// </summary>
        public string GetPageData(HtmlDocument document, string inititalHtml, int take)
        {
            var browseAjaxHref = GetBrowseAjaxHref(document);
            var resultHtml = inititalHtml;
            if (String.IsNullOrEmpty(browseAjaxHref))
                return resultHtml;
            do
            {
                // This call replaces both browseAjaxHref and the document contents, so each pass
                // requests the next page.
                resultHtml += GetMoreVideosSingleRequest(document, ref browseAjaxHref);

            } while (!String.IsNullOrEmpty(browseAjaxHref));
            return resultHtml;
        }

        public string GetMoreVideosSingleRequest(HtmlDocument document, ref String browseAjaxHref)
        {
            var resultHtml = String.Empty;
            // The button href is site-relative, so the domain is prepended.
            String request = "http://www.youtube.com" + browseAjaxHref;

            string requestData = _operations.RequestSource(request);
            // The response is unescaped first and then re-escaped by GetValidData into text that
            // JObject can parse.
            requestData = Regex.Unescape(requestData);
            requestData = GetValidData(requestData);
            JObject jsonElements = JObject.Parse(requestData);
            string contentHtml = jsonElements["content_html"].Value<string>();
            if (!String.IsNullOrEmpty(contentHtml))
            {
                resultHtml = contentHtml;
            }

            // A response with no widget is the last page; clearing the href ends the loop in
            // GetPageData.
            string loadMoreWidgetHtml = jsonElements["load_more_widget_html"].Value<string>();
            if (String.IsNullOrEmpty(loadMoreWidgetHtml))
               browseAjaxHref = String.Empty;
            else
            {
                // This reuses the caller's document, which afterwards holds only the widget HTML.
                document.LoadHtml(loadMoreWidgetHtml);
                browseAjaxHref = GetBrowseAjaxHref(document);
            }

            return resultHtml;
        }

        /// <summary>
        /// Doubles backslashes and escapes every quote, then restores plain quotes around the first
        /// key and around each later "," "key":" sequence. The last backslash in the text is
        /// dropped at the end.
        /// </summary>
        private static string GetValidData(string data)
        {
            // ESCAPING
            data = data.Replace("\\", "\\\\");
            data = data.Replace("\"", "\\\"");
            string pattern = "\\\\\".+?\\\\\":\\\\\"";
            var regex = new Regex(pattern);
            string matchValue = regex.Match(data).Groups[0].ToString();
            string replaced = matchValue.Replace(@"\""", @"""");
            data = data.Replace(matchValue, replaced);

            pattern = "\\\\\",\\\\\".+?\\\\\":\\\\\"";
            regex = new Regex(pattern);
            foreach (Match match in regex.Matches(data))
            {
                if (match.Success)
                {
                    matchValue = match.Groups[0].ToString();
                    replaced = matchValue.Replace(@"\""", @"""");
                    data = data.Replace(matchValue, replaced);
                }
            }

            var pos = data.LastIndexOf("\\", data.Length - 1);
            data = data.Remove(pos, 1);
            return data;
        }

        private static string GetBrowseAjaxHref(HtmlDocument document)
        {
            // Only the first matching button is used. With no button it returns an empty string,
            // which callers treat as no further pages.
            var selectNodes = document.DocumentNode.SelectNodes("//button[@data-uix-load-more-href]");
            if (selectNodes == null)
                return String.Empty;
            return WebUtility.HtmlDecode(selectNodes[0].Attributes["data-uix-load-more-href"].Value);
        }
    }
}
