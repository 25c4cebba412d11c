/*
 * Reads a video's playability status from a response that is either JSON or a query string
 * carrying a player_response field. JSON flagged by the spoof detector short-circuits. Otherwise
 * the JSON path is tried first, and the query-string path only if that yields nothing. Every
 * lookup runs through TryGet, so parse errors and missing keys become an empty status or reason
 * instead of an exception.
 */
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace SupportedSite.YoutubeParsers.Models
{
    public class PlayabilityStatusExtractor
    {
        public PlayabilityStatus GetPlayabilityStatus(string responseData, string videoId)
        {
            if (string.IsNullOrEmpty(responseData))
            {
                return new PlayabilityStatus(string.Empty);
            }

            string reason;
            // A JSON response found to be spoofed is reported as unavailable content, using the
            // detector's reason; the detector reads JSON only, so a query string is not checked.
            if (responseData.TrimStart().StartsWith("{") && YoutubeFakeVideoDetector.IsSpoofedVideo(videoId, responseData, out reason))
            {
                return new PlayabilityStatus("VIDEO_NOT_AVAILABLE_CONTENT", reason);
            }

            PlayabilityStatus playabilityStatus;
            TryGetPlayabilityStatus(
                () => JObject.Parse(responseData)["playabilityStatus"]["status"].ToString(), 
                out playabilityStatus);

            // JObject.Parse throws on a query string, and a missing key throws on the chained
            // indexer; both end here as an unknown status.
            if (playabilityStatus.IsUnknown)
            {
                TryGetPlayabilityStatus(
                    () => JsonConvert.DeserializeObject<dynamic>(HttpUtility.ParseQueryString(responseData)["player_response"]).playabilityStatus.status.ToString(),
                    out playabilityStatus);
            }

            // Reached for unknown statuses too; the reason is read only from JSON, so a status
            // taken from the query string keeps an empty reason.
            if (!playabilityStatus.IsOk)
            {
                string unplayableReason = ExtractUnplayableReason(() => JObject.Parse(responseData)["playabilityStatus"]["reason"].ToString());
                playabilityStatus = new PlayabilityStatus(playabilityStatus.Value, unplayableReason);
            }

            return playabilityStatus;
        }

        private bool TryGetPlayabilityStatus(Func<string> getter, out PlayabilityStatus result)
        {
            string playabilityStatus = string.Empty;
            if(TryGet(getter, out playabilityStatus))
            {
                result = new PlayabilityStatus(playabilityStatus);
                return true;
            }

            result = new PlayabilityStatus(string.Empty);
            return false;
        }

        private string ExtractUnplayableReason(Func<string> getter)
        {
            string unplayableReason = string.Empty;
            TryGet(getter, out unplayableReason);

            return unplayableReason;
        }

        private bool TryGet<T>(Func<T> getter, out T value)
        {
            try
            {
                value = getter();
                return true;
            }
            catch
            {
                // For a string this is null; PlayabilityStatus turns a null reason into an empty
                // string.
                value = default(T);
                return false;
            }
        }
    }
}
