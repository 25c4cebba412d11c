/*
 * Runs the DailyMotion handler on two page addresses. It checks the title, duration, thumbnail and
 * links it reads, with the normal-quality link always first and the high-quality link only when
 * the page offers one.
 */
using ValriNo.SupportedSite;
using ValriNoSDK;

using Xunit;

namespace ValriNo.Tests
{
    public class DailyMotionTests
    {
        [Fact]
        public void Parse_ReadsTitleDurationThumbnailAndBothLinks()
        {
            ISite site = new DailyMotion();

            uint code = site.Parse("http://www.dailymotion.com/video/x1cafe", out AbstractInfo info);

            // Zero is the success code that Parse returns.
            Assert.Equal(0u, code);
            SingleVideoInfo video = Assert.IsType<SingleVideoInfo>(info);
            Assert.Equal("Café au lait", video.m_title);
            // The duration is in seconds: 1:02:05 gives 1×3600 + 2×60 + 5 = 3725.
            Assert.Equal(3725, video.m_duration);
            Assert.Equal("http://s1.dmcdn.net/thumb/x1cafe.jpg", video.m_thumbnail);
            // Assert.Collection checks both the count and the order, so exactly two links must
            // come back, normal then high.
            Assert.Collection(video.VideoLink,
                normal =>
                {
                    Assert.Equal(FormatType.NormalQuality, normal.m_formatType);
                    Assert.Equal("http://www.dailymotion.com/cdn/FLV-320x240/video/x1cafe.flv", normal.m_url);
                },
                high =>
                {
                    Assert.Equal(FormatType.HighQuality, high.m_formatType);
                    Assert.Equal("http://www.dailymotion.com/cdn/H264-848x480/video/x1cafe.mp4", high.m_url);
                });
        }

        [Fact]
        public void Parse_TakesTheWholeTitleWithoutThePrefix_AndOnlyTheNormalLinkWithoutHqUrl()
        {
            ISite site = new DailyMotion();

            site.Parse("http://www.dailymotion.com/video/x2plain", out AbstractInfo info);

            SingleVideoInfo video = (SingleVideoInfo)info;
            Assert.Equal("Plain title", video.m_title);
            Assert.Equal(95, video.m_duration);
            // With no thumbnail on the page the field stays null rather than becoming an empty
            // string.
            Assert.Null(video.m_thumbnail);
            // Assert.Single fails if the high-quality link were added anyway, so its absence is
            // part of what is tested.
            QualityInfo normal = Assert.Single(video.VideoLink);
            Assert.Equal(FormatType.NormalQuality, normal.m_formatType);
            Assert.Equal("http://www.dailymotion.com/cdn/FLV-320x240/video/x2plain.flv", normal.m_url);
        }
    }
}
