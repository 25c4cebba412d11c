using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using DownloaderCommon;
using ValriNo;
using SupportedSite.TwitchTools;
using ValriNo.Miscellaneous;
using ValriNoSDK;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace SupportedSite
{
    /// <summary>
    /// Site handler that reads a video page and builds a SingleVideoInfo with one QualityInfo per
    /// quality; streamed qualities are exposed as links on a local HLS proxy owned by this
    /// instance.
    /// </summary>
    public class PornHub : AbstractSite
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly ICurlHelper _curlHelper;
        private readonly TwitchHttpProxy _hlsProxy;


        public PornHub(ICurlHelper curlHelper)
        {
            _curlHelper = curlHelper;
            _hlsProxy = new TwitchHttpProxy();
            // The proxy listens from its construction; its accept loop runs in the background.
            Task.Factory.StartNew(_hlsProxy.StartListener);
        }

        public override SiteID SiteID => SiteID.PornHub;

        public override AbstractInfo Parse(PageData page)
        {
            var data = new SingleVideoInfo
            {
                m_siteID = SiteID,
                m_url = page.Url,
                canUseFFMpegDetect = false
            };
            // Both cookies are scoped to the requested host; the age_verified cookie lets the real
            // player page come back instead of the age gate.
            var cookies = new CookieCollection
            {
                new Cookie("platform", "pc") {
                Domain = new Uri(page.Url).Host
            },
            new Cookie("age_verified", "1") {
                    Domain = new Uri (page.Url).Host
                }
            };
            // A failed fetch is only logged, and parsing continues on whatever page.Data already
            // held.
            try
            {
                page.Data = _curlHelper.Start(page.Url, cookies);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            // An empty result means no flashvars object was found, and the info is returned with
            // no links, title or duration.
            var flashVars = ExtractFlashVars(page.Data);
            if (string.IsNullOrEmpty(flashVars))
            {
                return data;
            }
            try
            {
                var result = JsonConvert.DeserializeObject<PornHubVideoInfoModel>(flashVars);
                // Entries with format "dash" come back as the shared NullObject with an empty Url,
                // and they are skipped.
                foreach (var q in result.Qualities)
                {
                    if (q == PornHubVideoInfoModel.PornHubQualityModel.NullObject)
                    {
                        continue;
                    }
                    try
                    {
                        var normalQualityInfo = new QualityInfo(q.Url)
                        {
                            m_formatType = ExtractVideoFormatFromUrl(q.Url),
                            m_audio = new FormatCodecAudioAdapter()
                            {
                                CodecID = CodecID.AAC,
                                Channels = 2,
                                SampleRate = 44100,
                                Bitrate = 140000
                            },
                            m_video = new FormatCodecVideoAdapter()
                            {
                                Width = (int)(q.Quality * 1.77777777777777777778),
                                Height = q.Quality,
                                CodecID = CodecID.avc1_64001E
                            }
                        };
                        data.AddVideoLinkInfo(normalQualityInfo);
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"exception while parsing vars:\n{e}");
                    }
                }
                // The fallback to JS variables runs only when flashvars gave no links at all; mp4
                // links win over m3u8 links, and m3u8 links are used only when no mp4 link exists.
                if (data.VideoLink.Count == 0)
                {
                    var vars = LoadJsVars(page);
                    var mediaList = FindMediaList(vars);
                    if (mediaList.Any(url => url.Type == "mp4"))
                    {
                        var foundedUrls = mediaList.Where(x => x.Type == "mp4").Select(x => x.Url).ToList();
                        ParseDirectLinks(foundedUrls, data);
                    }
                    else
                    {
                        var foundedUrls = mediaList.Where(x => x.Type == "m3u8").Select(x => x.Url).ToList();
                        ParseM3U8Links(foundedUrls, data);
                    }
                }
                try
                {
                    data.m_thumbnail = Uri.UnescapeDataString(result.ImageUrl);
                }
                catch (Exception e)
                {
                    _logger.Error($"exception while getting thumbnail:\n{e}");
                }
                data.m_duration = result.Duration;
                data.m_title = result.Title;
            }
            catch (Exception e)
            {
                // Any failure to deserialize flashvars, or an exception from the fallback, sets
                // error 75 and drops the title, duration and thumbnail.
                ErrorCode = 75;
                _logger.Error($"exception while parse ph direct link:\n{e}");
                return data;
            }
            return data;
        }

        private void ParseDirectLinks(List<string> foundedUrls, SingleVideoInfo singleVideoInfo)
        {
            foreach (var foundedUrl in foundedUrls)
            {
                var formatType = ExtractVideoFormatFromUrl(foundedUrl);
                var height = ExtractHeightFromLink(foundedUrl);
                var qualityInfo = CreateQualityInfo(foundedUrl, formatType, height);
                singleVideoInfo.AddVideoLinkInfo(qualityInfo);
            }
        }

        private void ParseM3U8Links(List<string> foundedUrls, SingleVideoInfo singleVideoInfo)
        {
            // The master playlists are fetched concurrently, so AddVideoLinkInfo is called from
            // several threads, and the order of the added qualities is not fixed.
            Parallel.ForEach(foundedUrls, (url, state) =>
            {
                var masterUrl = url;
                var hlsBaseUrl = masterUrl.Substring(0, masterUrl.LastIndexOf('/'));
                var totalContent = HTTPOperations.Instance.RequestSource(masterUrl);
                var m3u8Parser = new M3U8Parser();
                var qualities = new TwitchDownloadInfo(m3u8Parser.Parse(totalContent), masterUrl).M3U8Content.Qualities;
                // Only the first variant of each master playlist is used; a playlist without
                // variants gives no link.
                if (qualities.Count == 0)
                {
                    return;
                }
                var variantPlaylist = qualities.FirstOrDefault().Value;
                var variantPlaylistUrl = $"{hlsBaseUrl}/{variantPlaylist}";
                var variantPlaylistContent = HTTPOperations.Instance.RequestSource(variantPlaylistUrl);
                var variantInfo = new TwitchDownloadInfo(m3u8Parser.Parse(variantPlaylistContent), variantPlaylistUrl)
                    .M3U8Content;
                var variantDownloader =
                    new TwitchDownloader(new TwitchDownloadInfo(variantInfo, variantPlaylistUrl));
                var downloadLink = _hlsProxy.CreateDownloadLink(variantDownloader);
                var formatType = ExtractVideoFormatFromUrl(url);
                var height = ExtractHeightFromLink(url);
                var qualityInfo = CreateQualityInfo(downloadLink, formatType,
                    height);
                // Size is an estimate from duration times bandwidth in bits, for example 600 s *
                // 2,000,000 bps / 8 = 150,000,000 bytes.
                qualityInfo.m_size = (long)variantInfo.Duration *
                                     qualities.FirstOrDefault().Key.Bandwidth / 8;
                singleVideoInfo.AddVideoLinkInfo(qualityInfo);
            });
        }

        /// <summary>
        /// Reads the height from URL fragments such as "720P_4000K"; when no such fragment is
        /// present it falls back to 720.
        /// </summary>
        private int ExtractHeightFromLink(string link)
        {
            var height = 720;
            if (Regex.Match(link, @"(?<height>\d+)[pP]?_(?<tbr>\d+)[kK]").Success)
            {
                height = int.Parse(Regex
                    .Match(link, @"(?<height>\d+)[pP]?_(?<tbr>\d+)[kK]").Groups[@"height"]
                    .Value);
            }
            return height;
        }

        private QualityInfo CreateQualityInfo(string link, FormatType formatType, int height)
        {
            return new QualityInfo(link)
            {
                m_formatType = formatType,
                m_audio = new FormatCodecAudioAdapter()
                {
                    CodecID = CodecID.AAC,
                    Channels = 2,
                    SampleRate = 44100,
                    Bitrate = 140000
                },
                m_video = new FormatCodecVideoAdapter()
                {
                    Width = (int)(height * 1.77777777777777777778),
                    Height = height,
                    CodecID = CodecID.avc1_64001E
                }
            };
        }

        private string ExtractFlashVars(string page)
        {
            // The greedy ".+" stops at the last "}" on the same line, because "." does not match a
            // newline.
            var mlt = Regex.Match(page, @"var flashvars\w* = (?<FlashVars>{.+})");
            if (!mlt.Success)
            {
                return "";
            }
            return mlt.Groups[@"FlashVars"].Value;
        }

        /// <summary>
        /// Any URL without ".mp4", including an HLS proxy link, is reported as FLV.
        /// </summary>
        private FormatType ExtractVideoFormatFromUrl(string url)
        {
            if (url.Contains(@".mp4"))
            {
                return FormatType.MP4;
            }
            return GetDefaultVideoFormat();
        }

        private FormatType GetDefaultVideoFormat()
        {
            return FormatType.FLV;
        }

        /// <summary>
        /// Only the first matching line is read; the statements on it are split on ';' and each
        /// name keeps the first value assigned to it.
        /// </summary>
        private static Dictionary<string, string> LoadJsVars(PageData page)
        {
            var varsRegex = new Regex(@"(var\s+(?:media|quality|qualityItems)_.+)");
            var match = varsRegex.Match(page.Data);
            var assignments = match.Success ? match.Groups[1].Value : string.Empty;
            var vars = new Dictionary<string, string>();

            string ParseJsValue(string inp)
            {
                inp = Regex.Replace(inp, @"/\*(?:(?!\*/).)*?\*/", string.Empty);
                if (inp.Contains("+"))
                {
                    // A '+' expression is resolved piece by piece: a piece that names an earlier
                    // variable takes that variable's value, and any other piece is taken as a
                    // quoted literal.
                    return inp.Split('+')
                        .Select(x => Uri.UnescapeDataString(x.Trim()).Trim('"'))
                        .ToArray()
                        .Aggregate("", (s, s1) => s + ParseJsValue(s1));
                }
                inp = inp.Trim();
                if (vars.ContainsKey(inp))
                {
                    return vars[inp];
                }
                return Uri.UnescapeDataString(inp).Trim('"');
            }

            foreach (var assignment in assignments.Split(';').Where(x => !string.IsNullOrEmpty(x)).ToArray())
            {
                var trimmed = assignment.Trim();
                if (string.IsNullOrEmpty(trimmed))
                {
                    continue;
                }
                // Only the first '=' separates the name, trimmed, from the value; any further '='
                // characters, for example in query strings, are joined back into the value.
                var parts = Regex.Replace(trimmed, @"var\s+", "").Split('=');
                parts[0] = parts[0].Trim();
                if (!vars.ContainsKey(parts[0]))
                {
                    vars.Add(parts[0], parts.Length > 2
                        ? ParseJsValue(string.Join("=", parts.Skip(1)))
                        : ParseJsValue(parts[1]));
                }
            }
            return vars;
        }

        private List<QualityModel> FindMediaList(Dictionary<string, string> jsVars)
        {
            Func<string, string> normalizeHashIfNeeded = url =>
            {
                // A '+' in the hash becomes a space when the query string is parsed, so spaces are
                // turned back into '+' and the hash is then percent-escaped in the URL.
                var hash = HttpUtility.ParseQueryString(new Uri(url).Query)["hash"];
                if (string.IsNullOrEmpty(hash))
                {
                    return url;
                }
                hash = hash.Replace(" ", "+");
                var escapedHash = Uri.EscapeDataString(hash);
                return url.Replace(hash, escapedHash);
            };
            var mediaList = new List<QualityModel>();
            foreach (var jsVar in jsVars)
            {
                if (jsVar.Key.StartsWith("qualityItems"))
                {
                    var items = JsonConvert.DeserializeObject<JArray>(jsVar.Value).ToObject<List<JObject>>()
                        .Where(x => !string.IsNullOrEmpty((string)x["url"]))
                        .Select(x => normalizeHashIfNeeded(x["url"].ToString()))
                        .Select(x => new QualityModel(x.Contains("m3u8") ? "m3u8" : ExtractVideoFormatFromUrl(x).ToString().ToLower(), x))
                        .ToList();
                    if (items.Count > 0)
                    {
                        mediaList.AddRange(items);
                    }
                }
                else if (jsVar.Key.StartsWith("media") || jsVar.Key.StartsWith("quality"))
                {
                    // Only values that look like absolute or scheme-relative URLs and also mention
                    // m3u8 are kept.
                    if (Regex.IsMatch(jsVar.Value, @"^(?:(?:https?|rt(?:m(?:pt?[es]?|fp)|sp[su]?)|mms|ftps?):)?//") &&
                        jsVar.Value.Contains("m3u8"))
                    {
                        mediaList.Add(new QualityModel("m3u8", jsVar.Value));
                    }
                }
            }
            return mediaList;
        }

        private class PornHubQualityModelConverter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var jObject = JToken.ReadFrom(reader);
                if (jObject["format"].Value<string>() == @"dash")
                {
                    return PornHubVideoInfoModel.PornHubQualityModel.NullObject;
                }
                var quality = 0;
                if (jObject["quality"].Type == JTokenType.String)
                {
                    // A quality given as a string, for example "720", is converted to an int; if
                    // the quality is neither a string nor an array paired with an integer
                    // defaultQuality, it stays 0.
                    quality = jObject["quality"].Value<int>();
                }
                else if (jObject[@"quality"].Type == JTokenType.Array &&
                         jObject["defaultQuality"].Type == JTokenType.Integer)
                {
                    quality = jObject["defaultQuality"].Value<int>();
                }
                return new PornHubVideoInfoModel.PornHubQualityModel
                {
                    Quality = quality,
                    Url = jObject["videoUrl"].Value<string>()
                };
            }

            public override bool CanConvert(Type objectType)
            {
                // Returning false here has no effect on the attribute-based use on
                // PornHubQualityModel, because the converter attribute is applied anyway.
                return false;
            }
        }

        private class PornHubVideoInfoModel
        {
            [JsonProperty(@"video_duration")]
            public long Duration { get; set; }

            [JsonProperty(@"isHD")]
            public bool IsHd { get; set; }

            [JsonProperty(@"video_title")]
            public string Title { get; set; }

            [JsonProperty(@"image_url")]
            public string ImageUrl { get; set; }

            [JsonProperty(@"mediaDefinitions")]
            public List<PornHubQualityModel> Qualities { get; set; }

            [JsonConverter(typeof(PornHubQualityModelConverter))]
            internal class PornHubQualityModel
            {
                public int Quality { get; set; }
                public string Url { get; set; }

                public static PornHubQualityModel NullObject = new PornHubQualityModel
                {
                    Quality = 0,
                    Url = string.Empty
                };
            }
        }

        private class QualityModel
        {
            public QualityModel(string type, string url)
            {
                Type = type;
                Url = url;
            }

            public string Url { get; }

            public string Type { get; }
        }
    }
}
