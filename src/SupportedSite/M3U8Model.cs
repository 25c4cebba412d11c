/*
 * Holds a JSON object's fields, which Newtonsoft.Json maps from the keys named in each
 * JsonProperty attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SupportedSite
{
    public class M3U8Model
    {
        [JsonProperty("defaultQuality")]
        public string DefaultQuality { get; set; }

        [JsonProperty("format")]
        public string Format { get; set; }

        [JsonProperty("videoUrl")]
        public string VideoUrl { get; set; }

        /// <summary>
        /// Kept as a raw JToken, so any JSON shape here (string, number, array or object)
        /// deserializes without a fixed type.
        /// </summary>
        [JsonProperty("quality")]
        public JToken Quality { get; set; }
    }
}
