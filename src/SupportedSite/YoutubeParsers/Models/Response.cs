/*
 * Holds the text body and outcome status of a request. Data and Status are fixed by the
 * constructors, while status code, request time and content length are internal and can be set
 * afterwards.
 */
using System;
using ValriNo.Miscellaneous;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SupportedSite.YoutubeParsers.Models
{
    public class Response
    {
        public Response(string data, Status status)
        {
            Data = data;
            Status = status;
        }

        public Response(string data, Status status, int contentLength)
            : this(data, status)
        {
            ContentLength = contentLength;
        }

        internal int HttpStatusCode { get; set; }
        internal TimeSpan RequestTime { get; set; }

        internal int ContentLength { get; set; }
        public string Data { get; }

        /// <summary>
        /// Json.NET writes this as the enum member name instead of its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Status Status { get; }
    }
}
