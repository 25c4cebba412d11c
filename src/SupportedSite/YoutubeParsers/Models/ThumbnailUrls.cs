/*
 * Holds three settable thumbnail addresses, any of which may stay null.
 */
using System;

namespace SupportedSite.YoutubeParsers.Models
{
    public class ThumbnailUrls
    {
        public Uri Hq { get; set; }

        public Uri Mq { get; set; }

        public Uri Default { get; set; }
    }
}
