/*
 * Mutable bag of video metadata; ThumbnailUrls starts as an empty instance so callers can fill it
 * without a null check.
 */
namespace SupportedSite.YoutubeParsers.Models
{
    public class MetaVideoInfo
    {
        public string Title { get; set; }

        public int Duration { get; set; }

        public long Expires { get; set; }

        public bool IsLive { get; set; }

        public ThumbnailUrls ThumbnailUrls { get; set; } = new ThumbnailUrls();

        public bool IsHls { get; set; }
    }
}
