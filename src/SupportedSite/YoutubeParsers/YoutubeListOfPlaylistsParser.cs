using ValriNo;
using ValriNoSDK;
using HtmlAgilityPack;
using SupportedSite.SitesCommon;
using System.Net;
using PageData = ValriNo.AbstractSite.PageData;

namespace SupportedSite.YoutubeParsers
{
    /// <summary>
    /// Builds a list of playlists from a show or channel page and parses each linked playlist in
    /// full.
    /// </summary>
    public class YoutubeListOfPlaylistsParser : ISiteParser
    {
        private readonly IHttpOperations _operations;
        private CookieCollection _youtubeRequestCookieCollection = new CookieCollection();

        public YoutubeListOfPlaylistsParser(IHttpOperations operations)
        {
            _operations = operations;
            // The consent cookie is added once per instance and is sent with every page request
            // made through this collection.
            YoutubeParsingCommon.AppendNewYoutubePolicyCookie(_youtubeRequestCookieCollection);
        }

        public static bool CanParse(PageData page)
        {
            var match = YoutubeRegexes.Is.Show.Match(page.Url);
            return match.Success;
        }

        public AbstractInfo Parse(PageData page)
        {
            var listInfo = new ListListVideoInfo();
            // The collection is passed by ref, so cookies returned by the site carry over to later
            // calls on this instance.
            page.Data = ValriNo.HTTPOperations.Instance.RequestSourceWithCookies(page.Url, ref _youtubeRequestCookieCollection, null);

            var document = new HtmlDocument();
            document.LoadHtml(page.Data);

            var youtubeDomain = "http://www.youtube.com";

            var hrefNodeSelectorForChannel = "//li[contains(@class,'channels-content-item')]//a[contains(@href,'playlist?list=')]";
            var hrefNodeSelectorForPlaylist = "//div[contains(@class,'playlist-metadata')]//a[@href]";
            var hrefCollectionNodeForChannel =
                document.DocumentNode.SelectNodes(hrefNodeSelectorForChannel);

            // The channel layout takes precedence. Playlist-metadata links are tried only when no
            // channel items are found.
            if (hrefCollectionNodeForChannel != null)
            {
                foreach (var hrefNode in hrefCollectionNodeForChannel)
                {
                    var href = hrefNode.Attributes["href"].Value;
                    var playlistUrl = youtubeDomain + href;

                    // Each playlist triggers its own requests, so total cost grows with the number
                    // of linked playlists.
                    var playlistParser = new YoutubePlaylistParser(_operations);
                    var playlistInfo = playlistParser.Parse(new PageData { Url = playlistUrl }) as ListVideoInfo;

                    // Results that are not a ListVideoInfo are dropped without error.
                    if (playlistInfo != null)
                        listInfo.m_listInfo.Add(playlistInfo);
                }
            }

            else
            {
                var hrefCollectionNodeForPlaylist =
                    document.DocumentNode.SelectNodes(hrefNodeSelectorForPlaylist);

                if (hrefCollectionNodeForPlaylist != null)
                    foreach (var hrefNode in hrefCollectionNodeForPlaylist)
                    {
                        var href = hrefNode.Attributes["href"].Value;
                        var playlistUrl = youtubeDomain + href;

                        var playlistParser = new YoutubePlaylistParser(_operations);
                        var playlistInfo = playlistParser.Parse(new PageData { Url = playlistUrl }) as ListVideoInfo;

                        if (playlistInfo != null)
                            listInfo.m_listInfo.Add(playlistInfo);
                    }
            }

            //title / thumbnail
            listInfo.m_url = page.Url;
            listInfo.m_title = YoutubeParsingCommon.GetTitleFromData(page.Data);
            listInfo.m_thumbnail = YoutubeParsingCommon.GetThumbnailFromData(page.Data);
            listInfo.m_verificationBadges = YoutubeParsingCommon.VerificationBadgesIsExist(page.Data);
            // The id is taken from group 1 of the Show pattern, and group 2 is used when group 1
            // is empty.
            listInfo.m_videoID = YoutubeRegexes.Is.Show.Match(page.Url).Groups[1].Value;
            if (string.IsNullOrEmpty(listInfo.m_videoID))
                listInfo.m_videoID = YoutubeRegexes.Is.Show.Match(page.Url).Groups[2].Value;

            return listInfo;
        }

        public AbstractInfo Parse(ValriNo.AbstractSite.PageData page, ITimestampDependedSignatureDecipher signatureDecipher)
        {
            return Parse(page);
        }
    }
}
