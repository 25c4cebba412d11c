/*
 * Checks the NicoVideo site against a watch address and its sign-in. Parsing must return code 0
 * and exactly one MP4 link of quality HQ. The login checks run against the process-wide login
 * table, so each test puts its entry in and takes it out again.
 */
using GlobalSettings;
using ValriNo.SupportedSite;
using ValriNoSDK;

using Xunit;

namespace ValriNo.Tests
{
    public class NicoVideoTests
    {
        [Fact]
        public void Parse_ReadsThumbnailTitleDurationAndTheGetflvLink()
        {
            ISite site = new NicoVideo();

            // Parse reports success as 0 and hands the result back through the out parameter as
            // the base type, so the next line casts it.
            Assert.Equal(0u, site.Parse("http://www.nicovideo.jp/watch/sm12345", out AbstractInfo info));

            SingleVideoInfo video = (SingleVideoInfo)info;
            Assert.Equal("https://tn.smilevideo.jp/smile?i=12345", video.m_thumbnail);
            Assert.Equal("Nico nico title", video.m_title);
            Assert.Equal(321, video.m_duration);
            QualityInfo link = Assert.Single(video.VideoLink);
            Assert.Equal("http://smile-com42.nicovideo.jp/smile?m=12345.67890low", link.m_url);
            Assert.Equal(FormatType.MP4, link.m_formatType);
            Assert.Equal((int)QualityType.HQ, link.m_qualityID);
        }

        [Fact]
        public void Login_IsTrueOnlyWhenTheSignInSetsAUserSession_AndLoginInfoFollowsTheStoredLogins()
        {
            ISite site = new NicoVideo();
            // The login table belongs to the shared HttpGen instance, so an entry left behind
            // would make LoginInfoExists true in every later test; the finally block removes it
            // whatever happens.
            var logins = HttpGen.Instance().GlobalInfo.Logins;
            try
            {
                Assert.False(site.LoginInfoExists());

                logins[(uint)SiteID.NicoVideo] = new LoginInfo { m_login = "user@example.com", m_password = "wrong" };
                Assert.True(site.LoginInfoExists());
                // Stored credentials alone are not enough: with the wrong password Login returns
                // false, and only a sign-in that yields a user session makes it true.
                Assert.False(site.Login("http://www.nicovideo.jp/"));

                logins[(uint)SiteID.NicoVideo].m_password = "right";
                Assert.True(site.Login("http://www.nicovideo.jp/"));
            }
            finally
            {
                logins.Remove((uint)SiteID.NicoVideo);
            }
        }
    }
}
