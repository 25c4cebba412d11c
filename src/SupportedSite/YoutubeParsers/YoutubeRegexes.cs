using System.Text.RegularExpressions;

namespace SupportedSite.YoutubeParsers
{
    /// <summary>
    /// The patterns that tell YouTube addresses apart and read YouTube pages and feeds; each
    /// pattern's first group is the value it stands for.
    /// </summary>
    public static class YoutubeRegexes
    {
        public static class Is
        {
            /// <summary>
            /// A watch, embed or short address; the group is the video id.
            /// </summary>
            public static readonly Regex SingleVideo = new Regex(@"(?:youtube\.com/(?:watch\?(?:.*?[&;])?v=|embed/|v/)|youtu\.be/)([\w-]{11})");

            /// <summary>
            /// An address with a list; the group is the list id, its type prefix included.
            /// </summary>
            public static readonly Regex Playlist = new Regex(@"youtube\.com/(?:.*?[?&;]list=|view_play_list\?p=)([\w-]+)");

            /// <summary>
            /// A show (group 1) or a user or channel page (group 2).
            /// </summary>
            public static readonly Regex Show = new Regex(@"youtube\.com/(?:show/([\w-]+)|(?:user|channel|c)/([\w-]+))");

            /// <summary>
            /// A search results address; the group is the query as written there.
            /// </summary>
            public static readonly Regex SearchQuery = new Regex(@"youtube\.com/results\?(?:.*?&)?search_query=([^&]+)");

            /// <summary>
            /// "ytsearch&lt;count&gt;:&lt;query&gt;", the count a number, "all" or nothing.
            /// </summary>
            public static readonly Regex SearchQuerySpecConstruction = new Regex(@"^ytsearch(\d*|all):(.+)$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// A page's or a feed's title, in the order they are tried.
        /// </summary>
        public static readonly Regex[] TitleParsers =
        {
            new Regex("<meta property=\"og:title\" content=\"(.*?)\""),
            new Regex("<title[^>]*>(.*?)</title>")
        };

        /// <summary>
        /// A page's thumbnail, in the order they are tried.
        /// </summary>
        public static readonly Regex[] ThumbnailParsers =
        {
            new Regex("<meta property=\"og:image\" content=\"(.*?)\""),
            new Regex("<link itemprop=\"thumbnailUrl\" href=\"(.*?)\"")
        };

        /// <summary>
        /// The parts of one feed entry.
        /// </summary>
        public static class MainParse
        {
            public static readonly Regex UrlWithHref = new Regex(@"<link rel=['""]alternate['""] type=['""]text/html['""] href=['""](.*?)['""]");
            public static readonly Regex Title = new Regex(@"<title[^>]*>(.*?)</title>");
            public static readonly Regex Thumbnail = new Regex(@"<media:thumbnail url=['""](.*?)['""]");
            public static readonly Regex Duration = new Regex(@"<yt:duration seconds=['""](\d+)['""]");
            public static readonly Regex Date = new Regex(@"<published>(.*?)</published>");
            public static readonly Regex Description = new Regex(@"<content[^>]*>(.*?)</content>", RegexOptions.Singleline);
            public static readonly Regex Views = new Regex(@"<yt:statistics[^>]*viewCount=['""](\d+)['""]");
        }
    }
}
