/*
 * Checks Vimeo parsing, which reads a config JSON and gives one link per progressive file in the
 * order listed. When the page yields no config URL, it throws ParserException carrying ParsingErr.
 */
using ValriNo.SupportedSite;
using ValriNoSDK;

using Xunit;

namespace ValriNo.Tests
{
    public class VimeoTests
    {
        [Fact]
        public void Parse_ReadsTheConfigJson_OneLinkPerProgressiveFile()
        {
            ISite site = new Vimeo();

            Assert.Equal(0u, site.Parse("https://vimeo.com/76979871", out AbstractInfo info));

            SingleVideoInfo video = (SingleVideoInfo)info;
            Assert.Equal("The New Vimeo Player", video.m_title);
            Assert.Equal("https://i.vimeocdn.com/video/452001751", video.m_thumbnail);
            Assert.Equal(new[] { "https://vod-progressive.akamaized.net/76979871/360.mp4", "https://vod-progressive.akamaized.net/76979871/720.mp4" },
                video.VideoLink.ConvertAll(l => l.m_url));
        }

        [Fact]
        public void Parse_WithoutAConfigUrl_ThrowsParsingErr()
        {
            ISite site = new Vimeo();

            // This failure comes as an exception rather than a returned code, so Parse never
            // returns here and the error is read from e.Error.
            ParserException e = Assert.Throws<ParserException>(() => site.Parse("https://vimeo.com/1000", out AbstractInfo info));

            Assert.Equal((uint)Error.ParsingErr, e.Error);
        }
    }
}
