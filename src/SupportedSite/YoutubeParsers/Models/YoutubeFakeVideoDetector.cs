/*
 * Detects when a YouTube response describes a different video than the one requested. One overload
 * compares the requested id with videoDetails.videoId in JSON data. The others compare the
 * canonical and alternate watch-link ids in page HTML.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace SupportedSite.YoutubeParsers.Models
{
    public static class YoutubeFakeVideoDetector
    {
        public static bool IsSpoofedVideo(string originalVideoId, string jsonResponseData, out string spoofedVideoId)
        {
            if (originalVideoId.Length != 11)
            {
                throw new ArgumentException("Incorrect video id length");
            }

            string parsedVideoId = ParseVideoId(jsonResponseData);
            // An empty or missing parsed id falls back to the original, so such responses count as
            // not spoofed.
            string videoId = string.IsNullOrEmpty(parsedVideoId) ? originalVideoId : parsedVideoId;

            if (videoId != originalVideoId)
            {
                spoofedVideoId = videoId;
                return true;
            }

            spoofedVideoId = string.Empty;
            return false;
        }

        /// <summary>
        /// Captures the 11 characters after watch?v= in the canonical link and in a later alternate
        /// link. [\s\S]*? lets the gap span line breaks, while .+? inside each tag does not.
        /// </summary>
        private static readonly Regex _canonicalAndAlternateRegex = new Regex("rel=\"canonical\".+?href=\"https:\\/\\/(www|m)\\.youtube\\.com\\/watch\\?v=(?<canonical>.{11})\"[\\s\\S]*?rel=\"alternate\".+?href=\"https:\\/\\/(www|m)\\.youtube\\.com\\/watch\\?v=(?<alternate>.{11})\"");

        public static bool IsSpoofedVideo(string youtubePageData, out string recievedVideoId)
        {
            var match = _canonicalAndAlternateRegex.Match(youtubePageData);
            if (match.Success)
            {
                recievedVideoId = match.Groups["canonical"]?.Value;
                string alternateVideoId = match.Groups["alternate"]?.Value;

                // Returns true only when both ids are non-empty and differ. A match with equal ids
                // still clears recievedVideoId to "".
                if (!(string.IsNullOrEmpty(recievedVideoId) || string.IsNullOrEmpty(alternateVideoId)) && alternateVideoId != recievedVideoId)
                {
                    return true;
                }
            }

            recievedVideoId = "";
            return false;
        }

        public static bool IsSpoofedVideo(string youtubePageData)
        {
            return IsSpoofedVideo(youtubePageData, out _);
        }

        private static string ParseVideoId(string jsonResponseData)
        {
            try
            {
                return (JObject.Parse(jsonResponseData)?["videoDetails"]?["videoId"] ?? "").ToString();
            }
            catch (Exception)
            {
                // Any parse failure, including null input, becomes a plain Exception with no inner
                // exception.
                throw new Exception("Incorrect json response data");
            }
        }
    }
}
