using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ValriNo;
using ValriNoSDK;
using SupportedSite.SitesCommon;
using PageData = ValriNo.AbstractSite.PageData;


namespace SupportedSite.YoutubeParsers
{
    /// <summary>
    /// Handles plain search URLs and a "prefix:count:query" form, reading results 50 at a time from
    /// the feed.
    /// </summary>
    public class YoutubeSearchQueryParser : ISiteParser
    {

        private readonly IHttpOperations _operations;

        public YoutubeSearchQueryParser(IHttpOperations operations)
        {
            _operations = operations;
        }

        public static bool CanParse(PageData page)
        {
            return IsSearchQuery(page) ||
                   IsSearchQuerySpecConstruction(page);
        }

        private static bool IsSearchQuery(PageData page)
        {
            return YoutubeRegexes.Is.SearchQuery
                .Match(page.Url)
                .Success;
        }

        private static bool IsSearchQuerySpecConstruction(PageData page)
        {
            return YoutubeRegexes.Is.SearchQuerySpecConstruction
                .Match(page.Url)
                .Success;
        }

        public AbstractInfo Parse(PageData page)
        {
            // Any URL that is not a plain search query is handled as the special construction.
            return !IsSearchQuery(page)
                       ? ParseSearchQuerySpecConstruction(page)
                       : ParseSearchQuery(page);
        }

        public AbstractInfo Parse(ValriNo.AbstractSite.PageData page, ITimestampDependedSignatureDecipher signatureDecipher)
        {
            return Parse(page);
        }

        private AbstractInfo ParseSearchQuery(PageData page)
        {
            var searchQueryInfo = new ListVideoInfo();
            string query = YoutubeRegexes.Is.SearchQuery
                .Match(page.Url)
                .Groups[1]
                .ToString();
            ParseSearchQueryCommon(searchQueryInfo, query);
            return searchQueryInfo;
        }

        private AbstractInfo ParseSearchQuerySpecConstruction(PageData page)
        {
            var searchQueryInfo = new ListVideoInfo();
            var matchInfo = page.Url.Split(':');
            // The first 8 characters of the text before the first colon are dropped and the rest
            // is the count; an 8-character prefix followed by "25" gives "25". The query is only
            // the text up to the next colon.
            var searchCount = matchInfo[0].Remove(0, 8);
            string query = Uri.EscapeDataString(matchInfo[1]);

            ParseSearchQueryCommon(searchQueryInfo, query, searchCount);
            return searchQueryInfo;
        }

        /// <summary>
        /// Limit rules: "all" (the default) gives 500 and empty gives 1. Any other value is
        /// converted with Convert.ToInt32, so non-numeric text throws FormatException; values of 0
        /// or below throw InvalidRequest, and values above 500 become 500.
        /// </summary>
        private void ParseSearchQueryCommon(ListVideoInfo searchQueryInfo, string query, string searchCount = @"all")
        {
            string gdataUrl = @"http://gdata.youtube.com/feeds/api/videos?q=" + query;
            int limit = 500;

            if (String.IsNullOrEmpty(searchCount))
                limit = 1;
            else if (searchCount.ToLower() != @"all")
            {
                limit = Convert.ToInt32(searchCount);
                    
                if (limit <= 0)
                    throw new ValriNo.SupportedSite.ParserException { Error = ValriNo.SupportedSite.ParserError.InvalidRequest };
                if (limit > 500) 
                    limit = 500;
            }
            
            Parse(searchQueryInfo, gdataUrl, ref searchQueryInfo.m_title, limit);
            searchQueryInfo.m_videoID = query;
        }

        private void Parse(ListVideoInfo listVideoInfo, string baseGdataUrl, ref string title, int limit = 500)
        {
            var videos = new List<VideoInfo>();
            // Pages hold 50 results at start indexes 1, 51, 101 and so on. A limit of 500 gives
            // ten requests (i from 0 to 9). A limit of 1 gives one.
            for (int i = 0; i * 50 + 1 <= limit; i++)
            {
                var query =
                    baseGdataUrl +
                    (baseGdataUrl.Contains('?') ? "&" : "?") +
                    "max-results=" + 50 +
                    "&start-index=" + (i * 50 + 1);
                var pageData = _operations.RequestSource(query);

                // The title is set from the first page that yields one and is then kept.
                if (String.IsNullOrEmpty(title)) title = YoutubeParsingCommon.GetTitleFromData(pageData);

                var matches = Regex.Matches(pageData, @"<entry(.+?)</entry>", RegexOptions.Singleline);
                // A page with no entries ends paging before the limit is reached.
                if (matches.Count == 0)
                    break;

                // Entries without a title or URL, or with zero duration, are skipped; AddInfo
                // stops adding at the limit.
                foreach (var videoInfo in matches
                    .Cast<Match>()
                    .Select(entryMatch => YoutubeParsingCommon.GetVideoInfoFromEntry(entryMatch.Groups[1].ToString()))
                    .Where(videoInfo => videoInfo.Title != null && !string.IsNullOrEmpty(videoInfo.Url) && videoInfo.Duration != 0))
                        YoutubeParsingCommon.AddInfo(ref videos, videoInfo, limit);
            }

            YoutubeParsingCommon.SetListVideoInfo(ref listVideoInfo, videos);
        }
    }
}
