using System.Net;
using System.Text.RegularExpressions;

namespace SupportedSite.YoutubeParsers
{
    /// <summary>
    /// One video's details, each read from the data by its pattern's first group; a pattern that
    /// is null or does not match leaves the value null, or 0 for the numbers.
    /// </summary>
    public class VideoInfo
    {
        public string Url { get; }
        public string Title { get; }
        public string ThumbnailUrl { get; }
        /// <summary>
        /// In seconds.
        /// </summary>
        public long Duration { get; }
        public string Date { get; }
        public string Description { get; }
        public long Views { get; }

        public VideoInfo(string data, Regex url, Regex title, Regex thumbnail, Regex duration)
            : this(data, url, title, thumbnail, duration, null, null, null)
        {
        }

        public VideoInfo(string data, Regex url, Regex title, Regex thumbnail, Regex duration, Regex date, Regex description, Regex views)
        {
            Url = Find(data, url);
            Title = Find(data, title);
            ThumbnailUrl = Find(data, thumbnail);
            long.TryParse(Find(data, duration), out long seconds);
            Duration = seconds;
            Date = Find(data, date);
            Description = Find(data, description);
            long.TryParse(Find(data, views), out long viewCount);
            Views = viewCount;
        }

        private static string Find(string data, Regex regex)
        {
            Match match = regex?.Match(data);
            return match != null && match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
        }

        /// <summary>
        /// The same video is the same address.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is VideoInfo other && Url == other.Url;
        }

        public override int GetHashCode()
        {
            return Url?.GetHashCode() ?? 0;
        }
    }
}
