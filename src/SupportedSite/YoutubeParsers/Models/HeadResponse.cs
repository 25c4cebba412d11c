/*
 * Immutable pairing of response headers with a Status value; the Json.NET attribute makes Status
 * serialize as its enum name rather than as a number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace SupportedSite.YoutubeParsers.Models
{
    public class HeadResponse
    {
        public HeadResponse(IDictionary<string, string> headers, Status status)
        {
            Headers = headers;
            Status = status;
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public Status Status { get; }

        public IDictionary<string, string> Headers { get; }
    }
}
