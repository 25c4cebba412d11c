/*
 * Checks vk.com parsing and sign-in. A video page's player variables give title, duration,
 * thumbnail and one link per height, from 240 up to 720. A page with no links reports
 * FileWasDeleted as its code. Login tests write to the process-wide login table under
 * SiteID.O_VKONTAKTE and remove the entry in finally, so no other test sees it.
 */
using GlobalSettings;
using ValriNo.SupportedSite;
using ValriNoSDK;

using Xunit;

namespace ValriNo.Tests
{
    public class VkComTests
    {
        [Fact]
        public void Parse_ReadsThePlayerVariables_OneLinkPerHeight()
        {
            ISite site = new VkCom();

            Assert.Equal(0u, site.Parse("http://vk.com/video1_456", out AbstractInfo info));

            SingleVideoInfo video = (SingleVideoInfo)info;
            Assert.Equal("Mountains & lakes", video.m_title);
            Assert.Equal(184, video.m_duration);
            Assert.Equal("https://sun9-1.userapi.com/c1/u1/video/l_456.jpg", video.m_thumbnail);
            // The links are compared as a sequence, so their order matters as well as their
            // addresses: lowest height first.
            Assert.Equal(new[] { "https://cs1.vk.me/u1/videos/abc.240.mp4", "https://cs1.vk.me/u1/videos/abc.360.mp4", "https://cs1.vk.me/u1/videos/abc.720.mp4" },
                video.VideoLink.ConvertAll(l => l.m_url));
        }

        [Fact]
        public void Parse_GivesFileWasDeletedForAPageWithoutLinks()
        {
            ISite site = new VkCom();

            Assert.Equal((uint)ErrorCode.FileWasDeleted, site.Parse("http://vk.com/video1_789", out AbstractInfo info));
        }

        [Fact]
        public void Login_IsFalseOnlyWhenTheReplyReportsAFailure_AndLoginInfoFollowsTheStoredLogin()
        {
            ISite site = new VkCom();
            // The table is shared by the whole process through HttpGen, which is why the entry is
            // written inside try and removed in finally even when an assertion fails.
            var logins = HttpGen.Instance().GlobalInfo.Logins;
            try
            {
                Assert.False(site.LoginInfoExists());

                logins[(uint)SiteID.O_VKONTAKTE] = new LoginInfo { m_login = "user@example.com", m_password = "wrong" };
                Assert.True(site.LoginInfoExists());
                // Login takes the video address rather than a home page, and it is false only when
                // the reply reports a failure; the wrong password must produce such a reply.
                Assert.False(site.Login("http://vk.com/video1_456"));

                logins[(uint)SiteID.O_VKONTAKTE].m_password = "right";
                Assert.True(site.Login("http://vk.com/video1_456"));
            }
            finally
            {
                logins.Remove((uint)SiteID.O_VKONTAKTE);
            }
        }
    }
}
