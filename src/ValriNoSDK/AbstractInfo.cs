/*
 * Plain result holders that a handler fills while parsing an address. AbstractInfo carries the
 * fields every result shares. SingleVideoInfo adds the downloadable links, and ListVideoInfo and
 * ListListVideoInfo nest those results one and two levels deep. Only AddVideoLinkInfo serialises
 * writers: it locks the VideoLink list itself, so callers that add links from several threads must
 * go through it.
 */
using System.Collections.Generic;

namespace ValriNoSDK
{
    /// <summary>
    /// What a handler or parser found at an address.
    /// </summary>
    public abstract class AbstractInfo
    {
        public SiteID m_siteID;
        public string m_url;
        public string m_title;
        public string m_thumbnail;
        public string m_videoID;
        /// <summary>
        /// In seconds.
        /// </summary>
        public long m_duration;
        public string m_date;
        public string m_description;
        public long m_views;
        public bool m_verificationBadges;
    }

    public class SingleVideoInfo : AbstractInfo
    {
        /// <summary>
        /// Get-only and created with the object, so the instance that AddVideoLinkInfo locks on
        /// never changes.
        /// </summary>
        public List<QualityInfo> VideoLink { get; } = new List<QualityInfo>();
        public QualityInfo AudioLink { get; set; }
        public bool canUseFFMpegDetect = true;
        public string SourcePage { get; set; }
        public List<string> Keywords { get; set; } = new List<string>();
        public bool IsCopyrightVideo { get; set; }

        /// <summary>
        /// Safe to call from several threads at once.
        /// </summary>
        public void AddVideoLinkInfo(QualityInfo info)
        {
            // The lock is the list instance itself, so every concurrent caller of this method
            // waits on the same object.
            lock (VideoLink)
            {
                VideoLink.Add(info);
            }
        }
    }

    public class ListVideoInfo : AbstractInfo
    {
        public List<SingleVideoInfo> m_videoInfo = new List<SingleVideoInfo>();
    }

    public class ListListVideoInfo : AbstractInfo
    {
        public List<ListVideoInfo> m_listInfo = new List<ListVideoInfo>();
    }
}
