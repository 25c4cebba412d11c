/*
 * Checks the handlers that turn HLS playlists into links, end to end over HTTP. Each test parses
 * an address and checks the fields and link kinds that come back. For a local link it fetches the
 * link and compares the bytes with the segment files joined in playlist order. The last two tests
 * call the Twitch helpers directly: two proxies must get different ports, and the retriever lists
 * a master playlist's variants before reading one variant's chunk list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

using DownloaderCommon;
using SupportedSite.TwitchTools;
using ValriNoSDK;

using Xunit;

namespace ValriNo.Tests
{
    public class HlsTests
    {
        /// <summary>
        /// The 10-second timeout makes a hung local server fail the test rather than stall it.
        /// Because .Result wraps failures in AggregateException, the test that checks a failing
        /// fetch unwraps that exception.
        /// </summary>
        private static byte[] Fetch(string localLink)
        {
            using HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            return client.GetByteArrayAsync(localLink).Result;
        }

        /// <summary>
        /// Concatenates the named files in the order given, which is the body a local HLS link must
        /// serve.
        /// </summary>
        private static byte[] Joined(string folder, params string[] segments)
        {
            return segments.SelectMany(s => File.ReadAllBytes(Path.Combine(WebStandInStart.Root, folder, s))).ToArray();
        }

        /// <summary>
        /// Asserts the return code before the cast. On the error path the returned info is still
        /// cast, so callers that expect a failure only use the code.
        /// </summary>
        private static SingleVideoInfo Parse(ISite site, string url, uint expectedCode = 0)
        {
            Assert.Equal(expectedCode, site.Parse(url, out AbstractInfo info));
            return (SingleVideoInfo)info;
        }

        [Fact]
        public void XVideos_GivesTheDirectLinksAndOneLocalLinkPerHlsVariant_ThatServesTheJoinedSegments()
        {
            SingleVideoInfo video = Parse(new ValriNo.SupportedSite.xVideos(), "https://www.xvideos.com/video12345/sunset_over_the_sea");

            Assert.Equal("12345", video.m_videoID);
            Assert.Equal("Sunset over the sea", video.m_title);
            Assert.Equal("https://img.xvideos.com/thumbs/12345/xv_1.jpg", video.m_thumbnail);
            // The first three links are the page's direct addresses, kept with their query
            // strings.
            Assert.Equal(new[] { "http://cdn.xvideos.com/videos/flv/12345.flv?e=1", "https://cdn.xvideos.com/videos/3gp/12345/low.mp4?e=1", "https://cdn.xvideos.com/videos/mp4/12345/high.mp4?e=1" },
                video.VideoLink.Take(3).Select(l => l.m_url));
            // Five links: one unmuxed and four muxed. The last two are the local HLS links that
            // the next line picks out.
            Assert.Equal(new[] { FormatType.VideoUnmuxed, FormatType.VideoMuxed, FormatType.VideoMuxed, FormatType.VideoMuxed, FormatType.VideoMuxed },
                video.VideoLink.Select(l => l.m_formatType));
            QualityInfo[] hls = video.VideoLink.Where(l => l.m_url.StartsWith("http://localhost:")).ToArray();
            // The expected sizes are 15 × 800000 / 8 = 1,500,000 and 15 × 1600000 / 8 = 3,000,000,
            // one per local link, in order.
            Assert.Equal(new long[] { 15 * 800000 / 8, 15 * 1600000 / 8 }, hls.Select(l => l.m_size));
            // The second local link must serve the 720p segments joined in order.
            Assert.Equal(Joined("hls.xvideos.com/videos/hls/1/2/3", "hls-720p-0.ts", "hls-720p-1.ts"), Fetch(hls[1].m_url));
        }

        [Fact]
        public void SupportedSiteXVideos_FollowsTheRelativeRedirectToThePage_AndGivesTheSameKindsOfLinks()
        {
            // global:: is needed because, inside ValriNo.Tests, the bare name SupportedSite would
            // resolve to ValriNo.SupportedSite. This reaches the other xVideos class, which labels
            // the same links FLV and MP4 instead.
            SingleVideoInfo video = Parse(new global::SupportedSite.xVideos(), "https://www.xvideos.com/video67890/old_name");

            Assert.Equal("67890", video.m_videoID);
            Assert.Equal("Mountain walk & view", video.m_title);
            Assert.Equal("https://img.xvideos.com/thumbs/big/67890.jpg", video.m_thumbnail);
            Assert.Equal(new[] { FormatType.FLV, FormatType.MP4, FormatType.MP4, FormatType.MP4, FormatType.MP4 },
                video.VideoLink.Select(l => l.m_formatType));
            Assert.Equal("http://cdn.xvideos.com/videos/flv/67890.flv", video.VideoLink[0].m_url);
            // Index 3 is the first local link, which serves the 360p segments.
            Assert.Equal(Joined("hls.xvideos.com/videos/hls/1/2/3", "hls-360p-0.ts", "hls-360p-1.ts"), Fetch(video.VideoLink[3].m_url));
        }

        [Fact]
        public void PornHub_GivesTheFlashvarsLinks_WithTheDefaultQualityForAListOfQualities()
        {
            SingleVideoInfo video = Parse(new global::SupportedSite.PornHub(new CurlHelper()), "https://www.pornhub.com/view_video.php?viewkey=phf");

            Assert.Equal("River rafting", video.m_title);
            Assert.Equal(420, video.m_duration);
            Assert.Equal("https://ci.phncdn.com/videos/phf/thumb.jpg", video.m_thumbnail);
            Assert.Equal(new[] { FormatType.MP4, FormatType.FLV }, video.VideoLink.Select(l => l.m_formatType));
            // The list keeps the page's order: 1080 first, then 480.
            Assert.Equal(new[] { 1080, 480 }, video.VideoLink.Select(l => l.m_video.Height));
            Assert.Equal(1920, video.VideoLink[0].m_video.Width);
            Assert.All(video.VideoLink, l => Assert.Equal(CodecID.avc1_64001E, l.m_video.CodecID));
        }

        [Fact]
        public void PornHub_WithOnlyADashFlashvarsEntry_PrefersTheMp4JsVariables_WithTheHeightFromTheAddress()
        {
            SingleVideoInfo video = Parse(new global::SupportedSite.PornHub(new CurlHelper()), "https://www.pornhub.com/view_video.php?viewkey=phj");

            QualityInfo link = Assert.Single(video.VideoLink);
            // The %2B in the query must stay escaped exactly as found.
            Assert.Equal("https://ev.phncdn.com/videos/phj/720P_4000K_phj.mp4?validfrom=1&hash=ab%2Bcd", link.m_url);
            Assert.Equal(FormatType.MP4, link.m_formatType);
            Assert.Equal(720, link.m_video.Height);
        }

        /// <summary>
        /// ph4's master address is joined from an earlier variable, with spaces around '='.
        /// </summary>
        [Fact]
        public void PornHub_WithOnlyAnM3u8JsVariable_GivesALocalLinkThatServesTheJoinedSegments_BesideAnotherHandlersLink()
        {
            ISite xVideos = new ValriNo.SupportedSite.xVideos();
            ISite pornHub = new global::SupportedSite.PornHub(new CurlHelper());
            SingleVideoInfo video = Parse(pornHub, "https://www.pornhub.com/view_video.php?viewkey=ph4");

            QualityInfo link = Assert.Single(video.VideoLink);
            Assert.StartsWith("http://localhost:", link.m_url);
            Assert.Equal(720, link.m_video.Height);
            // The expected size is 12 × 2000000 / 8 = 3,000,000.
            Assert.Equal(12L * 2000000 / 8, link.m_size);
            Assert.Equal(Joined("ev-h.phncdn.com/hls/videos/ph4/720P_4000K_ph4.mp4", "seg-1-v1-a1.ts", "seg-2-v1-a1.ts"), Fetch(link.m_url));
            // A path the local server did not hand out must fail. The non-success status surfaces
            // as HttpRequestException inside the AggregateException from .Result.
            Assert.IsType<HttpRequestException>(Assert.Throws<AggregateException>(() => Fetch(new Uri(link.m_url).GetLeftPart(UriPartial.Authority) + "/")).InnerException);
            // An xVideos local link made after the PornHub one must still serve its own segments,
            // so two local servers work side by side.
            Assert.Equal(Joined("hls.xvideos.com/videos/hls/1/2/3", "hls-720p-0.ts", "hls-720p-1.ts"),
                Fetch(Parse(xVideos, "https://www.xvideos.com/video12345/sunset_over_the_sea").VideoLink.Last().m_url));
        }

        [Fact]
        public void PornHub_GivesCode75ForBrokenFlashvars()
        {
            Parse(new global::SupportedSite.PornHub(new CurlHelper()), "https://www.pornhub.com/view_video.php?viewkey=ph2", 75);
        }

        [Fact]
        public void TwitchHttpProxy_TakesItsPortWhenMade_SoTheNextProxyMadeGetsAnother()
        {
            // The null argument is enough here, because only the port of the returned address is
            // compared.
            Uri first = new Uri(new TwitchHttpProxy().CreateDownloadLink(null));
            Uri second = new Uri(new TwitchHttpProxy().CreateDownloadLink(null));

            Assert.NotEqual(first.Port, second.Port);
        }

        [Fact]
        public void TwitchDownloadInfoRetriever_ListsTheVariantsOfTheSignedMasterPlaylist_AndReadsTheChunksOfOne()
        {
            TwitchDownloadInfoRetriever retriever = new TwitchDownloadInfoRetriever("https://www.twitch.tv/videos/123456789");

            Dictionary<TwitchQualityInfo, string> qualities = retriever.ExtractQualities();

            // The variants come out in playlist order, with the Chunked source first at 6000000
            // and 480p30 second at 1500000.
            Assert.Equal(new[] { VideoQuality.Chunked, VideoQuality.p480p30 }, qualities.Keys.Select(q => q.FoundedQuality));
            Assert.Equal(new[] { 6000000, 1500000 }, qualities.Keys.Select(q => q.Bandwidth));
            // Keys.Last() picks the 480p30 variant, whose chunk playlist holds three chunks and
            // whose address ends in 480p30/index-dvr.m3u8.
            TwitchDownloadInfo info = retriever.GetTwitchDownloadInfoByQuality(qualities, qualities.Keys.Last());
            Assert.Equal(new[] { "0.ts", "1.ts", "2.ts" }, info.M3U8Content.Chunks);
            Assert.Equal(24.25, info.M3U8Content.Duration);
            Assert.Equal("https://d2nvs31859zcd8.cloudfront.net/abc_123456789/480p30/index-dvr.m3u8", info.VideoDownloadEndpointUrl);
        }
    }
}
