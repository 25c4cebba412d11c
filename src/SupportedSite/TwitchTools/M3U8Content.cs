/*
 * Holds what parsing one M3U8 playlist yields: quality-to-URL entries, chunk entries, a duration
 * and a URL, with both collections starting empty rather than null.
 */
using System.Collections.Generic;

namespace SupportedSite.TwitchTools {
    public class M3U8Content {
        public Dictionary<TwitchQualityInfo, string> Qualities { get; set; }
        public List<string> Chunks { get; set; }
        public double Duration { get; set; }
        public string Url { get; set; }

        public M3U8Content() {
            Qualities = new Dictionary<TwitchQualityInfo, string>();
            Chunks = new List<string>();
        }
    }
}
