namespace SupportedSite.YoutubeParsers
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;

    using ValriNo;
    using ValriNoSDK;
    using SupportedSite.SitesCommon;

    public class YoutubeParsingCommon
    {
        /// <summary>
        /// Thumbnail patterns are tried in order and the first match wins. Returns "" when none
        /// match.
        /// </summary>
        public static string GetThumbnailFromData(string data)
        {
            var thumbnailMatch = YoutubeRegexes.ThumbnailParsers
                .Select(parser => parser.Match(data))
                .FirstOrDefault(match => match.Success);

            if (thumbnailMatch == null)
                return "";

            var thumbnail = thumbnailMatch.Groups[1].ToString();
            return !thumbnail.Contains("http") ? "http:" + thumbnail : thumbnail;
        }

        /// <summary>
        /// Title patterns are tried in order and the first match wins. Returns "" when none match.
        /// </summary>
        public static string GetTitleFromData(string data)
        {
            var titleMatch = YoutubeRegexes.TitleParsers
                .Select(parser => parser.Match(data))
                .FirstOrDefault(match => match.Success);

            return titleMatch != null && titleMatch.Success
                ? titleMatch.Groups[1].ToString()
                : "";
        }

        public static VideoInfo GetVideoInfoFromEntry(string entry)
        {
            return new VideoInfo(
                entry, 
                YoutubeRegexes.MainParse.UrlWithHref, 
                YoutubeRegexes.MainParse.Title, 
                YoutubeRegexes.MainParse.Thumbnail, 
                YoutubeRegexes.MainParse.Duration,
                YoutubeRegexes.MainParse.Date,
                YoutubeRegexes.MainParse.Description,
                YoutubeRegexes.MainParse.Views);
        }

        public static void SetListVideoInfo(ref ListVideoInfo listVideoInfo, IEnumerable<VideoInfo> videos)
        {
            // Appends to the existing entries rather than replacing them, and tags every entry
            // with the site id.
            listVideoInfo.m_videoInfo.AddRange(videos.Select(video => new SingleVideoInfo
            {
                m_url = video.Url,
                m_title = video.Title,
                m_thumbnail = video.ThumbnailUrl,
                m_duration = video.Duration,
                m_date = video.Date,
                m_description = video.Description,
                m_views = video.Views,
                m_siteID = SiteID.YoutubeCom
            }));
        }

        /// <summary>
        /// Skips duplicates by Contains (VideoInfo equality) and ignores additions once the limit
        /// is reached. Contains is a linear scan, so filling n items costs O(n²).
        /// </summary>
        public static void AddInfo(ref List<VideoInfo> videos, VideoInfo info, int limit = 100000)
        {
            if(!videos.Contains(info) && videos.Count < limit)
                videos.Add(info);
        }

        public static bool VerificationBadgesIsExist(string data)
        {
            return data.Contains("yt-channel-title-icon-verified");
        }

        /// <summary>
        /// Adds the consent cookie for every subdomain of .youtube.com on path "/".
        /// </summary>
        public static void AppendNewYoutubePolicyCookie(CookieCollection youtubeRequestCookieCollection)
        {
            youtubeRequestCookieCollection.Add(
                new Cookie("SOCS", "CAI", "/", ".youtube.com"));
        }

        public static void AppendHideBrowserUpgradeBoxCookie(CookieCollection youtubeRequestCookieCollection)
        {
            youtubeRequestCookieCollection.Add(
                new Cookie("hideBrowserUpgradeBox", "true", "/", ".youtube.com"));
        }

        /// <summary>
        /// Turns a header such as "a=1; b=2" into cookies for .youtube.com. Parts without '=' are
        /// skipped. A part with more than one '=', such as "x=ab==", splits into more than two
        /// pieces and is also skipped.
        /// </summary>
        public static CookieContainer ParseToCookieContainer(string cookie)
        {
            var cc = new CookieContainer();
            foreach (var cookiePart in cookie
                .Split(';')
                .Where(c=> c.Contains("=")))
            {
                var cookieSplitted = cookiePart.Split('=');
                if (cookieSplitted.Length == 2)
                {
                    cc.Add(
                        new Cookie(cookieSplitted[0].Trim(),
                                   cookieSplitted[1].Trim(),
                                   "/",
                                   ".youtube.com"));
                }
            }
            return cc;
        }
    }
}
