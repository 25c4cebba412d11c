#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ValriNo;
using PageData = ValriNo.AbstractSite.PageData;
using ValriNo.Miscellaneous;
using ValriNo.SupportedSite;
using ValriNo.SupportedSite.YouTube;
using ValriNoSDK;
using NLog;
using SupportedSite.SitesCommon;

#endregion

namespace SupportedSite.YoutubeParsers
{
    /// <summary>
    /// Builds a single-video record from a page whose HTML embeds an "adaptive_fmts" map; CanParse
    /// requires that map to be present.
    /// </summary>
    internal class HtmlBasedSingleVideoYoutubeParser : ISiteParser
    {
        public bool UseLogging { get; }

        public event Action<Uri, YoutubeIssueTypes> IssueOccured;

        public string Log => _log.ToString();

        private readonly Regex _adaptiveFmtMapRegex = new Regex("\"adaptive_fmts\":\"(.*?)\"");
        private readonly Regex _titleRegex = new Regex("\"title\":\"(.*?)\"");
        private readonly Regex _thumbnailRegex = new Regex("\"thumbnailUrl\"\\s+?href=\\\"(.*?)\\\"");
        private readonly Regex _durationRegex = new Regex("\"length_seconds\":\"(.*?)\"");

        private readonly StringBuilder _log = new StringBuilder();

        /// <summary>
        /// Set on each Parse call, and null when extraction fails, so an "s" entry is never
        /// deciphered with an earlier page's code.
        /// </summary>
        private ITimestampDependedSignatureDecipher _pageRelevantDecipher;

        public HtmlBasedSingleVideoYoutubeParser(bool useLogging = false)
        {
            UseLogging = useLogging;
        }

        public bool CanParse(PageData page) {
            return _adaptiveFmtMapRegex.IsMatch(page.Data);
        }
        
        
        public AbstractInfo Parse(PageData page)
        {
            // The log is cleared on every call, so Log only ever reflects the latest parse.
            _log.Clear();
            AppendLog($"Start parsing: url: {page.Url}, content: {page.Data}");
            // A failure here is reported through IssueOccured rather than thrown, so pages whose
            // links need no deciphering can still be parsed.
            try
            {
                AppendLog($"Extracting decipher");
                _pageRelevantDecipher = GetDecipherForPage(page);
            }
            catch
            {
                _pageRelevantDecipher = null;
                if (IssueOccured != null)
                {
                    IssueOccured(new Uri(page.Url), YoutubeIssueTypes.DecipherExtractionError);
                }
            }
            SingleVideoInfo singleVideoInfo = new SingleVideoInfo();
            var videoInfo = new VideoInfo(page.Data, null, _titleRegex, _thumbnailRegex, _durationRegex);
            singleVideoInfo.m_title = videoInfo.Title;
            singleVideoInfo.m_thumbnail = videoInfo.ThumbnailUrl;
            singleVideoInfo.m_duration = videoInfo.Duration;
            singleVideoInfo.m_url = page.Url;
            // If the URL does not match the single-video pattern, Groups[1].Value is an empty
            // string, so the ID is left empty without an exception.
            singleVideoInfo.m_videoID = YoutubeRegexes.Is.SingleVideo.Match(page.Url).Groups[1].Value;
            singleVideoInfo.m_date = videoInfo.Date;
            singleVideoInfo.m_siteID = SiteID.YouTube;
            singleVideoInfo.m_verificationBadges = YoutubeParsingCommon.VerificationBadgesIsExist(page.Data);
            // Materialised once because the sequence is read both for adding links and for
            // choosing the audio link.
            var qualityInfos = GetQualityInfos(page).ToArray();
            AppendLog($"Extracted {qualityInfos.Length} QualityInfos");
            foreach (var qualityInfo in qualityInfos)
            {
                singleVideoInfo.AddVideoLinkInfo(qualityInfo);
            }
            SetAudioLink(qualityInfos, singleVideoInfo);
            foreach (var qualityInfo in singleVideoInfo.VideoLink)
            {
                AppendLog($"Extracted content link: {qualityInfo.m_url}");
            }
            return singleVideoInfo;
        }

        public AbstractInfo Parse(PageData page, ITimestampDependedSignatureDecipher signatureDecipher)
        {
            return Parse(page);
        }

        private void AppendLog(string message)
        {
            if (UseLogging)
            {
                _log.AppendLine(message);
                _log.AppendLine();
            }
        }
        /// <summary>
        /// The order matters: the timestamp and the player script URL both come from the page, and
        /// the decipher code comes from the downloaded script.
        /// </summary>
        private ITimestampDependedSignatureDecipher GetDecipherForPage(PageData page) {
            var timestamp = DecipherExtractor.ExctractTimestamp(page.Data);
            AppendLog($"Timestamp extracted: {timestamp}");
            var javascriptUrl = DecipherExtractor.ExtractBaseJsPlayerUrl(page.Data);
            AppendLog($"Javascript url extracted: {javascriptUrl}");
            var javascript = HTTPOperations.Instance.RequestSource(javascriptUrl);
            AppendLog($"Javascript downloaded: {javascript}");
            var signatureDecipherCode = DecipherExtractor.ExtractScript(javascript);
            AppendLog($"Decipher code extracted: {signatureDecipherCode}");
            return new UltimateDecipher(timestamp, signatureDecipherCode);
        }

        private IEnumerable<QualityInfo> GetQualityInfos(PageData page)
        {
            AppendLog("Extracting quality infos");
            var adaptiveFmtMap = GetPageFmtMap(page.Data, _adaptiveFmtMapRegex);
            AppendLog($"AdaptiveFmtMap extracted: {adaptiveFmtMap}");
            // An empty map is reported first and then thrown as error 70, so callers get both the
            // event and the exception.
            if (string.IsNullOrEmpty(adaptiveFmtMap))
            {
                if (IssueOccured != null)
                {
                    IssueOccured(new Uri(page.Url), YoutubeIssueTypes.AdaptiveFmtMapExtractingError);
                }
                throw new ParserException($"adaptiveFmtMap: {adaptiveFmtMap}") { Error = 70 };
            }
            // Filtering is lazy; the entries are parsed and deciphered only when the caller
            // enumerates the result.
            return from qualityInfo in ParseVideoAndAudioInfos(adaptiveFmtMap) where
                    !UnsupportedYoutubeQualities.Entries.Contains(qualityInfo.m_qualityID) &&
                    qualityInfo.m_formatType != FormatType.VP9 &&
                    qualityInfo.m_qualityID != 278 &&
                    qualityInfo.m_qualityID != 313
                    select qualityInfo;
        }

        private IEnumerable<QualityInfo> ParseVideoAndAudioInfos(string adaptiveFmtMap)
        {
            List<QualityInfo> qualityInfoList = new List<QualityInfo>();
            var youtubeEntries = GetYoutubeEntries(adaptiveFmtMap);
            AppendLog($"Extracted youtube entries: {youtubeEntries.Count}");
            // The match is on substrings, so a type such as "video/mp4" counts as video and
            // "audio/webm" counts as audio.
            var youtubeVideoEntries = from entry in youtubeEntries where entry.Type.Contains("video") select entry;
            var youtubeAudioEntries = (from entry in youtubeEntries where entry.Type.Contains("audio") select entry).ToArray();
            foreach (YouTubeEntry youtubeVideoEntry in youtubeVideoEntries)
            {
                YouTubeQualityInfo youtubeQualityInfo = new YouTubeQualityInfo(youtubeVideoEntry.Url)
                {
                    m_qualityID = Convert.ToInt32(youtubeVideoEntry.Itag),
                    m_size = 0L
                };
                YoutubeQualityAssigner.Assign(youtubeQualityInfo);
                // Every video quality gets all of the page's audio streams attached, not a paired
                // subset.
                FillAudioInfo(youtubeAudioEntries, youtubeQualityInfo);
                qualityInfoList.Add(youtubeQualityInfo);
            }
            return qualityInfoList;
        }

        private static void FillAudioInfo(IEnumerable<YouTubeEntry> audioEntries, YouTubeQualityInfo youTubeQualityInfo)
        {
            foreach (YouTubeEntry audioEntry in audioEntries)
            {
                var audioInfo = new QualityInfo(audioEntry.Url) { m_qualityID = Convert.ToInt32(audioEntry.Itag) };
                YoutubeQualityAssigner.Assign(audioInfo);
                youTubeQualityInfo.AddAudioLinkInfo(audioInfo);
            }
        }
        private List<YouTubeEntry> GetYoutubeEntries(string fmtMap)
        {
            List<YouTubeEntry> list = new List<YouTubeEntry>();
            // The codecs parameter is stripped before splitting because its quoted value can
            // contain commas, which would break the split on ','.
            string cleanedFmtMap = Regex.Replace(fmtMap, "\\+codecs=\".*?\"", "");
            List<string> entries = cleanedFmtMap.Split(',').ToList();

            foreach (string entryText in entries)
            {
                YouTubeEntry entry = new YouTubeEntry();
                var keyValues = Regex.Split(entryText, "\\\\u0026");
                // Defaults to "signature" as the query key for the signature; an "sp" pair
                // overrides this key for the current entry.
                string ciphered = "signature";
                foreach (string keyValue in keyValues)
                {
                    Regex regex = new Regex("=");
                    // Splits only at the first '=', so values that contain '=' stay intact. A pair
                    // with no '=' leaves pair[1] out of range for the recognised keys.
                    var pair = regex.Split(keyValue, 2);
                    switch (pair[0])
                    {
                        case "itag":
                            entry.Itag = pair[1];
                            break;
                        case "url":
                            entry.Url = Uri.UnescapeDataString(pair[1]);
                            break;
                        case "quality":
                            entry.Quality = pair[1];
                            break;
                        case "sig":
                            entry.Sig = pair[1];
                            break;
                        case "s":
                            // A "sig" is already plain text, but an "s" is enciphered and must
                            // pass through the page's decipher before use.
                            entry.Sig = Decode(pair);
                            break;
                        case "fallback_host":
                            entry.FallbackHost = pair[1];
                            break;
                        case "type":
                            entry.Type = Uri.UnescapeDataString(pair[1]);
                            break;
                        case "sp":
                            ciphered = pair[1];
                            break;
                    }
                }
                // The signature is appended as a query parameter, for example "&signature=ABC". If
                // the entry has no URL, the result is just that fragment, and CheckEntry still
                // accepts it.
                entry.Url += (string.IsNullOrEmpty(entry.Sig) ? "" : $"&{ciphered}=" + entry.Sig);
                if (CheckEntry(entry))
                {
                    list.Add(entry);
                }
            }
            return list;
        }

        /// <summary>
        /// Without this page's decipher an "s" cannot be read, and the parse fails.
        /// </summary>
        private string Decode(string[] keyValue)
        {
            if (_pageRelevantDecipher == null)
            {
                throw new DecipherExtractException();
            }
            return _pageRelevantDecipher.Decipher(keyValue[1]);
        }

        /// <summary>
        /// Entries without an itag, a type or a URL are dropped, because each of these is needed to
        /// build a quality.
        /// </summary>
        private static bool CheckEntry(YouTubeEntry entry) {
            return !string.IsNullOrEmpty(entry.Itag) && !string.IsNullOrEmpty(entry.Type) && !string.IsNullOrEmpty(entry.Url);
        }
        
        private static string GetPageFmtMap(string pageHtml, Regex fmtMapRegex)
        {
            if (string.IsNullOrEmpty(pageHtml))
            {
                return string.Empty;
            }
            return Uri.UnescapeDataString(fmtMapRegex.Match(pageHtml).Groups[1].ToString());
        }
        private static void SetAudioLink(QualityInfo[] qualityInfos, SingleVideoInfo youtubeTrackInfo)
        {
            // The best audio is taken from the first video quality only; this is enough because
            // every video quality carries the same audio list.
            YouTubeQualityInfo youtubeQualityInfo = qualityInfos.OfType<YouTubeQualityInfo>().FirstOrDefault();
            if (youtubeQualityInfo != null)
            {
                youtubeTrackInfo.AudioLink = youtubeQualityInfo.GetBestAudioQuality();
            }
        }
    }
}
