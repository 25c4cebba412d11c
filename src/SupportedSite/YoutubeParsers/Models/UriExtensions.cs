/*
 * Small helpers over a URI's query string, each reparsing Uri.Query with
 * HttpUtility.ParseQueryString on every call.
 */
using System;
using System.Collections.Specialized;
using System.Web;

namespace SupportedSite.YoutubeParsers.Models
{
    public static class UriExtensions
    {
        public static string ExtractGetParameterValue(this Uri url, string paramName)
        {
            var paramsCollection = HttpUtility.ParseQueryString(url.Query);
            // Null when the key is absent; a repeated key yields its values joined by commas.
            string paramValue = paramsCollection.Get(paramName);

            return paramValue;
        }

        public static bool ContainsGetParameter(this Uri uri, string paramName)
        {
            var queryString = HttpUtility.ParseQueryString(uri.Query);

            // A key with an empty value, as in "?gcr=", counts as present because its value is ""
            // rather than null.
            return queryString[paramName] != null;
        }

        public static Uri AppendGetParam(this Uri url, string paramName, string paramValue)
        {
            UriBuilder uriWithParamBuilder = new UriBuilder(url);
            NameValueCollection paramsCollection = HttpUtility.ParseQueryString(url.Query);

            // The indexer replaces any existing values for the key, so it appears once, and
            // ToString re-encodes the whole query.
            paramsCollection[paramName] = paramValue;
            uriWithParamBuilder.Query = paramsCollection.ToString();

            return uriWithParamBuilder.Uri;
        }
    }
}
