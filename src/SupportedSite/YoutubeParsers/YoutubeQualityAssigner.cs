using SupportedSite.YoutubeParsers.Models;
using ValriNoSDK;

namespace SupportedSite.YoutubeParsers
{
    /// <summary>
    /// Fills a link's details from its itag (m_qualityID), by QualityInfoFactory's table.
    /// </summary>
    public static class YoutubeQualityAssigner
    {
        private static readonly QualityInfoFactory m_factory = new QualityInfoFactory();

        /// <summary>
        /// Sets the format (an F4V stays F4V, an itag the table lacks keeps the format it has), the
        /// picture size from the resolution label and the audio bitrate, in bits per second.
        /// </summary>
        public static void Assign(QualityInfo info)
        {
            Quality quality = m_factory.GetInfoFor(info.m_qualityID);

            if (info.m_formatType != FormatType.F4V)
            {
                switch (quality.Format)
                {
                    case "3gp":
                        info.m_formatType = FormatType._3GP;
                        break;
                    case "Mp4":
                        info.m_formatType = FormatType.MP4;
                        break;
                    case "WebM":
                        info.m_formatType = FormatType.WebM;
                        break;
                    case "M4a":
                        info.m_formatType = FormatType.M4A;
                        break;
                }
            }

            if (int.TryParse(quality.Label.Trim().TrimEnd('p'), out int height))
            {
                info.m_video = new FormatCodecVideoAdapter { Height = height, Width = height * 16 / 9 };
            }
            if (quality.Bitrate > 0)
            {
                info.m_audio = new FormatCodecAudioAdapter { Bitrate = quality.Bitrate * 1000 };
            }
        }
    }
}
