/*
 * Json.NET binding shapes for a player response. PlayerResponseModel nests the video details,
 * streaming data and microformat sections, each mapped by its JsonProperty name. All members are
 * nullable or reference types, so fields absent from the JSON stay null rather than defaulting to
 * zero or false. The classes have no access modifier, so they are internal to the assembly.
 */
using System;
using Newtonsoft.Json;
using SupportedSite.YoutubeParsers.MetaInfoExtractors;

namespace SupportedSite.YoutubeParsers.Models
{
    class VideoDetailsModel
    {
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("lengthSeconds")]
        public int? LengthSeconds { get; set; }
        [JsonProperty("thumbnail")]
        public ThumbnailSectionModel ThumbnailSection { get; set; }
        [JsonProperty("isLiveContent")]
        public bool? IsLiveContent { get; set; }
    }

    class StreamingDataModel
    {
        [JsonProperty("expiresInSeconds")]
        public long? ExpiresSeconds { get; set; }
        [JsonProperty("hlsManifestUrl")]
        public string HlsManifestUrl { get; set; }
    }

    class MicroformatModel
    {
        [JsonProperty("playerMicroformatRenderer")]
        public PlayerMicroformatRendererModel PlayerMicroformatRenderer { get; set; }
        internal class PlayerMicroformatRendererModel
        {
            [JsonProperty("liveBroadcastDetails")]
            public LiveBroadcastDetailsModel LiveBroadcastDetails { get; set; }

            internal class LiveBroadcastDetailsModel
            {
                [JsonProperty("isLiveNow")]
                public bool? IsLiveNow { get; set; }

                /// <summary>
                /// Json.NET converts a date string in the JSON into this DateTime during
                /// deserialization.
                /// </summary>
                [JsonProperty("startTimestamp")]
                public DateTime? StartTimestamp { get; set; }
            }
        }
    }

    class PlayerResponseModel
    {
        [JsonProperty("videoDetails")]
        public VideoDetailsModel VideoDetails { get; set; }
        [JsonProperty("streamingData")]
        public StreamingDataModel StreamingData { get; set; }
        [JsonProperty("microformat")]
        public MicroformatModel MicroFormat { get; set; }
    }
}
