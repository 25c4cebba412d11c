/*
 * Exercises the small YouTube helpers that the parsers lean on. These cover reading playability
 * status, spotting a spoofed video by comparing ids, spotting age restriction, reading the player
 * config args and describing itags. They also cover choosing an inner client profile, reading the
 * gcr country from track URLs, turning a cookie string into a container, telling video files by
 * extension and sending requests through the HTTP wrapper. Each helper is tested on its own with
 * inputs built inline, except the two tests that request YouTube addresses. The spoof check and
 * the playability extractor agree: a different videoId in videoDetails marks the reply as not the
 * asked video and carries that id back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SupportedSite.SitesCommon;
using SupportedSite.YoutubeParsers;
using SupportedSite.YoutubeParsers.Models;
using ValriNoSDK;

using Xunit;

namespace ValriNo.Tests
{
    public class YoutubeChecksTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets a fresh extractor
        /// and no state carries over between them.
        /// </summary>
        private readonly PlayabilityStatusExtractor m_extractor = new PlayabilityStatusExtractor();

        [Fact]
        public void PlayabilityStatus_ReadsStatusAndReasonFromJson()
        {
            // Status UNPLAYABLE sets IsUnplayable, and the reason text about the uploader's
            // country also sets IsNotAvailableInThisCountry. The videoId matches the asked id, so
            // the spoof check does not override the status.
            PlayabilityStatus status = m_extractor.GetPlayabilityStatus(
                "{\"playabilityStatus\":{\"status\":\"UNPLAYABLE\",\"reason\":\"The uploader has not made this video available in your country\"},\"videoDetails\":{\"videoId\":\"abcdefghijk\"}}", "abcdefghijk");

            Assert.True(status.IsUnplayable);
            Assert.True(status.IsNotAvailableInThisCountry);
        }

        [Fact]
        public async Task PlayabilityStatus_ReadsTheStatusOfAQueryStringsPlayerResponse()
        {
            // The get_video_info reply is a query string rather than JSON, yet the extractor must
            // still find its player response and read OK from it.
            string reply = await new HttpClient().GetStringAsync("https://www.youtube.com/get_video_info?video_id=abcdefghijk");

            Assert.True(m_extractor.GetPlayabilityStatus(reply, "abcdefghijk").IsOk);
        }

        [Fact]
        public void PlayabilityStatus_ReportsASpoofedVideo_AndNothingForEmptyInput()
        {
            // The status is OK, but the videoId differs from the asked one, so the spoof check
            // wins: the result becomes IsVideoNotAvailableContent and Reason holds the other id.
            PlayabilityStatus spoofed = m_extractor.GetPlayabilityStatus("{\"playabilityStatus\":{\"status\":\"OK\"},\"videoDetails\":{\"videoId\":\"zzzzzzzzzzz\"}}", "abcdefghijk");

            Assert.True(spoofed.IsVideoNotAvailableContent);
            Assert.Equal("zzzzzzzzzzz", spoofed.Reason);
            // Empty input gives an Unknown status rather than an exception.
            Assert.True(m_extractor.GetPlayabilityStatus("", "abcdefghijk").IsUnknown);
        }

        [Fact]
        public void FakeVideoDetector_ComparesTheJsonVideoIdWithTheAskedOne()
        {
            // The JSON overload returns false with an empty string out when the ids match, and
            // also false when videoDetails is missing, so only a present and different id counts
            // as spoofed.
            Assert.False(YoutubeFakeVideoDetector.IsSpoofedVideo("abcdefghijk", "{\"videoDetails\":{\"videoId\":\"abcdefghijk\"}}", out string same));
            Assert.Equal("", same);
            Assert.False(YoutubeFakeVideoDetector.IsSpoofedVideo("abcdefghijk", "{}", out _));
            Assert.True(YoutubeFakeVideoDetector.IsSpoofedVideo("abcdefghijk", "{\"videoDetails\":{\"videoId\":\"zzzzzzzzzzz\"}}", out string other));
            Assert.Equal("zzzzzzzzzzz", other);
            // An asked id that is not 11 characters long, here 5, is refused with
            // ArgumentException. Text that is not JSON throws, and Assert.Throws requires exactly
            // the type Exception, not a subclass.
            Assert.Throws<ArgumentException>(() => YoutubeFakeVideoDetector.IsSpoofedVideo("short", "{}", out _));
            Assert.Throws<Exception>(() => YoutubeFakeVideoDetector.IsSpoofedVideo("abcdefghijk", "not json", out _));
        }

        [Fact]
        public void FakeVideoDetector_ComparesThePagesCanonicalAndAlternateLinks()
        {
            // The page overload compares the canonical link's id with the handheld alternate's.
            // {0} is filled with the alternate id, and on a mismatch the canonical id comes out.
            string page = "<link rel=\"canonical\" href=\"https://www.youtube.com/watch?v=abcdefghijk\">\n<link rel=\"alternate\" media=\"handheld\" href=\"https://m.youtube.com/watch?v={0}\">";

            Assert.True(YoutubeFakeVideoDetector.IsSpoofedVideo(string.Format(page, "zzzzzzzzzzz"), out string canonical));
            Assert.Equal("abcdefghijk", canonical);
            Assert.False(YoutubeFakeVideoDetector.IsSpoofedVideo(string.Format(page, "abcdefghijk")));
            // A page with neither link is not treated as spoofed.
            Assert.False(YoutubeFakeVideoDetector.IsSpoofedVideo("<html></html>"));
        }

        [Fact]
        public void RestrictedVideoChecker_LooksForTheAgeRestrictionProperty()
        {
            RestrictedVideoChecker checker = new RestrictedVideoChecker();

            // Only the og:restrictions:age property counts; any other meta property, and a null
            // page, give false.
            Assert.True(checker.IsAgeRestricted("<meta property=\"og:restrictions:age\" content=\"18+\">"));
            Assert.False(checker.IsAgeRestricted("<meta property=\"og:title\" content=\"x\">"));
            Assert.False(checker.IsAgeRestricted(null));
        }

        [Fact]
        public void YtPlayerConfigParser_ReadsTheDetailsAndStreamMapsFromTheArgs_AMissingMapAsNull()
        {
            // player_response sits inside args as a JSON string, so JsonConvert.ToString quotes
            // and escapes it. The trailing braces close args and the outer object, which lets the
            // same tail serve both configs below.
            string playerResponse = ",\"player_response\":"
                + JsonConvert.ToString("{\"videoDetails\":{\"title\":\"Config video\",\"lengthSeconds\":\"125\",\"thumbnail\":{\"thumbnails\":[{\"url\":\"small.jpg\"},{\"url\":\"large.jpg\"}]}}}") + "}}";

            YtPlayerConfigInfo info = YtPlayerConfigParser.Parse(JObject.Parse("{\"args\":{\"adaptive_fmts\":\"itag=137\",\"url_encoded_fmt_stream_map\":\"itag=18\"" + playerResponse));

            // The last thumbnail is taken, and lengthSeconds arrives as the string "125" and
            // becomes a 125-second TimeSpan.
            Assert.Equal("Config video", info.Title);
            Assert.Equal("large.jpg", info.Thumbnail);
            Assert.Equal(TimeSpan.FromSeconds(125), info.VideoDuration);
            Assert.Equal("itag=137", info.AdaptiveFmtMap);
            Assert.Equal("itag=18", info.FmtMap);
            YtPlayerConfigInfo adaptiveOnly = YtPlayerConfigParser.Parse(JObject.Parse("{\"args\":{\"adaptive_fmts\":\"itag=137\"" + playerResponse));
            Assert.Equal("itag=137", adaptiveOnly.AdaptiveFmtMap);
            // Without url_encoded_fmt_stream_map the parse still succeeds with FmtMap null, but
            // without adaptive_fmts the whole result is null.
            Assert.Null(adaptiveOnly.FmtMap);
            Assert.Null(YtPlayerConfigParser.Parse(JObject.Parse("{\"args\":{\"title\":\"no maps\"}}")));
        }

        /// <summary>
        /// Known itags map to a fixed format, label, content type and audio bitrate, and the label
        /// is compared exactly, including the trailing space for 333. An unknown itag such as 999
        /// is video-only with empty strings, and 0 is Undefined.
        /// </summary>
        [Theory]
        [InlineData(18, "Mp4", "360p", Quality.ContentType.VideoWithAudio, 96)]
        [InlineData(137, "Mp4", "1080p", Quality.ContentType.HdVideoOnly, 0)]
        [InlineData(248, "WebM", "1080p", Quality.ContentType.VideoOnly, 0)]
        [InlineData(333, "WebM", "480p ", Quality.ContentType.VideoOnly, 0)]
        [InlineData(140, "M4a", "", Quality.ContentType.Audio, 128)]
        [InlineData(251, "WebM", "", Quality.ContentType.Audio, 160)]
        [InlineData(999, "", "", Quality.ContentType.VideoOnly, 0)]
        [InlineData(0, "", "", Quality.ContentType.Undefined, 0)]
        public void QualityInfoFactory_DescribesEachItag(int itag, string format, string label, Quality.ContentType type, int bitrate)
        {
            Quality quality = new QualityInfoFactory().GetInfoFor(itag);

            // Comparing a tuple lets one failure message show all four fields at once.
            Assert.Equal((format, label, type, bitrate), (quality.Format, quality.Label, quality.Type, quality.Bitrate));
        }

        [Fact]
        public void QualityInfoFactory_TakesTheContentTypeFromTheHlsMediaType()
        {
            QualityInfoFactory factory = new QualityInfoFactory();

            // The HLS media type replaces the itag's own type, here HdVideoOnly for 137. The match
            // is case-sensitive: "Audio" gives Audio, while "audio" gives Undefined.
            Assert.Equal(Quality.ContentType.Audio, factory.GetInfoFor(137, new HlsInfo { MediaType = "Audio" }).Type);
            Assert.Equal(Quality.ContentType.Undefined, factory.GetInfoFor(137, new HlsInfo { MediaType = "audio" }).Type);
        }

        [Fact]
        public void InnerYoutubeClients_GivesTheProfileOfEachClientType()
        {
            YoutubeClient music = InnerYoutubeClients.GetClient(YoutubeClientType.web_music);

            // The web_music profile points at music.youtube.com and serializes with clientName
            // WEB_REMIX.
            Assert.Equal("music.youtube.com", music.Host);
            Assert.Contains("\"clientName\":\"WEB_REMIX\"", JsonConvert.SerializeObject(music));
            // Every defined client type must have a profile. A value outside the enum, 99, fails
            // the lookup and throws KeyNotFoundException.
            Assert.All(Enum.GetValues<YoutubeClientType>(), type => Assert.NotNull(InnerYoutubeClients.GetClient(type)));
            Assert.Throws<KeyNotFoundException>(() => InnerYoutubeClients.GetClient((YoutubeClientType)99));
        }

        [Fact]
        public void TrackQualities_FindTheGcrParameterAndItsCountry()
        {
            List<YoutubeTrackEntity> gcr = new List<YoutubeTrackEntity> { new YoutubeTrackEntity { Url = "https://rr1.googlevideo.com/videoplayback?itag=18&gcr=us" } };
            List<YoutubeTrackEntity> plain = new List<YoutubeTrackEntity> { new YoutubeTrackEntity { Url = "https://rr1.googlevideo.com/videoplayback?itag=18" }, new YoutubeTrackEntity { Url = "/videoplayback?gcr=us" } };

            // The gcr query parameter is read from an absolute track URL and its value
            // upper-cased, so us becomes US.
            Assert.True(gcr.IsGcr());
            Assert.Equal("US", gcr.GetGcrIsoCode());
            // In the plain list gcr appears only in a relative URL, which does not count; an empty
            // list yields no code either.
            Assert.False(plain.IsGcr());
            Assert.Null(plain.GetGcrIsoCode());
            Assert.Null(new List<YoutubeTrackEntity>().GetGcrIsoCode());
        }

        [Fact]
        public void ParseToCookieContainer_KeepsOnlyNameValuePairs()
        {
            // Only parts that split on = into exactly one name and one value are kept.
            // PREF=f1=50000000 and x=ab== have more than one =, and flag has none, so only
            // VISITOR_INFO1_LIVE=abc reaches the container.
            CookieContainer container = YoutubeParsingCommon.ParseToCookieContainer("PREF=f1=50000000; VISITOR_INFO1_LIVE=abc; flag; x=ab==");

            CookieCollection cookies = container.GetCookies(new Uri("https://www.youtube.com/"));
            Assert.Equal(new[] { "VISITOR_INFO1_LIVE=abc" }, cookies.Select(c => c.ToString()));
        }

        /// <summary>
        /// The extension check is case-sensitive, so .MP4 is not a video, and a name without an
        /// extension is not one either.
        /// </summary>
        [Theory]
        [InlineData("clip.mp4", true)]
        [InlineData("clip.MP4", false)]
        [InlineData("clip", false)]
        public void VideoExtensionDetector_KnowsVideoFilesByTheirExtension(string fileName, bool isVideo)
        {
            Assert.Equal(isVideo, VideoExtensionDetector.IsVideoFile(fileName));
        }

        [Fact]
        public async Task HttpClientWrapper_GetsAndPostsThroughTheProxy()
        {
            HttpClientWrapper wrapper = new HttpClientWrapper();

            // GetAsync and PostAsync return the response itself rather than a task; the post
            // carries form content plus extra request headers.
            HttpResponseMessage get = wrapper.GetAsync("https://www.youtube.com/get_video_info?video_id=abcdefghijk", new HttpClientHandler());
            HttpResponseMessage post = wrapper.PostAsync("https://www.youtube.com/youtubei/v1/player?key=test", new HttpClientHandler(),
                new FormUrlEncodedContent(new Dictionary<string, string> { ["videoId"] = "abcdefghijk" }), new Dictionary<string, string> { ["X-Goog-Api-Format-Version"] = "2" });

            Assert.StartsWith("status=ok", await get.Content.ReadAsStringAsync());
            // The post reply must come back as JSON that contains the videoId sent in the form.
            Assert.Equal("application/json", post.Content.Headers.ContentType.MediaType);
            Assert.Contains("\"videoId\":\"abcdefghijk\"", await post.Content.ReadAsStringAsync());
        }
    }
}
