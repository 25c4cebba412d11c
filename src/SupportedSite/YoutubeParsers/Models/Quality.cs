namespace SupportedSite.YoutubeParsers.Models
{
    /// <summary>
    /// What QualityInfoFactory's table says of one itag.
    /// </summary>
    public class Quality
    {
        public enum ContentType
        {
            Undefined,
            VideoOnly,
            HdVideoOnly,
            VideoWithAudio,
            Audio
        }

        public int Itag { get; }
        /// <summary>
        /// "3gp", "Mp4", "WebM", "M4a" or empty.
        /// </summary>
        public string Format { get; }
        /// <summary>
        /// The resolution, such as "720p", or empty.
        /// </summary>
        public string Label { get; }
        public ContentType Type { get; }
        /// <summary>
        /// The audio bitrate in kbps, 0 when there is no audio.
        /// </summary>
        public int Bitrate { get; }

        public Quality(int itag, string format, string label, ContentType type, int bitrate)
        {
            Itag = itag;
            Format = format;
            Label = label;
            Type = type;
            Bitrate = bitrate;
        }
    }
}
