/*
 * Turns a YouTube page into a SingleVideoInfo. Parse makes sure the page HTML is loaded, swapping
 * in the embed page when an age-gate marker is present. It then expands youtu.be short links,
 * builds a signature decipher from the page's player script and runs a hybrid parser assembled
 * from several strategies. The returned qualities are deduplicated by itag, filtered, and split
 * into video and audio lists. Each kept video quality receives every audio entry, and the
 * highest-bitrate audio becomes the standalone audio link. Outcomes are reported through the
 * events, and failures yield an empty SingleVideoInfo instead of an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ValriNo;
using PageData = ValriNo.AbstractSite.PageData;
using ValriNo.Settings;
using ValriNoSDK;
using GlobalSettings;
using SupportedSite.SitesCommon;
using YoutubeContentsExtractor;
using YoutubeContentsExtractor.Decipher;
using YoutubeContentsExtractor.Interfaces;
using YoutubeContentsExtractor.Model;
using YoutubeContentsExtractor.Parsers;
using FormatType = ValriNoSDK.FormatType;

namespace SupportedSite.YoutubeParsers
{
    public class ExternalYouTubeParser : ISiteParser
    {
        /// <summary>
        /// Used only when building the hybrid parser, which reports parsing issues through it.
        /// </summary>
        private readonly IParsingIssuesAnalyticsSender _analyticsSender;

        /// <summary>
        /// Raised only from the catch block in Parse and always followed by ParseFailed, so
        /// ParseFailed covers both empty results and exceptions.
        /// </summary>
        public event Action<Exception> ErrorOccured;
        public event Action ParseFailed;
        public event Action ParseSucceeded;

        public ExternalYouTubeParser(IParsingIssuesAnalyticsSender analyticsSender)
        {
            _analyticsSender = analyticsSender;
        }

        public AbstractInfo Parse(PageData page)
        {
            try
            {
                // Page data is loaded before the short link is expanded, and the video id regex
                // below runs on the expanded URL.
                LoadPageData(ref page);
                UpdateUrl(ref page);

                // If the URL does not match, Groups[1].Value is an empty string rather than null,
                // so an empty id reaches the parser.
                var video_id = YoutubeRegexes.Is.SingleVideo.Match(page.Url).Groups[1].Value;
                var decipher = GetDecipherForPage(page);
                var info = BuildParser().Parse(video_id, decipher);

                // Null info or zero qualities count as failure and return an empty info object
                // rather than null.
                if (info is null || !info.Qualities.Any())
                {
                    ParseFailed?.Invoke();
                    return new SingleVideoInfo();
                }

                var newInfo = FillSingleVideoInfo(info);
                var videoEntries = new List<IQualityInfo>();
                var audioEntries = new List<IQualityInfo>();

                // Itags are deduplicated before the format filter, so only the first entry for a
                // given itag is ever considered.
                var uniqueQualities = new HashSet<int>();
                var obsoleteItags = new[] {278, 313, 302, 303};

                foreach (var quality in info.Qualities)
                {
                    if (!uniqueQualities.Add(quality.Itag))
                        continue;

                    if (quality.FileFormat == YoutubeContentsExtractor.Model.FormatType.Unknown ||
                        quality.FileFormat == YoutubeContentsExtractor.Model.FormatType.Mhtml ||
                        obsoleteItags.Contains(quality.Itag))
                        continue;

                    // Muxed entries go into both lists, so a combined stream can serve as a video
                    // link and as an audio candidate.
                    switch (quality.Type)
                    {
                        case ContentType.Unknown:
                            // do nothing
                            break;
                        case ContentType.Audio:
                            audioEntries.Add(quality);
                            break;
                        case ContentType.Video:
                            videoEntries.Add(quality);
                            break;
                        case ContentType.MultiplyVideoAndAudio:
                            videoEntries.Add(quality);
                            audioEntries.Add(quality);
                            break;
                        default:
                            // Any other ContentType throws, which the catch below turns into
                            // ErrorOccured plus ParseFailed.
                            throw new ArgumentOutOfRangeException();
                    }
                }

                foreach (var quality in videoEntries)
                {
                    var videoQualityInfo = new YouTubeQualityInfo(quality.DirectLink.ToString())
                    {
                        m_formatType = ToFormatType(quality.FileFormat),
                        m_size = quality.Size,
                        m_qualityID = quality.Itag
                    };
                    YoutubeQualityAssigner.Assign(videoQualityInfo);

                    // F4V entries are dropped after assignment, so they get no audio links and are
                    // not added to the result.
                    if (videoQualityInfo.m_formatType == FormatType.F4V)
                        continue;

                    // Every audio entry is attached to every kept video quality; for example, 3
                    // video and 2 audio entries give 6 attached audio links.
                    FillAudioInfo(audioEntries, videoQualityInfo);
                    newInfo.AddVideoLinkInfo(videoQualityInfo);
                }

                // Picks the first entry whose bitrate equals the list maximum, so ties go to the
                // earliest entry. On an empty list the predicate never runs, so Max is not called
                // and the result is null.
                var audioInfo = audioEntries.FirstOrDefault(x => x.AudioBitrate == audioEntries.Max(b => b.AudioBitrate));

                if (audioInfo != null)
                {
                    // The standalone audio link is a plain QualityInfo and does not go through
                    // YoutubeQualityAssigner.
                    var quality = new QualityInfo(audioInfo.DirectLink.ToString())
                    {
                        m_formatType = ToFormatType(audioInfo.FileFormat),
                        m_size = audioInfo.Size,
                        m_qualityID = audioInfo.Itag
                    };

                    newInfo.AudioLink = quality;
                }

                ParseSucceeded?.Invoke();
                return newInfo;
            }
            catch (Exception exc)
            {
                ErrorOccured?.Invoke(exc);
                ParseFailed?.Invoke();
            }

            // Reached only after an exception has been caught and reported.
            return new SingleVideoInfo();
        }

        public AbstractInfo Parse(PageData page, ITimestampDependedSignatureDecipher signatureDecipher)
        {
            return Parse(page);
        }

        /// <summary>
        /// A fresh parser is built on every call, combining video-info, JSON and player-config
        /// strategies.
        /// </summary>
        private HybridSingleVideoYTParser BuildParser()
        {
            var parser =
                new HybridSingleVideoYTParser.HybridSingleVideoYTParserBuilder().WithParsingIssuesAnalyticsSender(
                        _analyticsSender)
                    .WithVideoInfoBasedParser()
                    .WithJsonBasedParser().WithYtPlayerConfigBasedParser().Build();

            return parser;
        }

        /// <summary>
        /// Downloads the page only when Data is null or empty. If the HTML contains the age-gate
        /// marker, the data is replaced with the embed page for the same video id.
        /// </summary>
        private void LoadPageData(ref PageData page)
        {
            if (string.IsNullOrEmpty(page.Data))
            {
                page.Data = HTTPOperations.Instance.RequestSource(page.Url);
            }

            if (page.Data.Contains("player-age-gate-content"))
            {
                var video_id = YoutubeRegexes.Is.SingleVideo.Match(page.Url).Groups[1].Value;
                page.Data = HTTPOperations.Instance.RequestSource($"http://www.youtube.com/embed/{video_id}");
            }
        }

        private void UpdateUrl(ref PageData page)
        {
            if (!page.Url.Contains("http://youtu.be"))
                return;

            var request = HttpGen.Instance().CreateRequest(page.Url);

            using (var response = HttpGen.Instance().GetResponse(request))
                page.Url = response.ResponseUri.ToString();
        }

        /// <summary>
        /// Reads the timestamp and player script URL from the page HTML, downloads the script and
        /// builds a decipher from both. Any failure along that chain falls back to the shared
        /// singleton instance.
        /// </summary>
        private ISignatureDecipher GetDecipherForPage(PageData page)
        {
            try
            {
                var timestamp = DecipherExtractor.ExctractTimestamp(page.Data);
                var baseUrl = DecipherExtractor.ExtractBaseJsPlayerUrl(page.Data);

                var jsLoadedScript = HTTPOperations.Instance.RequestSource(baseUrl);

                var script = DecipherExtractor.ExtractScript(jsLoadedScript);
                return new UltimateDecipherMultiplySignature(timestamp, script);
            }
            catch
            {
                return Singleton<UltimateDecipherMultiplySignature>.Instance;
            }
        }

        /// <summary>
        /// Both unknown variants map to Unkown, and Mhtml maps to F4V. Values outside the listed
        /// cases throw.
        /// </summary>
        private FormatType ToFormatType(YoutubeContentsExtractor.Model.FormatType type)
        {
            switch (type)
            {
                case YoutubeContentsExtractor.Model.FormatType.Unknown:
                    return FormatType.Unkown;
                case YoutubeContentsExtractor.Model.FormatType.Mp4:
                    return FormatType.MP4;
                case YoutubeContentsExtractor.Model.FormatType.WebM:
                    return FormatType.WebM;
                case YoutubeContentsExtractor.Model.FormatType.M4A:
                    return FormatType.M4A;
                case YoutubeContentsExtractor.Model.FormatType._3GP:
                    return FormatType._3GP;
                case YoutubeContentsExtractor.Model.FormatType.Flv:
                    return FormatType.FLV;
                case YoutubeContentsExtractor.Model.FormatType.WebM3D:
                    return FormatType.WebM3D;
                case YoutubeContentsExtractor.Model.FormatType.Mhtml:
                    return FormatType.F4V;
                case YoutubeContentsExtractor.Model.FormatType.Unknown2:
                    return FormatType.Unkown;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Convert.ToInt64 rounds the seconds to the nearest whole number, with halves going to
        /// even: 90.5 becomes 90 and 91.5 becomes 92. A missing thumbnail gives an empty string,
        /// and missing keywords give an empty list. Otherwise the keywords are copied into a new
        /// list.
        /// </summary>
        private SingleVideoInfo FillSingleVideoInfo(ISingleVideoInfo info)
        {
            return new SingleVideoInfo
            {
                m_duration = Convert.ToInt64(info.Duration.TotalSeconds),
                m_url = info.SourcePage.ToString(),
                m_title = info.Title,
                m_thumbnail = info.ThumbnailUrls?.Default == null ? string.Empty : info.ThumbnailUrls.Default.ToString(),
                m_videoID = info.VideoId,
                m_siteID = SiteID.YouTube,
                SourcePage = info.SourcePage.ToString(),
                Keywords = info.Keywords == null ? new List<string>() : new List<string>(info.Keywords),
                IsCopyrightVideo = info.HasGcrStatus
            };
        }

        /// <summary>
        /// Each audio entry becomes a QualityInfo carrying only its link and itag, and the assigner
        /// fills in the rest.
        /// </summary>
        private void FillAudioInfo(IEnumerable<IQualityInfo> audioEntries, YouTubeQualityInfo youTubeQualityInfo)
        {
            foreach (var audioEntry in audioEntries)
            {
                var audioInfo = new QualityInfo(audioEntry.DirectLink.ToString())
                {
                    m_qualityID = audioEntry.Itag
                };
                YoutubeQualityAssigner.Assign(audioInfo);
                youTubeQualityInfo.AddAudioLinkInfo(audioInfo);
            }
        }
    }
}
