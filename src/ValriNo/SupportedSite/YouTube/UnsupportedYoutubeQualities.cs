using System.Collections.Generic;

namespace ValriNo.SupportedSite.YouTube
{
    public static class UnsupportedYoutubeQualities
    {
        /// <summary>
        /// The itags of HLS streams, which the downloader cannot fetch as one file.
        /// </summary>
        public static readonly HashSet<int> Entries = new HashSet<int> { 91, 92, 93, 94, 95, 96, 300, 301 };
    }
}
