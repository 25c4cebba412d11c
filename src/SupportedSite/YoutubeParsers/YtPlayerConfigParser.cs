/*
 * Pulls the title, last thumbnail URL, duration and two format-map strings out of a player-config
 * JSON object. The args object must hold at least one stream key and a player_response string
 * whose videoDetails exist. Failure at either step returns null, while errors reading the
 * videoDetails fields afterward propagate.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace SupportedSite.YoutubeParsers
{
    /// <summary>
    /// Result of YtPlayerConfigParser.Parse; the map strings stay null when their keys are absent.
    /// </summary>
    public class YtPlayerConfigInfo
    {
        public string Title { get; set; }
        public string Thumbnail { get; set; }
        public TimeSpan VideoDuration { get; set; }
        public string AdaptiveFmtMap { get; set; }
        public string FmtMap { get; set; }
    }

    public static class YtPlayerConfigParser
    {
        public static YtPlayerConfigInfo Parse(JObject ytPlayerConfig)
        {
            var videoInfo = TryGetVideoInfoFromYtPlayerConfig(ytPlayerConfig);

            if (videoInfo == null)
            {
                return null;
            }

            var videoDetails = TryGetVideoDetailsFromVideoInfo(videoInfo);
            if (videoDetails == null)
            {
                return null;
            }

            // Last picks the final thumbnail entry. These reads are outside any try, so a missing
            // field or a non-numeric lengthSeconds throws out of Parse.
            return new YtPlayerConfigInfo
            {
                Title = videoDetails["title"].ToString(), 
                Thumbnail = videoDetails["thumbnail"]["thumbnails"].Last["url"].ToString(), 
                VideoDuration = TimeSpan.FromSeconds(long.Parse(videoDetails["lengthSeconds"].ToString())),
                AdaptiveFmtMap = videoInfo.GetValueOrDefault("adaptive_fmts"),
                FmtMap = videoInfo.GetValueOrDefault("url_encoded_fmt_stream_map")
            };
        }

        private static Dictionary<string, string> TryGetVideoInfoFromYtPlayerConfig(JObject ytPlayerConfig)
        {
            if (ytPlayerConfig != null)
            {
                try
                {
                    var ytPlayerConfigArgs = ytPlayerConfig["args"];
                    // hlsvp alone is enough to pass, even though neither format map will then be
                    // present.
                    if (ytPlayerConfigArgs != null && 
                        (ytPlayerConfigArgs["url_encoded_fmt_stream_map"] != null ||
                        ytPlayerConfigArgs["adaptive_fmts"] != null ||
                        ytPlayerConfigArgs["hlsvp"] != null))
                    {
                        // Any exception during lookup or conversion to a string dictionary is
                        // swallowed and yields null.
                        return ytPlayerConfigArgs.ToObject<Dictionary<string, string>>();
                    }
                }
                catch { }
            }

            return null;
        }

        private static JToken TryGetVideoDetailsFromVideoInfo(Dictionary<string, string> videoInfoFromYtPlayerConfig)
        {
            try
            {
                if (videoInfoFromYtPlayerConfig != null)
                {
                    // player_response is itself a JSON string inside args; a missing key throws
                    // and is caught, and a missing videoDetails comes back as null.
                    return JsonConvert.DeserializeObject<JObject>(videoInfoFromYtPlayerConfig["player_response"])["videoDetails"];
                }
            }
            catch{ }

            return null;
        }
    }
}
