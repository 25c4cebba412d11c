using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ValriNoSDK
{
    /// <summary>
    /// One downloadable link and what is known of it.
    /// </summary>
    public class QualityInfo
    {
        public string m_url;
        public FormatType m_formatType;
        public int m_qualityID;
        public long m_size;
        public bool m_useMultiThreadDownload = true;
        public FormatCodecAudioAdapter m_audio;
        public FormatCodecVideoAdapter m_video;

        public QualityInfo(string url)
        {
            m_url = url;
        }
    }

    /// <summary>
    /// A video-only link with the audio links it may be joined with.
    /// </summary>
    public class YouTubeQualityInfo : QualityInfo
    {
        [JsonProperty]
        private readonly List<QualityInfo> m_audioLinks = new List<QualityInfo>();

        public YouTubeQualityInfo(string url) : base(url)
        {
        }

        public void AddAudioLinkInfo(QualityInfo info)
        {
            m_audioLinks.Add(info);
        }

        /// <summary>
        /// The audio link of the highest bitrate, the first of equals; null when there is none.
        /// </summary>
        public QualityInfo GetBestAudioQuality()
        {
            return m_audioLinks.OrderByDescending(a => a.m_audio?.Bitrate ?? 0).FirstOrDefault();
        }
    }

    public class FormatCodecAudioAdapter
    {
        public CodecID CodecID { get; set; }
        public int Channels { get; set; }
        public int SampleRate { get; set; }
        /// <summary>
        /// In bits per second.
        /// </summary>
        public int Bitrate { get; set; }
    }

    public class FormatCodecVideoAdapter
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public CodecID CodecID { get; set; }
    }

    public class HlsInfo
    {
        public string MediaType { get; set; }
    }
}
