/*
 * Checks how PornHub pages turn into links: each media definition except the DASH one becomes a
 * link with AAC audio, H.264 video and a width derived from the height. It also covers the two
 * failure shapes. Unreadable flashvars give code 75, and a page without flashvars gives success
 * with no links.
 */
using ValriNo.SupportedSite;
using ValriNoSDK;

using Xunit;

namespace ValriNo.Tests
{
    public class PornHubTests
    {
        [Fact]
        public void Parse_GivesOneLinkPerMediaDefinitionButDash_WithCodecsAndWidthFromHeight()
        {
            ISite site = new PornHub();

            Assert.Equal(0u, site.Parse("https://www.pornhub.com/view_video.php?viewkey=ph1", out AbstractInfo info));

            SingleVideoInfo video = (SingleVideoInfo)info;
            Assert.Equal("Sunset timelapse", video.m_title);
            Assert.Equal(600, video.m_duration);
            Assert.Equal("https://ci.phncdn.com/videos/ph1/thumb.jpg", video.m_thumbnail);
            Assert.Equal(2, video.VideoLink.Count);
            QualityInfo mp4 = video.VideoLink[0];
            Assert.Equal("https://cv.phncdn.com/videos/ph1/720P_4000K_ph1.mp4", mp4.m_url);
            Assert.Equal(FormatType.VideoMuxed, mp4.m_formatType);
            Assert.Equal(CodecID.AAC, mp4.m_audio.CodecID);
            Assert.Equal(CodecID.H264, mp4.m_video.CodecID);
            Assert.Equal(720, mp4.m_video.Height);
            // Width follows the height at 16:9, so 720 × 16 / 9 = 1280; the second link's 853 is
            // what a 480-pixel height gives, 853.3 with the fraction dropped.
            Assert.Equal(1280, mp4.m_video.Width);
            Assert.Equal(FormatType.VideoUnmuxed, video.VideoLink[1].m_formatType);
            Assert.Equal(853, video.VideoLink[1].m_video.Width);
        }

        [Fact]
        public void Parse_GivesCode75ForBrokenFlashvars_AndNoLinksWithoutFlashvars()
        {
            ISite site = new PornHub();

            // A nonzero code still fills the out value, yet the title stays null, so callers must
            // check the code before using the result.
            Assert.Equal(75u, site.Parse("https://www.pornhub.com/view_video.php?viewkey=ph2", out AbstractInfo broken));
            Assert.Null(broken.m_title);

            // Missing flashvars are not an error: the code is 0 and the link list is empty rather
            // than null.
            Assert.Equal(0u, site.Parse("https://www.pornhub.com/view_video.php?viewkey=ph3", out AbstractInfo none));
            Assert.Empty(((SingleVideoInfo)none).VideoLink);
        }
    }
}
