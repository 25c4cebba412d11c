/*
 * Builds a SingleVideoInfo for a video page by taking the numeric id from the URL, fetching the
 * canonical page and scraping the title, thumbnail and video links. Direct flv, low and high links
 * are added as they are. An HLS master playlist is parsed, and each variant playlist is then
 * fetched and parsed in turn. Each variant gets a TwitchDownloader registered with the local
 * TwitchHttpProxy, and the link that proxy returns is what gets added. The proxy's listener is
 * started on a background task in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ValriNoSDK;
using SupportedSite.TwitchTools;

namespace ValriNo.SupportedSite
{
    public class xVideos : AbstractSite
    {
        /// <summary>
        /// (?x) turns on free-spacing mode; the id is the run of digits after any of the three
        /// accepted URL forms.
        /// </summary>
        private readonly Regex _validUrlRegex = new Regex(@"(?x)https?://(?:(?:www\.)?xvideos\.com/video|flashservice\.xvideos\.com/embedframe/|static-hw\.xvideos\.com/swf/xv-player\.swf\?.*?\bid_video=)(?<id>[0-9]+)");
        private readonly TwitchHttpProxy _twitchProxy;

        public override SiteID SiteID => SiteID.xVideos;

        public xVideos()
        {
            _twitchProxy = new TwitchHttpProxy();

            Task.Factory.StartNew(_twitchProxy.StartListener);
        }

        public override AbstractInfo Parse(PageData page)
        {
            SingleVideoInfo info = new SingleVideoInfo
            {
                m_siteID = SiteID,
                m_url = page.Url
            };

            // A URL that does not match gives an empty id, and the request then goes to
            // ".../video/".
            string video_id = _validUrlRegex.Match(info.m_url).Groups["id"].Value;
            page.Data =
                HTTPOperations.Instance.RequestSource($"http://www.xvideos.com/video{video_id}/");

            string title = new Regex("<title>(?<title>.+?)\\s+-\\s+XVID").Match(page.Data).Groups["title"].Value;
            // The first pattern captures the quoted argument of setThumbUrl, using \1 to match the
            // same closing quote; the url_bigthumb pattern is only tried when the first fails.
            string thumbnail = page.Data.SearchRegex("thumbnail", @"setThumbUrl\(\s*([""\'])(?<thumbnail>(?:(?!\1).)+)\1", @"url_bigthumb=(?<thumbnail>.+?)&amp");

            string flvUrl = new Regex("flv_url=(.+?)&").Match(page.Data).Groups[1].Value;
            if (!string.IsNullOrEmpty(flvUrl))
            {
                QualityInfo qInfo = new QualityInfo(Uri.UnescapeDataString(flvUrl))
                {
                    m_formatType = FormatType.VideoUnmuxed
                };

                info.AddVideoLinkInfo(qInfo);
            }

            var urlMatches = new Regex(@"setVideo([^(]+)\(([""\'])(http.+?)\2\)").Matches(page.Data);
            foreach (Match item in urlMatches)
            {
                string formatId = item.Groups[1].Value.ToLower();
                string formatUrl = item.Groups[3].Value;

                if (formatId == "hls")
                {
                    string m3u8Playlist = HTTPOperations.Instance.RequestSource(formatUrl);
                    // The base has no trailing slash; GetTwitchDownloadInfoForQuality puts the '/'
                    // back when it joins a variant URI.
                    var baseUrlOfm3uPlaylists = formatUrl.Substring(0, formatUrl.LastIndexOf('/'));

                    M3U8Parser parser = new M3U8Parser();
                    // Only the Qualities of this master playlist are used; each variant is fetched
                    // again below to get its own chunks and duration.
                    TwitchDownloadInfo downloadInfo = new TwitchDownloadInfo(parser.Parse(m3u8Playlist), formatUrl);
                    Dictionary<TwitchQualityInfo, string> qualities = downloadInfo.M3U8Content.Qualities;
                    foreach (var q in qualities)
                    {
                        var downloadInfoForQuality = GetTwitchDownloadInfoForQuality(qualities, q.Key, baseUrlOfm3uPlaylists);

                        TwitchDownloader twitchDownloader = new TwitchDownloader(downloadInfoForQuality);
                        QualityInfo qInfo = new QualityInfo(_twitchProxy.CreateDownloadLink(twitchDownloader))
                        {
                            m_formatType = FormatType.VideoMuxed,
                            m_size = (long) downloadInfoForQuality.M3U8Content.Duration * q.Key.Bandwidth / 8,
                        };
                        info.AddVideoLinkInfo(qInfo);
                    }

                    continue;
                }

                // Any other setVideo names are ignored.
                if (new[] { "urllow", "urlhigh" }.Contains(formatId))
                {
                    QualityInfo qInfo = new QualityInfo(Uri.UnescapeDataString(formatUrl))
                    {
                        m_formatType = FormatType.VideoMuxed
                    };

                    info.AddVideoLinkInfo(qInfo);
                    continue;
                }
            }

            info.m_videoID = video_id;
            info.m_title = title;
            info.m_thumbnail = thumbnail;

            return info;
        }

        private static TwitchDownloadInfo GetTwitchDownloadInfoForQuality(Dictionary<TwitchQualityInfo, string> inputQualities, TwitchQualityInfo quality, string baseUrlOfm3uPlaylists)
        {
            // Joins the variant URI from the master playlist onto the master's directory, and that
            // URL also becomes the download base for the variant's chunks.
            var m3u8PlaylistUri = string.Format("{0}/{1}", baseUrlOfm3uPlaylists, inputQualities[quality]);
            string m3u8Playlist = HTTPOperations.Instance.RequestSource(m3u8PlaylistUri);
            M3U8Parser parser = new M3U8Parser();
            return new TwitchDownloadInfo(parser.Parse(m3u8Playlist), m3u8PlaylistUri);
        }
    }
}
