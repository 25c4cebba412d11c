using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using ValriNo;
using ValriNoSDK;
using HtmlAgilityPack;
using SupportedSite.SitesCommon;
using ValriNo.SupportedSite;
using PageData = ValriNo.AbstractSite.PageData;

namespace SupportedSite.YoutubeParsers
{
    /// <summary>
    /// The selector passed in by each subclass decides which anchors count as video links.
    /// </summary>
    public class YoutubeContentListPageParser : ISiteParser
    {
        private readonly IHttpOperations _operations;
        private readonly string _hrefNodeSelector;
        private CookieCollection _youtubeRequestCookieCollection = new CookieCollection();

        public YoutubeContentListPageParser(IHttpOperations operations, string hrefNodeSelector)
        {
            _operations = operations;
            _hrefNodeSelector = hrefNodeSelector;
            // The consent cookie is added once per instance and is sent with every page request.
            YoutubeParsingCommon.AppendNewYoutubePolicyCookie(_youtubeRequestCookieCollection);
        }

        public static bool Is(PageData page)
        {
            var match = YoutubeRegexes.Is.Show.Match(page.Url);
            return match.Success;
        }

        public AbstractInfo Parse(PageData page)
        {
            var listInfo = new ListVideoInfo();
            page.Data = ValriNo.HTTPOperations.Instance.RequestSourceWithCookies(page.Url, ref _youtubeRequestCookieCollection, null);
            var document = new HtmlDocument();
            document.LoadHtml(page.Data);
            var moreVideosExtractor = new MoreVideosExtractor(_operations);
            // The page is expanded with all load-more fragments before links are selected, so the
            // document then holds the combined HTML.
            document.LoadHtml(moreVideosExtractor.GetPageData(document, page.Data, 100));
            var videoHrefs = new List<string>();
            var hrefCollectionNode = document.DocumentNode.SelectNodes(_hrefNodeSelector);

            // When the selector finds nothing, videoId and playlistId pairs are read from the JSON
            // embedded in the page instead.
            if (hrefCollectionNode == null || !hrefCollectionNode.Any())
            {
                var regex = new Regex(@"""watchEndpoint"":{""videoId"":""([\w\d\\=\-_]*)"",""playlistId"":""([\w\d\\=\-_]*)"",""index", RegexOptions.IgnoreCase);
                foreach (Match match in regex.Matches(document.DocumentNode.InnerHtml))
                {
                    if (!match.Success) continue;
                    var videoId = match.Groups[1].ToString();
                    var playlistId = match.Groups[2].ToString();

                    // The built URL uses ';' rather than '&' to separate the v and list
                    // parameters.
                    videoHrefs.Add(string.Format(@"http://www.youtube.com/watch?v={0};list={1}", videoId, playlistId));
                }
            }
            else
            {
                var youtubeDomain = "http://www.youtube.com";
                foreach (var hrefNode in hrefCollectionNode)
                {
                    var href = hrefNode.Attributes["href"].Value;
                    href = WebUtility.HtmlDecode(href);
                    var fullHref = youtubeDomain + href;
                    videoHrefs.Add(fullHref);
                }
            }

            // Parsing
            var contentParser = new ExternalYouTubeParser(null);

            foreach (var videoHref in videoHrefs)
            {
                AbstractInfo parsed;
                try
                {
                    // Each video is parsed separately and may make its own requests.
                    parsed = contentParser.Parse(new PageData { Url = videoHref });
                    parsed.m_siteID = SiteID.YoutubeCom;
                }
                catch (ParserException ex)
                {
                    // Age-restricted and invalid videos are skipped. Any other parser error aborts
                    // the whole list.
                    if (ex.Error == ParserError.ContentIsAgeRestricted || ex.Error == ParserError.InvalidPage)
                    {
                        continue;
                    }
                    else
                        throw;
                }

                if (parsed is SingleVideoInfo)
                    listInfo.m_videoInfo.Add((SingleVideoInfo)parsed);
            }

            // This throws only when no links were found. If links were found but every one was
            // skipped, an empty list is returned.
            if (videoHrefs == null || videoHrefs.Count == 0)
                throw new ParserException("Can't find direct video urls in playlist");

            //title / thumbnail
            listInfo.m_url = page.Url;
            listInfo.m_title = YoutubeParsingCommon.GetTitleFromData(page.Data);
            listInfo.m_thumbnail = YoutubeParsingCommon.GetThumbnailFromData(page.Data);
            listInfo.m_verificationBadges = YoutubeParsingCommon.VerificationBadgesIsExist(page.Data);
            // The id is taken from group 1 of the Show pattern, and group 2 is used when group 1
            // is empty.
            listInfo.m_videoID = YoutubeRegexes.Is.Show.Match(page.Url).Groups[1].Value;
            if (String.IsNullOrEmpty(listInfo.m_videoID))
                listInfo.m_videoID = YoutubeRegexes.Is.Show.Match(page.Url).Groups[2].Value;

            return listInfo;
        }

        public AbstractInfo Parse(ValriNo.AbstractSite.PageData page, ITimestampDependedSignatureDecipher signatureDecipher)
        {
            return Parse(page);
        }
    }
}
