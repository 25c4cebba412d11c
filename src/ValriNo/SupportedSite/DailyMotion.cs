using System;

using ValriNo.Miscellaneous;
using ValriNoSDK;

namespace ValriNo.SupportedSite
{
    /// <summary>
    /// Handles pages from the DailyMotion host. Every page is treated as a single video.
    /// </summary>
    public class DailyMotion : AbstractSite
    {
        // Public members
        public override SiteID SiteID
        {
            get { return SiteID.DailyMotion; }
        }

        // Constructor
        public DailyMotion()
        {
        }

        // Protected member functions
        protected override bool isSingleVideo(PageData page)
        {
            return true;
        }

        /// <summary>
        /// The first request is made only for its side effect. Its body is overwritten by the
        /// second request for the video page.
        /// </summary>
        protected override void ParseSingleVideo(PageData page, SingleVideoInfo videoInfo)
        {
            //to enable content for "adults", dailymotion needs cookie
            HTTPOperations.requestSource("http://www.dailymotion.com/en", ref page.m_data);

            HTTPOperations.requestSource(page.m_url, ref page.m_data);

            // Prefer the title without the site prefix. Fall back to the whole title element when
            // that prefix is absent.
            Misc.getHtmlElement(page.m_data, "<title>Dailymotion - ", "</title>", ref videoInfo.m_title);
            if (videoInfo.m_title == null)
            {
                Misc.getHtmlElement(page.m_data, "<title>", "</title>", ref videoInfo.m_title);
            }
            HexOperations.fromUTF8toString(videoInfo.m_title, ref videoInfo.m_title);

            string timeText = null;
            // The duration text runs from the DMDURATION= marker up to the next ampersand.
            Misc.getHtmlElement(page.m_data, "DMDURATION=", "&", ref timeText);
            videoInfo.m_duration = timeText.TotalSeconds();

            Misc.getHtmlElement(page.m_data, "link rel=\"image_src\" type=\"image/jpeg\" href=\"", "\"", ref videoInfo.m_thumbnail );

            string source = page.m_data;
            string url = null;
            // The normal-quality link is added only when the addVariable call is found in the
            // page.
            Misc.getHtmlElement(source, "addVariable(\"video\", \"", "\");", ref url);
            if (!String.IsNullOrEmpty(url))
            {
                QualityInfo qInfo1 = new QualityInfo(url);
                qInfo1.m_formatType = FormatType.NormalQuality;
                videoInfo.AddVideoLinkInfo(qInfo1);
            }

            // The high-quality link is percent-encoded in the page, so the search markers are
            // encoded too (%22 is a quote, %3A a colon). The url variable is cleared first, so an
            // absent marker adds no link.
            url = null;
            Misc.getHtmlElement(source, "hqURL%22%3A%22", "%22", ref url);
            HexOperations.fromUTF8toString(url, ref url);
            if (!String.IsNullOrEmpty(url))
            {
                // Backslashes escaping the slashes are stripped before the link is stored.
                url = url.Replace("\\", "");

                QualityInfo qInfo2 = new QualityInfo(url);
                qInfo2.m_formatType = FormatType.HighQuality;
                videoInfo.AddVideoLinkInfo(qInfo2);
            }
        }
    }
}
