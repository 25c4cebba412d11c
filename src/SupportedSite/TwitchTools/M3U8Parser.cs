/*
 * Parses the text of an M3U8 playlist into an M3U8Content. A master playlist fills Qualities,
 * where each EXT-X-STREAM-INF tag maps a quality to the URI on the line after it. A media playlist
 * fills Chunks from its EXTINF tags and adds their durations into Duration. Parse splits the text
 * into lines, checks the header and dispatches on the tag name. Stream-info attributes go through
 * ExtractQualityInfo, which reads BANDWIDTH and hands the VIDEO value to GetVideoQualityEntity.
 * Passing an existing M3U8Content makes later playlists add to it instead of starting fresh.
 */
using System;
using System.Globalization;
using System.Linq;

namespace SupportedSite.TwitchTools
{
    class M3U8Parser
    {
        /// <summary>
        /// Returns the filled content, or throws InvalidOperationException when the text does not
        /// begin with an "#EXTM3U" line.
        /// </summary>
        public M3U8Content Parse(string data, M3U8Content m3U8Content = null)
        {
            if (m3U8Content == null) {
                m3U8Content = new M3U8Content();
            }

            // Lines may end in "\n" or "\r\n".
            string[] lines = data.Replace("\r\n", "\n").Split('\n');

            if (lines.Any()) {
                // An empty string splits into one empty line, so empty input is rejected here as
                // not well-formed.
                if (lines[0] != "#EXTM3U") {
                    throw new InvalidOperationException("The provided URL does not link to a well-formed M3U8 playlist.");
                }

                // Plain lines such as URIs and blanks are never examined in this loop; they are
                // only read as lines[i + 1] from the tag above them.
                for (var i = 1; i < lines.Length; i++) {
                    var line = lines[i];
                    if (line.StartsWith("#")) {
                        // Only the first ':' matters for the tag name; anything after a second ':'
                        // is cut from tagParts[1].
                        var tagParts = line.Substring(1).Split(':');

                        // Tags with no ':' (for example "#EXT-X-ENDLIST") are skipped, and tags
                        // with values but other names fall through the switch.
                        if (tagParts.Length >= 2) {
                            switch (tagParts[0]) {
                                case "EXT-X-STREAM-INF":
                                    {
                                        var quality = ExtractQualityInfo(tagParts[1]);
                                        if (!m3U8Content.Qualities.ContainsKey(quality)) {
                                            // The URI is read from the following line, so a
                                            // stream-info or EXTINF tag on the last line throws
                                            // IndexOutOfRangeException.
                                            m3U8Content.Qualities.Add(quality, lines[i + 1]);
                                        }

                                        // Overwritten by every stream-info entry, so Url ends up
                                        // holding the last variant's URI.
                                        m3U8Content.Url = lines[i + 1];
                                    }
                                    break;

                                case "EXTINF":
                                    {
                                        // The chunk is kept even when its duration cannot be
                                        // parsed.
                                        m3U8Content.Chunks.Add(lines[i + 1]);
                                        // "10.010,title" gives "10.010"; a sign makes the parse
                                        // fail and that segment adds nothing to Duration.
                                        if (Double.TryParse(tagParts[1].Split(',')[0], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var duration)) {
                                            m3U8Content.Duration += duration;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            } else {
                throw new InvalidOperationException("The provided URL does not contain any data.");
            }

            return m3U8Content;
        }

        /// <summary>
        /// Extract information about the video quality from the values part with the BANDWIDTH part being optional.
        /// </summary>
        /// <param name="values">Qualities to extract from.</param>
        /// <returns>
        /// The information contained in the provided string. The return object has a BANDWIDTH value of 0 when the
        /// value cant be extracted.
        /// </returns>
        private TwitchQualityInfo ExtractQualityInfo(string values)
        {
            // These defaults are returned unchanged when the attribute is missing.
            VideoQuality foundedQuality = VideoQuality.Unknown;
            int bandwidth = 0;

            // Quoted values containing commas are split as well; for example
            // CODECS="avc1.4d401f,mp4a.40.2" yields a piece "mp4a.40.2\"" with no '=', which the
            // length check then skips.
            var attributes = values.Split(',');
            foreach (var attribute in attributes) {
                var keyValue = attribute.Split('=');

                if (keyValue.Length >= 2) {
                    switch (keyValue[0]) {
                        case "PROGRAM-ID":
                            break;
                        case "BANDWIDTH":
                            // For example "BANDWIDTH=1280000" gives 1280000; text that is not an
                            // integer gives 0.
                            if (!int.TryParse(keyValue[1], out bandwidth)) {
                                bandwidth = 0;
                            }
                            break;
                        case "VIDEO":
                            // If VIDEO appears more than once, the last occurrence wins.
                            foundedQuality = GetVideoQualityEntity(keyValue[1]);
                            break;
                    }
                }
            }

            return new TwitchQualityInfo(foundedQuality, bandwidth);
        }

        /// <summary>
        /// Get the VideoQuality entity by the provided video value.
        /// </summary>
        /// <param name="videoValue">The video value to decode.</param>
        /// <returns>The VideoQuality entity.</returns>
        private VideoQuality GetVideoQualityEntity(string videoValue)
        {
            // Values keep their surrounding quotes, so VIDEO="720p60" arrives as "\"720p60\"".
            // Unquoted or unlisted names give Unknown.
            switch (videoValue) {
                case "\"chunked\"":
                    return VideoQuality.Chunked;
                case "\"high\"":
                    return VideoQuality.High;
                case "\"medium\"":
                    return VideoQuality.Medium;
                case "\"low\"":
                    return VideoQuality.Low;
                case "\"mobile\"":
                    return VideoQuality.Mobile;
                case "\"144p\"":
                    return VideoQuality.p144;
                case "\"240p\"":
                    return VideoQuality.p240;
                case "\"360p\"":
                    return VideoQuality.p360;
                case "\"480p\"":
                    return VideoQuality.p480;
                case "\"720p\"":
                    return VideoQuality.p720;
                case "\"1080p60\"":
                    return VideoQuality.p1080p60;
                case "\"1080p30\"":
                    return VideoQuality.p1080p30;
                case "\"720p60\"":
                    return VideoQuality.p720p60;
                case "\"720p30\"":
                    return VideoQuality.p720p30;
                case "\"540p60\"":
                    return VideoQuality.p540p60;
                case "\"540p30\"":
                    return VideoQuality.p540p30;
                case "\"480p60\"":
                    return VideoQuality.p480p60;
                case "\"480p30\"":
                    return VideoQuality.p480p30;
                case "\"360p60\"":
                    return VideoQuality.p360p60;
                case "\"360p30\"":
                    return VideoQuality.p360p30;
                case "\"240p60\"":
                    return VideoQuality.p240p60;
                case "\"240p30\"":
                    return VideoQuality.p240p30;
                case "\"144p60\"":
                    return VideoQuality.p144p60;
                case "\"144p30\"":
                    return VideoQuality.p144p30;
                default:
                    return VideoQuality.Unknown;
            }
        }
    }

    /// <summary>
    /// Serves as the key of M3U8Content.Qualities, pairing a quality label with its bandwidth in
    /// bits per second.
    /// </summary>
    public class TwitchQualityInfo
    {
        public TwitchQualityInfo(VideoQuality foundedQuality, int bandwidth)
        {
            this.FoundedQuality = foundedQuality;
            this.Bandwidth = bandwidth;
        }

        public VideoQuality FoundedQuality { get; }
        public int Bandwidth { get; }
    }
}
