/*
 * Scrapes stream links from xvideos pages. Parse takes the numeric id from the URL, follows
 * redirects to the final page, then reads the title, thumbnail and links with regular expressions.
 * Direct FLV and MP4 URLs are added as found. Each HLS variant playlist is fetched and turned into
 * a link from the local proxy started in the constructor.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Net;
using Common.Extensions;
using ValriNo;
using ValriNoSDK;
using SupportedSite.TwitchTools;
using SupportedSite.YoutubeParsers;

namespace SupportedSite
{
    public static class StringExtensions
    {
        /// <summary>
        /// Tries the patterns in order and the first match wins. It returns the whole match when
        /// groupName is null or empty, otherwise that group's value, and null when no pattern
        /// matches.
        /// </summary>
        public static string SearchRegex(this string input, string groupName = null, params string[] regexes)
        {
            foreach (var reStr in regexes)
            {
                var match = new Regex(reStr).Match(input);
                if (match.Success)
                {
                    if (string.IsNullOrEmpty(groupName))
                    {
                        return match.Value;
                    }
                    else
                    {
                        return match.Groups[groupName].Value;
                    }
                }
            }

            return null;
        }
    }

    public class xVideos : AbstractSite
    {
        public override SiteID SiteID
        {
            get { return SiteID.xVideos; }
        }

        private readonly Regex _validUrlRegex;
        private readonly TwitchHttpProxy _hlsProxy;

        public xVideos()
        {
            // Covers watch, embed-frame and legacy player URLs, with the numeric id captured in
            // the group named id.
            _validUrlRegex = new Regex(@"(?x)https?://(?:(?:www\.)?xvideos\.com/video|flashservice\.xvideos\.com/embedframe/|static-hw\.xvideos\.com/swf/xv-player\.swf\?.*?\bid_video=)(?<id>[0-9]+)");

            _hlsProxy = new TwitchHttpProxy();

            // Started on a background task so it is already listening before Parse creates HLS
            // links.
            Task.Factory.StartNew(_hlsProxy.StartListener);
        }

        public override AbstractInfo Parse(PageData page)
        {
            SingleVideoInfo ret = new SingleVideoInfo
            {
                m_siteID = SiteID,
                m_url = page.Url
            };

            var urlMatch = _validUrlRegex.Match(ret.m_url);
            // A URL that does not match leaves the id empty.
            var videoId = urlMatch.Groups["id"].Value;

            var video_url = $@"http://www.xvideos.com/video{videoId}/_";

            var video_url_last = string.Empty;

            // Redirect updates video_url until it reports "not redirected"; video_url_last then
            // holds the final URL.
            while (video_url != "not redirected")
            {
                //if update to new url. try again
                video_url_last = video_url;

                // Relative locations are made absolute against the site root.
                if (video_url_last.StartsWith("/"))
                {
                    video_url_last = new Uri("http://www.xvideos.com" + video_url_last).GetFreeCanonicalizeUri().ToString();
                }

                HTTPOperations.Redirect(video_url_last, ref video_url);
            }

            page.Data = HTTPOperations.Instance.RequestSource(video_url_last, null);

            var re = new Regex(@"<h1 class=""inlineError"">(.+?)</h1>");
            var error = re.Match(page.Data).Value;

            // Takes the text before " - XVID", e.g. "Foo bar - XVIDEOS.COM" gives "Foo bar";
            // literal "&period;" is removed after decoding.
            string title = WebUtility.HtmlDecode(new Regex(@"<title>(?<title>.+?)\s+-\s+XVID").Match(page.Data)
                .Groups["title"].Value).Replace("&period;", "");

            // setThumbUrl('...') with either quote, closed by the same quote via \1, is tried
            // before url_bigthumb=.
            var thumbnail = page.Data.SearchRegex("thumbnail",
                @"setThumbUrl\(\s*([""\'])(?<thumbnail>(?:(?!\1).)+)\1",
                @"url_bigthumb=(?<thumbnail>.+?)&amp");
            re = new Regex(@"<span[^>]+class=[""\']duration[""\'][^>]*>.*?(\d[^<]+)");
            var durationTxt = re.Match(page.Data).Groups[1].Value;

            re = new Regex(@"flv_url=(.+?)&");
            // The value runs up to the next ampersand and is percent-decoded before being added.
            var flv_url = re.Match(page.Data).Groups[1].Value;
            if (!string.IsNullOrEmpty(flv_url))
            {
                var qInfo = new QualityInfo(Uri.UnescapeDataString(flv_url))
                {
                    m_formatType =FormatType.FLV
                };
                ret.AddVideoLinkInfo(qInfo);
            }

            // E.g. setVideoHLS("http..."): group 1 is the kind suffix, group 2 the quote, group 3
            // the URL.
            re = new Regex(@"setVideo([^(]+)\(([\""\'])(http.+?)\2\)");
            var ms = re.Matches(page.Data);
            foreach (Match match in ms)
            {
                var type = match.Groups[1].Value.ToLower();
                var link = match.Groups[3].Value;

                if (type == "hls")
                {
                    // Variant paths are joined to this base, e.g. a/b/hls.m3u8 gives a/b.
                    var baseUrlOfm3uPlaylists = link.Substring(0, link.LastIndexOf('/'));
                    var hlsContent = HTTPOperations.Instance.RequestSource(link, null);
                    M3U8Parser parser = new M3U8Parser();
                    var qualities = new TwitchDownloadInfo(parser.Parse(hlsContent), link).M3U8Content.Qualities;

                    foreach (var quality in qualities)
                    {
                        string variantUrl = $@"{baseUrlOfm3uPlaylists}/{qualities[quality.Key]}";
                        string content = HTTPOperations.Instance.RequestSource(variantUrl, null);
                        var segmentUrls = new M3U8Parser().Parse(content);
                        var hlsInfo = new TwitchDownloadInfo(segmentUrls, variantUrl);
                        string downloadLink = _hlsProxy.CreateDownloadLink(new TwitchDownloader(hlsInfo));
                        var qi = new QualityInfo(downloadLink) { m_formatType = FormatType.Mp4 };
                        // Estimated bytes are the truncated duration times Bandwidth over 8, e.g.
                        // 120.7 and 800000 give 120 * 800000 / 8 = 12000000.
                        qi.m_size = (long)hlsInfo.M3U8Content.Duration * quality.Key.Bandwidth / 8;
                        ret.AddVideoLinkInfo(qi);
                    }
                }
                else if (new[] { "urllow", "urlhigh" }.Contains(type))
                {
                    var qInfo = new QualityInfo(Uri.UnescapeDataString(link)) { m_formatType = FormatType.Mp4 };
                    ret.AddVideoLinkInfo(qInfo);
                }
            }

            ret.m_videoID = videoId;
            ret.m_title = title;
            ret.m_thumbnail = thumbnail;
            return ret;
        }
    }
}
