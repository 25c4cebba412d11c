/*
 * Checks single-video parsing through YoutubeParserFactory, which picks a parser from the page
 * address and returns null for other sites. The first parser reads formats and an audio list,
 * deciphering a ciphered signature. When it yields no links, the HTML-based parser takes over and
 * deciphers through the player script. The HTML-based parser is also driven directly to check its
 * issue events, its error code, and that it does not reuse an earlier page's deciphering code. A
 * youtu.be address is resolved before parsing.
 */
using System.Collections.Generic;
using System.Linq;

using SupportedSite.YoutubeParsers;
using ValriNo.SupportedSite;
using ValriNo.SupportedSite.YouTube;
using ValriNoSDK;

using Xunit;

namespace ValriNo.Tests
{
    public class YoutubeSingleVideoTests
    {
        /// <summary>
        /// Fails the test unless the factory picks YoutubeSingleVideoParser and the result is a
        /// SingleVideoInfo.
        /// </summary>
        private static SingleVideoInfo ParseThroughTheFactory(string url)
        {
            AbstractSite.PageData page = new AbstractSite.PageData { Url = url };
            ISiteParser parser = new YoutubeParserFactory(HTTPOperations.Instance).Create(page);
            Assert.IsType<YoutubeSingleVideoParser>(parser);
            return Assert.IsType<SingleVideoInfo>(parser.Parse(page));
        }

        [Fact]
        public void Factory_GivesNoParserForAnotherAddress()
        {
            Assert.Null(new YoutubeParserFactory(HTTPOperations.Instance).Create(new AbstractSite.PageData { Url = "https://vimeo.com/76979871" }));
        }

        [Fact]
        public void ExternalParser_GivesOneLinkPerUsableVideoFormat_WithTheAudioList_AndDeciphersTheCipheredOne()
        {
            SingleVideoInfo video = ParseThroughTheFactory("http://www.youtube.com/watch?v=abcdefghijk");

            Assert.Equal("Test video", video.m_title);
            Assert.Equal(SiteID.YouTube, video.m_siteID);
            Assert.Equal(213, video.m_duration);
            Assert.Equal("https://i.ytimg.com/vi/abcdefghijk/default.jpg", video.m_thumbnail);
            Assert.Equal(new List<string> { "test", "video" }, video.Keywords);
            // Only usable video formats become links, in this order: 18 and 137 as MP4, and 248 as
            // WebM. The audio-only 251 is not among them.
            Assert.Equal(new[] { 18, 137, 248 }, video.VideoLink.Select(l => l.m_qualityID));
            Assert.Equal(new[] { FormatType.MP4, FormatType.MP4, FormatType.WebM }, video.VideoLink.Select(l => l.m_formatType));
            // Link 248 was ciphered, so its address carries the deciphered signature as the sig
            // parameter.
            Assert.Equal("https://rr1---sn-abc.googlevideo.com/videoplayback?itag=248&id=1&sig=06543217ZYXWVUTSRQPONMLKJIHGFEACBD", video.VideoLink[2].m_url);
            // Every video link picks 251 as its best audio, the same stream that AudioLink points
            // to.
            Assert.All(video.VideoLink, l => Assert.Equal(251, ((YouTubeQualityInfo)l).GetBestAudioQuality().m_qualityID));
            Assert.Equal("https://rr1---sn-abc.googlevideo.com/videoplayback?itag=251&id=1", video.AudioLink.m_url);
        }

        [Fact]
        public void HtmlBasedParser_TakesOverWhenTheFirstGivesNoLinks_AndDeciphersSThroughThePlayerScript()
        {
            SingleVideoInfo video = ParseThroughTheFactory("http://www.youtube.com/watch?v=htmlbased01");

            Assert.Equal("Html based video", video.m_title);
            Assert.Equal(95, video.m_duration);
            Assert.Equal("https://i.ytimg.com/vi/htmlbased01/maxresdefault.jpg", video.m_thumbnail);
            // Here the deciphered value goes into a parameter named signature, and the 136 link
            // reports a 720-pixel height.
            Assert.Equal(new[] { 137, 136 }, video.VideoLink.Select(l => l.m_qualityID));
            Assert.Equal("https://rr2---sn-def.googlevideo.com/videoplayback?itag=136&id=2&signature=Lonm987PKJihg654FEDcba321ZyXgIARw8JQAqO0", video.VideoLink[1].m_url);
            Assert.Equal(720, video.VideoLink[1].m_video.Height);
            Assert.Equal("https://rr2---sn-def.googlevideo.com/videoplayback?itag=251&id=2", video.AudioLink.m_url);
        }

        [Fact]
        public void HtmlBasedParser_WithoutAdaptiveFmts_ReportsTheIssuesAndThrowsError70()
        {
            HtmlBasedSingleVideoYoutubeParser parser = new HtmlBasedSingleVideoYoutubeParser();
            List<YoutubeIssueTypes> issues = new List<YoutubeIssueTypes>();
            // Issues are raised as events in order, so collecting them records the sequence.
            parser.IssueOccured += (url, issue) => issues.Add(issue);

            // Data is given, so the parser works on that markup alone. With no player script and
            // no adaptive_fmts, it reports the decipher failure first, then the map failure, and
            // throws code 70.
            ParserException e = Assert.Throws<ParserException>(() => parser.Parse(new AbstractSite.PageData { Url = "https://www.youtube.com/watch?v=noformats01", Data = "<html><title>x</title></html>" }));

            Assert.Equal(70u, e.Error);
            Assert.Equal(new[] { YoutubeIssueTypes.DecipherExtractionError, YoutubeIssueTypes.AdaptiveFmtMapExtractingError }, issues);
        }

        [Fact]
        public void HtmlBasedParser_WhosePlayerScriptIsGone_DeciphersNoSWithTheEarlierPagesCode()
        {
            HtmlBasedSingleVideoYoutubeParser parser = new HtmlBasedSingleVideoYoutubeParser();
            string page = HTTPOperations.Instance.RequestSource("http://www.youtube.com/watch?v=htmlbased01");
            // The first parse succeeds and leaves the parser having used the player script of
            // htmlbased01.
            parser.Parse(new AbstractSite.PageData { Url = "http://www.youtube.com/watch?v=htmlbased01", Data = page });

            // With the player script reference altered, the second page must fail with
            // DecipherExtractException rather than reuse the code from the first parse.
            Assert.Throws<DecipherExtractException>(() => parser.Parse(new AbstractSite.PageData { Url = "http://www.youtube.com/watch?v=htmlbased02", Data = page.Replace("1a2b3c4d", "gone0000") }));
        }

        [Fact]
        public void ShortAddress_IsResolvedThroughItsRedirectBeforeParsing()
        {
            AbstractSite.PageData page = new AbstractSite.PageData { Url = "http://youtu.be/abcdefghijk" };

            // Create rewrites page.Url in place to the redirect target, so the same page object
            // then parses as the full watch address and gives the same three links.
            SingleVideoInfo video = (SingleVideoInfo)new YoutubeParserFactory(HTTPOperations.Instance).Create(page).Parse(page);

            Assert.Equal("https://www.youtube.com/watch?v=abcdefghijk", page.Url);
            Assert.Equal("abcdefghijk", video.m_videoID);
            Assert.Equal(3, video.VideoLink.Count);
        }
    }
}
