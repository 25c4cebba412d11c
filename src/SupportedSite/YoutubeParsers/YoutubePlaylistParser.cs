/*
 * Turns a playlist page URL into a ListVideoInfo. The two-letter prefix of the playlist identifier
 * is mapped to a gdata feed URL, and that feed is read in pages of 50 entries. The page itself is
 * fetched with a cookie collection that the constructor seeds with a policy cookie, while the feed
 * pages go through the injected operations. Clip and episode lists take their title from the page
 * heading; other lists take it from the first feed page that yields one.
 */
namespace SupportedSite.YoutubeParsers
{
    using ValriNo;
    using PageData = ValriNo.AbstractSite.PageData;
    using ValriNoSDK;
    using SupportedSite.SitesCommon;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using Toggling;

    /// <summary>
    /// Class for parsing playlists
    /// </summary>
    public class YoutubePlaylistParser : ISiteParser
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public YoutubePlaylistParser(IHttpOperations operations)
        {
            this._operations = operations;
            // Seeded once per instance; every Parse reuses this same collection and passes it by
            // ref.
            YoutubeParsingCommon.AppendNewYoutubePolicyCookie(this._youtubeRequestCookieCollection);
        }
        
        /// <summary>
        /// Defines can or not this parser parse the specified page
        /// </summary>
        public static bool CanParse(PageData page)
        {
            // While the toggle is on, this parser claims no page, whatever its URL.
            if (Configuration.IsEnabled<SingleTrackWorkflowConfigToggle>())
            {
                return false;
            }

            return YoutubeRegexes.Is.Playlist.Match(page.Url).Success;
        }

        /// <summary>
        /// Parse the specified page and return initialized structure
        /// </summary>
        public AbstractInfo Parse(PageData page)
        {
            ListVideoInfo videoInfo = new ListVideoInfo();

            // Uses the shared HTTPOperations instance rather than _operations; the CL and EL cases
            // read their title from this data.
            page.Data = HTTPOperations.Instance.RequestSourceWithCookies(page.Url, ref this._youtubeRequestCookieCollection);

            string identifier = YoutubeRegexes.Is.Playlist.Match(page.Url).Groups[1].Value;

            // An identifier shorter than two characters makes Substring throw. Example: PLabc
            // gives PL and .../playlists/PLabc; an unlisted prefix such as ab12 falls to the
            // default case and becomes .../playlists/PLab12.
            string type = identifier.Substring(0, 2);

            string baseUrl = "";

            switch (type)
            {
                // generic playlist (ex. favorites)
                case "UU":
                    baseUrl = GetUploadsPlaylistBaseUrl(page);
                    break;

                // compilation playlist
                case "CL":
                    videoInfo.m_title = GetTitleFromClipOrEpisodePage(page.Data);
                    baseUrl = GetClipsPlaylistBaseUrl(identifier);
                    break;

                // episodes playlist
                case "EL":
                    videoInfo.m_title = GetTitleFromClipOrEpisodePage(page.Data);
                    baseUrl = GetEpisodesPlaylistBaseUrl(identifier);
                    break;

                // standart playlist
                case "PL":
                case "SP":
                case "EC":
                case "FL":
                case "AL":
                    baseUrl = GetStandartPlaylistBaseUrl(identifier);
                    break;

                default:
                    baseUrl = GetOtherPlaylistBaseUrl(identifier);
                    break;
            }

            // m_title can go by ref only because it is a field; a title already set by the CL or
            // EL case keeps the feed from overwriting it.
            this.Parse(videoInfo, baseUrl, ref videoInfo.m_title, 500);

            videoInfo.m_url = page.Url;
            videoInfo.m_videoID = identifier;

            return videoInfo;
        }

        /// <summary>
        /// Workaround for Playlists: delegates to Parse(PageData page).
        /// </summary>
        public AbstractInfo Parse(PageData page, ITimestampDependedSignatureDecipher signatureDecipher)
        {
            return this.Parse(page);
        }

        /// <summary>
        /// Try to access default user playlist, if no alternatives are available
        /// </summary>
        private static string GetUploadsPlaylistBaseUrl(PageData page)
        {
            // If the heading or the /user/ link inside it is missing, the name is empty and the
            // URL reads users//uploads.
            string user = Regex.Match(Regex.Match(page.Data, "<h1 class=\"branded-page-header-title\">(.+?)</h1>", RegexOptions.Singleline).Groups[1].ToString(), "/user/([A-Za-z0-9_-]+)").Groups[1].ToString();

            return "http://gdata.youtube.com/feeds/api/users/" + user + "/uploads";
        }

        /// <summary>
        /// Parsing clips playlist title
        /// </summary>
        private string GetTitleFromClipOrEpisodePage(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                return string.Empty;
            }

            // Singleline lets the heading span lines; the lazy group stops at the first closing
            // tag and is returned as raw HTML text.
            Match match = Regex.Match(data, "<h2 class=\"epic-nav-item-heading\">(.+?)</h2>", RegexOptions.Singleline);
            if (!match.Success)
            {
                return string.Empty;
            }

            return match.Groups[1].Value;
        }

        /// <summary>
        /// Playlist URL for compilations
        /// </summary>
        private static string GetClipsPlaylistBaseUrl(string playlistId)
        {
            // Substring(2) strips the CL prefix, so CLxyz yields .../seasons/xyz/clips?v=2.
            return "https://gdata.youtube.com/feeds/api/seasons/" + playlistId.Substring(2) + "/clips?v=2";
        }

        /// <summary>
        /// Playlist URL for episodes
        /// </summary>
        private static string GetEpisodesPlaylistBaseUrl(string playlistId)
        {
            // As with clips: ELxyz yields .../seasons/xyz/episodes?v=2.
            return "https://gdata.youtube.com/feeds/api/seasons/" + playlistId.Substring(2) + "/episodes?v=2";
        }

        /// <summary>
        /// Playlist URL for playlist
        /// </summary>
        private static string GetStandartPlaylistBaseUrl(string playlistId)
        {
            return "http://gdata.youtube.com/feeds/api/playlists/" + playlistId;
        }

        /// <summary>
        /// Playlist URL for other
        /// </summary>
        private static string GetOtherPlaylistBaseUrl(string playlistId)
        {
            // An identifier without a listed prefix gets PL prepended to form a standard playlist
            // id.
            return "http://gdata.youtube.com/feeds/api/playlists/PL" + playlistId;
        }

        /// <summary>
        /// Main sequence of playlist infomation extraction
        /// </summary>
        private void Parse(ListVideoInfo listVideoInfo, string baseGdataUrl, ref string title, int limit = 500)
        {
            List<VideoInfo> lVisitedPageVideoInfo = new List<VideoInfo>();

            // With limit 500 the pages start at 1, 51, ... 451, which makes ten requests; at i =
            // 10 the start would be 501, which fails the test.
            for (int i = 0; i * 50 + 1 < limit; i++)
            {
                // Clip and episode URLs already carry ?v=2, so the paging parameters join with &,
                // e.g. ...clips?v=2&max-results=50&start-index=51.
                string gdataUrl = baseGdataUrl + (baseGdataUrl.Contains('?') ? "&" : "?") + "max-results=" + 50 + "&start-index=" + (i * 50 + 1);

                string allPageData = this._operations.RequestSource(gdataUrl);

                // Retried on each page until a title is found; a title supplied by the caller is
                // kept.
                if (string.IsNullOrEmpty(title))
                    title = YoutubeParsingCommon.GetTitleFromData(allPageData);

                MatchCollection entriesCollection = Regex.Matches(allPageData, "<entry(.+?)</entry>", RegexOptions.Singleline);

                // An empty page means the feed ran out, so no further pages are requested.
                if (entriesCollection.Count == 0)
                {
                    break;
                }

                foreach (Match entryData in entriesCollection)
                {
                    var info = YoutubeParsingCommon.GetVideoInfoFromEntry(entryData.Groups[1].ToString());
                    // Entries lacking a title, a URL or a nonzero duration are skipped; AddInfo
                    // also receives the limit.
                    if (info.Title != null && !string.IsNullOrEmpty(info.Url) && info.Duration != 0)
                    {
                        YoutubeParsingCommon.AddInfo(ref lVisitedPageVideoInfo, info, limit);
                    }
                }
            }


            // The collected list is handed over once, after all pages; with no entries it is still
            // called, with an empty list.
            YoutubeParsingCommon.SetListVideoInfo(ref listVideoInfo, lVisitedPageVideoInfo);
        }

        /// <summary>
        /// Operations with HTTP
        /// </summary>
        private readonly IHttpOperations _operations;

        /// <summary>
        /// Container for cookie collection
        /// </summary>
        private CookieCollection _youtubeRequestCookieCollection = new CookieCollection();
    }
}
