/*
 * Reads the "gcr" query parameter from track URLs through the Uri extension methods. Any URL that
 * is not absolute counts as lacking the parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SupportedSite.YoutubeParsers.Models
{
    public static class TrackQualitiesEntryExtensions
    {
        public static bool IsGcr(this List<YoutubeTrackEntity> qualities)
        {
            // Enumerable.Any throws on a null list, while GetGcrIsoCode tolerates one.
            return qualities.Any(entity => QueryContainsKey("gcr", entity.Url));
        }

        public static string GetGcrIsoCode(this List<YoutubeTrackEntity> qualities)
        {
            string gcr = null;

            if (qualities != null)
            {
                YoutubeTrackEntity firstQualityUrl = qualities.FirstOrDefault();

                if (Uri.TryCreate(firstQualityUrl?.Url ?? string.Empty, UriKind.Absolute, out Uri uri))
                {
                    gcr = uri.ExtractGetParameterValue("gcr");
                }
            }

            // Only the first entry is read. The result is null when the list is empty, that URL is
            // not absolute or it lacks gcr; "?gcr=us" gives "US".
            return gcr?.ToUpper();
        }

        private static bool QueryContainsKey(string key, string uriString)
        {
            if (Uri.TryCreate(uriString, UriKind.Absolute, out Uri uri))
            {
                return uri.ContainsGetParameter(key);
            }

            return false;
        }
    }
}
