/*
 * Builds a Quality description for a stream code by looking the code up in fixed tables.
 * GetInfoFor asks GetFormat for the container name, GetQualityLabel for the resolution text,
 * GetBitrate for the audio rate and one of the two GetType overloads for the content kind. Each
 * lookup reads only the readonly arrays and dictionaries at the end of the class, so instances
 * hold no changing state. A positive code in no table and without HLS info still yields a Quality,
 * with an empty format and label, bitrate 0 and type VideoOnly.
 */
using System.Collections.Generic;
using System.Linq;

namespace SupportedSite.YoutubeParsers.Models
{
    public class QualityInfoFactory
    {
        /// <summary>
        /// When hlsInfo is supplied, its MediaType decides the content type; format, label and
        /// bitrate still come from the code alone. For example, code 140 gives "M4a", an empty
        /// label, Audio and 128.
        /// </summary>
        public Quality GetInfoFor(int fmtmapItag, ValriNoSDK.HlsInfo hlsInfo = null)
        {
            string format = GetFormat(fmtmapItag) ?? string.Empty;
            string qualityLabel = GetQualityLabel(fmtmapItag) ?? string.Empty;
            var type = hlsInfo != null ? GetType(hlsInfo) : GetType(fmtmapItag);
            int bitrate = GetBitrate(fmtmapItag);
            return new Quality(fmtmapItag, format, qualityLabel, type, bitrate);
        }

        /// <summary>
        /// A code missing from the audio map leaves kbps at its default 0, so video-only codes such
        /// as 137 report bitrate 0.
        /// </summary>
        private int GetBitrate(int itag)
        {
            AudioBitrateByItagMap.TryGetValue(itag, out int kbps);
            return kbps;
        }

        /// <summary>
        /// Order matters because the first matching list wins. Non-positive codes are Undefined,
        /// a WebM video code with an audio bitrate is VideoWithAudio, and any code in no list,
        /// including unknown ones, falls through to VideoOnly.
        /// </summary>
        private Quality.ContentType GetType(int itag)
        {
            if (itag <= 0)
            {
                return Quality.ContentType.Undefined;
            }
            // Because && binds tighter than ||, the bitrate check applies only to the WebM clause.
            // Code 43 is WebM with 128 kbps and gives VideoWithAudio. Code 242 is WebM with no
            // entry, misses every later list and ends as VideoOnly. Code 46 reaches the HD list
            // and becomes HdVideoOnly.
            if (Mobile3gpItags.Contains(itag) || Mp4WithAudioItags.Contains(itag) ||
                WebmVideoItags.Contains(itag) && AudioBitrateByItagMap.ContainsKey(itag))
            {
                return Quality.ContentType.VideoWithAudio;
            }
            if (M4aItags.Contains(itag) || WebmAudioItags.Contains(itag))
            {
                return Quality.ContentType.Audio;
            }
            if (HdVideoItags.Contains(itag))
            {
                return Quality.ContentType.HdVideoOnly;
            }
            return Quality.ContentType.VideoOnly;
        }

        /// <summary>
        /// Compares the media type text exactly and case-sensitively with enum member names.
        /// HdVideoOnly is never produced here, and any other text, including null, maps to
        /// Undefined.
        /// </summary>
        private Quality.ContentType GetType(ValriNoSDK.HlsInfo hlsInfo)
        {
            switch (hlsInfo.MediaType)
            {
                case nameof(Quality.ContentType.VideoOnly):
                    return Quality.ContentType.VideoOnly;
                case nameof(Quality.ContentType.VideoWithAudio):
                    return Quality.ContentType.VideoWithAudio;
                case nameof(Quality.ContentType.Audio):
                    return Quality.ContentType.Audio;
                default:
                    return Quality.ContentType.Undefined;
            }
        }

        private string GetQualityLabel(int itag)
        {
            // TryGetValue leaves qLabel null for unknown codes, and the whitespace check turns
            // that into an empty string.
            VideoResolutionsByItagMap.TryGetValue(itag, out string qLabel);
            if (!string.IsNullOrWhiteSpace(qLabel))
                return qLabel;

            return string.Empty;
        }

        /// <summary>
        /// Checks run in order and the first hit wins. Code 251 sits in both the WebM audio and M4a
        /// lists and is reported as "WebM" because the WebM test comes first. A code in no list
        /// yields an empty string.
        /// </summary>
        private string GetFormat(int itag)
        {
            if (Mobile3gpItags.Contains(itag))
            {
                return "3gp";
            }
            if (Mp4VideoOnlyItags.Contains(itag) || Mp4WithAudioItags.Contains(itag))
            {
                return "Mp4";
            }
            if (WebmVideoItags.Contains(itag) || WebmAudioItags.Contains(itag))
            {
                return "WebM";
            }
            if (M4aItags.Contains(itag))
            {
                return "M4a";
            }
            return string.Empty;
        }

        #region data
        /// <summary>
        /// Linq Contains scans each array linearly. Because a code may appear in more than one
        /// array, the order of checks in GetFormat and GetType decides the result.
        /// </summary>
        private readonly int[] Mobile3gpItags = new int[]
        {
            17,36
        };

        private readonly int[] Mp4VideoOnlyItags = new int[]
        {
            37, 160, 133, 134, 135, 136, 137, 298, 299, 264, 266, 138
        };

        private readonly int[] Mp4WithAudioItags = new int[]
        {
            18,22
        };

        private readonly int[] WebmVideoItags = new int[]
        {
            43, 46, 278, 242, 243, 244, 247, 248, 271, 313, 272, 302, 303, 308, 315, 330, 331, 332, 333, 334, 335, 336, 337
        };

        private readonly int[] WebmAudioItags = new int[]
        {
           171, 249, 250, 251
        };

        private readonly int[] M4aItags = new int[]
        {
            139, 140, 251
        };

        /// <summary>
        /// These codes also appear in the MP4 or WebM video lists, and GetType consults this list
        /// only after its audio checks.
        /// </summary>
        private readonly int[] HdVideoItags = new int[]
        {
            37,46,137
        };

        /// <summary>
        /// Only GetQualityLabel reads this map. Audio-only codes such as 140 have no entry and get
        /// an empty label.
        /// </summary>
        private readonly Dictionary<int, string> VideoResolutionsByItagMap = new Dictionary<int, string>
        {
            // 3GP streams
            { 17, "144p" }, //SE
            { 36, "240p" }, //SE

            // MP4 streams
            { 18, "360p" }, //SE
            { 22, "720p" }, //SE
            { 37, "1080p" }, //HD
            { 160, "144p " },
            { 133, "240p" },
            { 134, "360p" },
            { 135, "480p" },
            { 136, "720p" },
            { 137, "1080p" },
            { 264, "1440p" },
            { 266, "2160p" },
            { 298, "720p " },
            { 299, "1080p" },
            { 138, "4320p" },

            // WebM streams
            { 43, "360p" }, //SE
            { 46, "1080p" }, //HD
            { 278, "144p" },
            { 242, "240p" },
            { 243, "360p" },
            { 244, "480p" },
            { 247, "720p" },
            { 248, "1080p" },
            { 271, "1440p" },
            { 313, "2160p" },
            { 272, "4320p" },
            { 302, "720p " },
            { 303, "1080p" },
            { 308, "1440p" },
            { 315, "2160p" },
            { 330, "144p " },
            { 331, "240p " },
            { 332, "360p " },
            { 333, "480p " },
            { 334, "720p " },
            { 335, "1080p" },
            { 336, "1440p" },
            { 337, "2160p" },
        };

        /// <summary>
        /// Holds audio bitrate in kbps. Besides feeding GetBitrate, an entry here is what marks a
        /// WebM video code as carrying audio in GetType.
        /// </summary>
        private readonly Dictionary<int, int> AudioBitrateByItagMap = new Dictionary<int, int>
        {
            // 3GP streams
            { 17, 24 },
            { 36, 32 },

            // MP4 streams
            { 18, 96 },
            { 22, 192 },
            { 139, 48 },
            { 140, 128 },

            // WebM streams
            { 43, 128 },
            { 171, 128 },
            { 249, 48 },
            { 250, 64 },
            { 251, 160 },
        };

        #endregion
    }
}
