// Stand-in for the outside YouTube extraction library (YoutubeContentsExtractor): its single-video
// parser. It reads the player response JSON of the watch page (ytInitialPlayerResponse): the
// video's details, and its formats and adaptive formats, a ciphered address's "s" deciphered with
// the decipher it is given.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SupportedSite.SitesCommon;
using SupportedSite.YoutubeParsers.Models;
using YoutubeContentsExtractor.Interfaces;
using YoutubeContentsExtractor.Model;

namespace YoutubeContentsExtractor.Parsers
{
    public class HybridSingleVideoYTParser
    {
        private static readonly HttpClient m_client = new HttpClient();

        /// <summary>
        /// Null when the page holds no player response.
        /// </summary>
        public ISingleVideoInfo Parse(string videoId, ISignatureDecipher decipher)
        {
            Uri page = new Uri("https://www.youtube.com/watch?v=" + videoId);
            string html = m_client.GetStringAsync(page).Result;
            int start = html.IndexOf("ytInitialPlayerResponse", StringComparison.Ordinal);
            if (start < 0)
            {
                return null;
            }
            JToken response = JToken.ReadFrom(new JsonTextReader(new StringReader(html.Substring(html.IndexOf('{', start)))));
            JToken details = response["videoDetails"];

            List<IQualityInfo> qualities = new List<IQualityInfo>();
            AddStreams(qualities, response["streamingData"]?["formats"], true, decipher);
            AddStreams(qualities, response["streamingData"]?["adaptiveFormats"], false, decipher);

            return new VideoData
            {
                VideoId = (string)details["videoId"],
                Title = (string)details["title"],
                Duration = TimeSpan.FromSeconds((long)details["lengthSeconds"]),
                SourcePage = page,
                ThumbnailUrls = new ThumbnailSet { Default = new Uri((string)details["thumbnail"]["thumbnails"][0]["url"]) },
                Keywords = details["keywords"]?.ToObject<List<string>>(),
                HasGcrStatus = qualities.Any(q => q.DirectLink.ContainsGetParameter("gcr")),
                Qualities = qualities
            };
        }

        private static void AddStreams(List<IQualityInfo> qualities, JToken formats, bool muxed, ISignatureDecipher decipher)
        {
            foreach (JToken format in formats ?? new JArray())
            {
                string url = (string)format["url"];
                if (url == null)
                {
                    NameValueCollection cipher = HttpUtility.ParseQueryString((string)(format["signatureCipher"] ?? format["cipher"]));
                    url = cipher["url"] + "&" + (cipher["sp"] ?? "signature") + "=" + Uri.EscapeDataString(decipher.Decipher(cipher["s"]));
                }
                string mimeType = ((string)format["mimeType"]).Split(';')[0];
                ContentType type = muxed ? ContentType.MultiplyVideoAndAudio
                    : mimeType.StartsWith("audio/") ? ContentType.Audio
                    : mimeType.StartsWith("video/") ? ContentType.Video : ContentType.Unknown;
                qualities.Add(new StreamData
                {
                    Itag = (int)format["itag"],
                    FileFormat = ToFormatType(mimeType),
                    Type = type,
                    DirectLink = new Uri(url),
                    Size = (long?)format["contentLength"] ?? 0,
                    AudioBitrate = type == ContentType.Audio ? (int?)format["bitrate"] ?? 0 : 0
                });
            }
        }

        private static FormatType ToFormatType(string mimeType)
        {
            switch (mimeType)
            {
                case "video/mp4":
                    return FormatType.Mp4;
                case "audio/mp4":
                    return FormatType.M4A;
                case "video/webm":
                case "audio/webm":
                    return FormatType.WebM;
                case "video/3gpp":
                    return FormatType._3GP;
                case "video/x-flv":
                    return FormatType.Flv;
                default:
                    return FormatType.Unknown;
            }
        }

        /// <summary>
        /// This stand-in reads a page one way only, so the builder's choices change nothing.
        /// </summary>
        public class HybridSingleVideoYTParserBuilder
        {
            public HybridSingleVideoYTParserBuilder WithParsingIssuesAnalyticsSender(IParsingIssuesAnalyticsSender sender)
            {
                return this;
            }

            public HybridSingleVideoYTParserBuilder WithVideoInfoBasedParser()
            {
                return this;
            }

            public HybridSingleVideoYTParserBuilder WithJsonBasedParser()
            {
                return this;
            }

            public HybridSingleVideoYTParserBuilder WithYtPlayerConfigBasedParser()
            {
                return this;
            }

            public HybridSingleVideoYTParser Build()
            {
                return new HybridSingleVideoYTParser();
            }
        }
    }
}
