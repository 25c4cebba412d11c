/*
 * Reads a video page's HTML and cuts out the JSON object assigned to a flashvars variable,
 * deserializing it into PornHubVideoInfoModel. This yields video links, title, thumbnail and
 * duration. Each media definition becomes a QualityInfo with fixed AAC stereo audio and an H.264
 * frame size derived from its height. A custom converter turns dash entries into the shared
 * NullObject so the loop can skip them. Failures in a single entry or in the thumbnail are logged
 * and skipped. A failure of the whole parse sets ErrorCode to 75 and returns whatever info was
 * filled so far.
 */
using System;
using System.Text.RegularExpressions;
using ValriNoSDK;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValriNo.SupportedSite
{
    public class PornHub : AbstractSite
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        public override SiteID SiteID => SiteID.PornHub;

        /// <summary>
        /// page.Data is replaced with freshly fetched source. When no flashvars object is found,
        /// info returns with only the site and URL set.
        /// </summary>
        public override AbstractInfo Parse(PageData page)
        {
            SingleVideoInfo info = new SingleVideoInfo
            {
                m_siteID = SiteID,
                m_url = page.Url,
                canUseFFMpegDetect = false
            };

            page.Data = HTTPOperations.Instance.RequestSource(page.Url);

            string flashVars = ExtractFlashVars(page.Data);
            if (string.IsNullOrEmpty(flashVars))
                return info;

            try
            {
                PornHubVideoInfoModel model = JsonConvert.DeserializeObject<PornHubVideoInfoModel>(flashVars);

                // A JSON object without mediaDefinitions leaves Qualities null, which throws here
                // and lands in the outer catch that sets ErrorCode.
                foreach (var quality in model.Qualities)
                {
                    // Dash entries come back as NullObject with an empty URL, and are skipped.
                    if (quality == PornHubVideoInfoModel.PornHubQualityModel.NullObject)
                        continue;
                    // The converter hands back the same static NullObject instance for every dash
                    // entry, so the comparison above matches by reference.
                    try
                    {
                        // A quality of 720 gives a width of 720 * 16 / 9 = 1280; 480 gives 853.33,
                        // truncated to 853.
                        QualityInfo qInfo = new QualityInfo(quality.Url)
                        {
                            m_formatType = ExtractVideoFormatFromUrl(quality.Url),
                            m_audio = new FormatCodecAudioAdapter
                            {
                                CodecID = CodecID.AAC,
                                Channels = 2,
                                SampleRate = 44100,
                                Bitrate = 140000
                            },
                            m_video = new FormatCodecVideoAdapter
                            {
                                Width = (int) (quality.Quality * (16D / 9D)),
                                Height = quality.Quality,
                                CodecID = CodecID.H264
                            }
                        };

                        info.AddVideoLinkInfo(qInfo);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"exception while parsing vars:\n{ex}");
                    }
                }

                try
                {
                    // A null image_url makes Uri.UnescapeDataString throw ArgumentNullException,
                    // which is logged, and the thumbnail stays unset.
                    info.m_thumbnail = Uri.UnescapeDataString(model.ImageUrl);
                }
                catch (Exception ex)
                {
                    _logger.Error($"exception while getting thumbnail:\n{ex}");
                }

                info.m_duration = model.Duration;
                info.m_title = model.Title;
            }
            catch (Exception)
            {
                ErrorCode = 75u;
            }

            return info;
        }

        private string ExtractFlashVars(string page)
        {
            // '.' does not cross newlines, so the greedy {.+} runs from the first '{' to the last
            // '}' on that same line. For example, "var flashvars_123 = {...};" captures the braces
            // and everything between them.
            Match match = Regex.Match(page, @"var flashvars\w* = (?<FlashVars>{.+})");

            if (!match.Success)
                return "";

            return match.Groups["FlashVars"].Value;
        }

        /// <summary>
        /// Only URLs containing ".mp4" count as muxed; every other URL gets the default, unmuxed.
        /// </summary>
        private FormatType ExtractVideoFormatFromUrl(string url)
        {
            if (url.Contains(".mp4"))
                return FormatType.VideoMuxed;

            return GetDefaultVideoFormat();
        }

        private FormatType GetDefaultVideoFormat()
        {
            return FormatType.VideoUnmuxed;
        }

        private class PornHubVideoInfoModel
        {
            [JsonProperty(PropertyName = "video_duration")]
            public long Duration { get; set; }

            [JsonProperty(PropertyName = "isHD")]
            public bool IsHd { get; set; }

            [JsonProperty(PropertyName = "video_title")]
            public string Title { get; set; }

            [JsonProperty(PropertyName = "image_url")]
            public string ImageUrl { get; set; }

            [JsonProperty(PropertyName = "mediaDefinitions")]
            public System.Collections.Generic.List<PornHubQualityModel> Qualities { get; set; }

            [JsonConverter(typeof(PornHubQualityModelConverter))]
            internal class PornHubQualityModel
            {
                /// <summary>
                /// One shared instance stands for every skipped dash entry, and its identity is
                /// what the skip check in Parse compares against.
                /// </summary>
                public static PornHubQualityModel NullObject = new PornHubQualityModel
                {
                    Quality = 0,
                    Url = string.Empty
                };

                public int Quality { get; set; }
                public string Url { get; set; }
            }
        }

        /// <summary>
        /// CanConvert returns false, so the converter is not picked up by type matching. It still
        /// runs for PornHubQualityModel because Json.NET applies a JsonConverter attribute on a
        /// class without asking CanConvert. The converter is read-only: writing throws
        /// NotSupportedException.
        /// </summary>
        private class PornHubQualityModelConverter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var jObject = Newtonsoft.Json.Linq.JToken.ReadFrom(reader);

                // Non-dash entries keep their "quality" and "videoUrl" values, and every dash
                // entry becomes NullObject.
                if (jObject["format"].Value<string>() != "dash")
                {
                    return new PornHubVideoInfoModel.PornHubQualityModel
                    {
                        Quality = jObject["quality"].Value<int>(),
                        Url = jObject["videoUrl"].Value<string>()
                    };
                }

                return PornHubVideoInfoModel.PornHubQualityModel.NullObject;
            }

            public override bool CanConvert(Type objectType)
            {
                return false;
            }
        }
    }
}
