using System;
using System.Net;
using System.Text.RegularExpressions;

using Newtonsoft.Json.Linq;
using ValriNoSDK;

namespace ValriNo.SupportedSite
{
    /// <summary>
    /// Reads a VK video page: the player variables ("var vars = {...};") give the title, the
    /// duration, the thumbnail and one mp4 link for each of the heights 240, 360, 480 and 720.
    /// </summary>
    public static class VKontakte
    {
        private static readonly int[] m_heights = { 240, 360, 480, 720 };

        /// <summary>
        /// Returns ErrorCode.NoError, or FileWasDeleted when the page has no player variables or no
        /// link in them.
        /// </summary>
        public static uint Process(AbstractSite.PageData page, SingleVideoInfo videoInfo)
        {
            // Through HttpGen, so a sign-in made before holds for this page.
            page.m_data = HTTPOperations.Instance.RequestSource(page.m_url);

            Match m = Regex.Match(page.m_data, @"var vars\s*=\s*(\{.*?\});\s*$", RegexOptions.Multiline);
            if (!m.Success)
            {
                return (uint)ErrorCode.FileWasDeleted;
            }
            JObject vars = JObject.Parse(m.Groups[1].Value);

            foreach (int height in m_heights)
            {
                string url = (string)vars["url" + height];
                if (!String.IsNullOrEmpty(url))
                {
                    QualityInfo qInfo = new QualityInfo(url);
                    qInfo.m_formatType = FormatType.MP4;
                    videoInfo.AddVideoLinkInfo(qInfo);
                }
            }
            if (videoInfo.VideoLink.Count == 0)
            {
                return (uint)ErrorCode.FileWasDeleted;
            }

            videoInfo.m_title = WebUtility.HtmlDecode((string)vars["md_title"]);
            videoInfo.m_duration = (long?)vars["duration"] ?? 0;
            videoInfo.m_thumbnail = (string)vars["jpg"];
            return (uint)ErrorCode.NoError;
        }
    }
}
