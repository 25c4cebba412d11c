/*
 * Checks the YouTube list parsers: playlists of each id prefix, search queries, show and channel
 * pages, and pages that list playlists. Each parser is built on the shared HTTPOperations instance
 * and given a PageData with only an address, so it fetches the page itself. The list-of-playlists
 * parser parses each linked playlist in full, so its expected counts follow the playlist tests
 * earlier in this class.
 */
using System;
using System.Linq;

using SupportedSite.YoutubeParsers;
using ValriNo.SupportedSite;
using ValriNoSDK;

using Xunit;

namespace ValriNo.Tests
{
    public class YoutubeListTests
    {
        /// <summary>
        /// Builds a PageData with only Url set; the parsers fetch the page content themselves.
        /// </summary>
        private static AbstractSite.PageData Page(string url)
        {
            return new AbstractSite.PageData { Url = url };
        }

        [Fact]
        public void PlaylistParser_ReadsTheFeedPageByPage_SkippingIncompleteAndDuplicateEntries()
        {
            // The feed is read page by page. The second video is absent from the result because
            // incomplete or duplicate entries are dropped, and each kept entry gets an address
            // ending in feature=youtube_gdata.
            ListVideoInfo list = (ListVideoInfo)new YoutubePlaylistParser(HTTPOperations.Instance).Parse(Page("http://www.youtube.com/playlist?list=PLplaylist001"));

            Assert.Equal("Travel playlist", list.m_title);
            Assert.Equal("PLplaylist001", list.m_videoID);
            Assert.Equal(new[] { "https://www.youtube.com/watch?v=vid00000001&feature=youtube_gdata", "https://www.youtube.com/watch?v=vid00000003&feature=youtube_gdata" },
                list.m_videoInfo.Select(v => v.m_url));
            SingleVideoInfo first = list.m_videoInfo[0];
            Assert.Equal("Clip 1 & more", first.m_title);
            Assert.Equal("https://i.ytimg.com/vi/vid00000001/default.jpg", first.m_thumbnail);
            Assert.Equal(61, first.m_duration);
            Assert.Equal("2013-05-01T12:00:00.000Z", first.m_date);
            Assert.Equal("About clip 1", first.m_description);
            Assert.Equal(1000, first.m_views);
            // Playlist entries carry SiteID.YoutubeCom, while single-video parsing reports
            // SiteID.YouTube.
            Assert.Equal(SiteID.YoutubeCom, first.m_siteID);
        }

        /// <summary>
        /// Each prefix, UU, CL, EL and RD, is a supported playlist kind. For CL and EL the title
        /// comes from the clip or episode page before the feed, and none of these feeds has
        /// entries.
        /// </summary>
        [Theory]
        [InlineData("UUtravelguide", "Uploads by travelguide")]
        [InlineData("CLseason01", "Season one clips")]
        [InlineData("ELseason02", "Season two episodes")]
        [InlineData("RDmix01", "Mix feed")]
        public void PlaylistParser_ReadsTheFeedOfEachPrefix_TheTitleFromTheClipOrEpisodePageFirst(string id, string title)
        {
            ListVideoInfo list = (ListVideoInfo)new YoutubePlaylistParser(HTTPOperations.Instance).Parse(Page("http://www.youtube.com/playlist?list=" + id));

            Assert.Equal(title, list.m_title);
            Assert.Empty(list.m_videoInfo);
        }

        [Fact]
        public void PlaylistParser_ClaimsNoPlaylistWhileTheSingleTrackToggleIsOn()
        {
            AbstractSite.PageData page = Page("http://www.youtube.com/playlist?list=PLplaylist001");
            Assert.True(YoutubePlaylistParser.CanParse(page));
            try
            {
                // CanParse reads the VALRINO_TOGGLES environment variable on each call, so setting
                // it flips the answer. The variable is process-wide, hence the reset in finally.
                Environment.SetEnvironmentVariable("VALRINO_TOGGLES", "SingleTrackWorkflowConfigToggle");
                Assert.False(YoutubePlaylistParser.CanParse(page));
            }
            finally
            {
                Environment.SetEnvironmentVariable("VALRINO_TOGGLES", null);
            }
        }

        /// <summary>
        /// The number after ytsearch caps the results: 2 gives two, all and 600 give the three the
        /// query yields, no number gives one, and a results page gives all three.
        /// </summary>
        [Theory]
        [InlineData("https://www.youtube.com/results?search_query=cats", 3)]
        [InlineData("ytsearch2:cats", 2)]
        [InlineData("ytsearchall:cats", 3)]
        [InlineData("ytsearch600:cats", 3)]
        [InlineData("ytsearch:cats", 1)]
        public void SearchQueryParser_TakesAsManyResultsAsTheCountAllows(string address, int count)
        {
            AbstractSite.PageData page = Page(address);
            Assert.True(YoutubeSearchQueryParser.CanParse(page));

            ListVideoInfo list = (ListVideoInfo)new YoutubeSearchQueryParser(HTTPOperations.Instance).Parse(page);

            Assert.Equal(new[] { "cat00000001", "cat00000002", "cat00000003" }.Take(count), list.m_videoInfo.Select(v => v.m_url.Substring(32, 11)));
            // The list's id is the query text itself, not an address.
            Assert.Equal("cats", list.m_videoID);
        }

        [Fact]
        public void SearchQueryParser_RefusesACountOfZero()
        {
            ParserException e = Assert.Throws<ParserException>(() => new YoutubeSearchQueryParser(HTTPOperations.Instance).Parse(Page("ytsearch0:cats")));

            // A count of zero is an error, and here the error is compared as a ParserError value,
            // not a uint code.
            Assert.Equal(ParserError.InvalidRequest, e.Error);
        }

        [Fact]
        public void UltimatePlaylistParser_ParsesEachLinkedVideo_TheLoadMorePagesIncluded()
        {
            // The show page and its load-more pages are followed, and every linked video is parsed
            // with one link each. The list takes the show's title, thumbnail, id and verification
            // badge.
            ListVideoInfo list = (ListVideoInfo)new YoutubeUltimatePlaylistParser(HTTPOperations.Instance).Parse(Page("http://www.youtube.com/show/travelshow"));

            Assert.Equal(new[] { "Clip 1", "Clip 2", "Clip 3" }, list.m_videoInfo.Select(v => v.m_title));
            Assert.All(list.m_videoInfo, v => Assert.Single(v.VideoLink));
            Assert.Equal("Travel show", list.m_title);
            Assert.Equal("http://i.ytimg.com/i/travelshow/mq1.jpg", list.m_thumbnail);
            Assert.Equal("travelshow", list.m_videoID);
            Assert.True(list.m_verificationBadges);
        }

        [Fact]
        public void ContentListPageParser_TakesTheVideosFromTheWatchEndpointJsonWhenTheSelectorFindsNone()
        {
            // When the selector finds no videos in the markup, the ids come from the watch
            // endpoint JSON instead; the list id is the channel id.
            ListVideoInfo list = (ListVideoInfo)new YoutubeUltimatePlaylistParser(HTTPOperations.Instance).Parse(Page("http://www.youtube.com/channel/UCjson01"));

            Assert.Equal(new[] { "vid00000001", "vid00000002" }, list.m_videoInfo.Select(v => v.m_videoID));
            Assert.Equal("UCjson01", list.m_videoID);
        }

        [Fact]
        public void ContentListPageParser_ThrowsForAPageWithoutVideoLinks()
        {
            // With no video links found by either route, the parser throws instead of returning an
            // empty list.
            Assert.Throws<ParserException>(() => new YoutubeUltimatePlaylistParser(HTTPOperations.Instance).Parse(Page("http://www.youtube.com/channel/UCempty01")));
        }

        [Theory]
        [InlineData("http://www.youtube.com/user/travelchannel/playlists", "travelchannel", new[] { "Travel playlist", "Mix feed" }, new[] { 2, 0 })]
        [InlineData("http://www.youtube.com/show/travelpicks", "travelpicks", new[] { "Mix feed" }, new[] { 0 })]
        public void ListOfPlaylistsParser_ParsesEachLinkedPlaylistInFull(string address, string id, string[] titles, int[] videoCounts)
        {
            ListListVideoInfo lists = (ListListVideoInfo)new YoutubeListOfPlaylistsParser(HTTPOperations.Instance).Parse(Page(address));

            Assert.Equal(titles, lists.m_listInfo.Select(l => l.m_title));
            Assert.Equal(videoCounts, lists.m_listInfo.Select(l => l.m_videoInfo.Count));
            Assert.Equal(id, lists.m_videoID);
        }
    }
}
