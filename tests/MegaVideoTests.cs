/*
 * Runs the MegaVideo handler against pages that give the video ID in different places: in the
 * page, in the ?v= address parameter or in a Location header. When no ID is found anywhere, it
 * checks that the FileWasDeleted error code comes back. Each success checks the link built from
 * the host the handler found.
 */
using ValriNo.SupportedSite;
using ValriNoSDK;

using Xunit;

namespace ValriNo.Tests
{
    public class MegaVideoTests
    {
        /// <summary>
        /// The cast runs even on the error path, so a failing parse must still produce a
        /// SingleVideoInfo rather than null for Assert.Empty to pass.
        /// </summary>
        private static SingleVideoInfo Parse(string url, uint expectedCode = 0)
        {
            ISite site = new MegaVideo();
            Assert.Equal(expectedCode, site.Parse(url, out AbstractInfo info));
            return (SingleVideoInfo)info;
        }

        [Fact]
        public void Parse_TakesTheIdFromThePage_AndGivesTheDecryptedAndTheHdLink()
        {
            SingleVideoInfo video = Parse("http://www.megavideo.com/video/page1");

            Assert.Equal("My Mega Café", video.m_title);
            Assert.Equal(125, video.m_duration);
            Assert.Collection(video.VideoLink,
                link =>
                {
                    Assert.Equal("http://www42.megavideo.com/files/9d5b618ecebf4a58c3abc0d68da0291d/", link.m_url);
                    // The decrypted link must not be marked for multi-threaded download, while the
                    // HD link's setting is left unchecked.
                    Assert.False(link.m_useMultiThreadDownload);
                },
                hd => Assert.Equal("http://www42.megavideo.com/files/hd/PAGE1234.mp4", hd.m_url));
        }

        [Fact]
        public void Parse_TakesTheIdFromTheAddress_AndReadsTheSecondHostWhenTheFirstHasNone()
        {
            // The host comes from the second host entry because the first one has none.
            SingleVideoInfo video = Parse("http://www.megavideo.com/?v=ADDR5678");

            Assert.Equal("Second host", video.m_title);
            Assert.Equal("http://www3.megavideo.com/files/9d5b618ecebf4a58c3abc0d68da0291d/", Assert.Single(video.VideoLink).m_url);
        }

        [Fact]
        public void Parse_TakesTheIdFromTheLocationHeader()
        {
            SingleVideoInfo video = Parse("http://www.megavideo.com/go/loc");

            Assert.Equal("http://www7.megavideo.com/files/6916a89fea6ecb6bf465ff39aab0f534/", Assert.Single(video.VideoLink).m_url);
        }

        [Fact]
        public void Parse_GivesFileWasDeletedWhenNoIdIsAnywhere()
        {
            // The error is compared through its ErrorCode value, cast to uint like every other
            // code Parse returns.
            SingleVideoInfo video = Parse("http://www.megavideo.com/video/none", (uint)ErrorCode.FileWasDeleted);

            // On this error the result exists but holds no links.
            Assert.Empty(video.VideoLink);
        }
    }
}
