using System;
using System.Collections.Generic;
using System.Linq;
using ValriNoSDK;
using GlobalSettings;
using SupportedSite.SitesCommon;

namespace SupportedSite.YoutubeParsers
{
    /// <summary>
    /// Runs each parser in turn on the same page until one returns a SingleVideoInfo with at least
    /// one link.
    /// </summary>
    public class HybridSingleVideoYoutubeParser : ISiteParser
    {
        private readonly List<ISiteParser> _youTubeParsers = new List<ISiteParser>();

        public HybridSingleVideoYoutubeParser(ISiteParser youtubeSingleVideoParserFromPlayerResponse,
            ISiteParser ultimateYoutubeParser)
        {
            // The order of the list sets the priority: ultimateYoutubeParser is tried first, and
            // the player-response parser only after it fails.
            _youTubeParsers.Add(ultimateYoutubeParser);
            _youTubeParsers.Add(youtubeSingleVideoParserFromPlayerResponse);
        }

        public event Action<string> ParserFail;
        public event Action ParseFailed;
        public event Action ParseSucceeded;

        public ValriNoSDK.AbstractInfo Parse(ValriNo.AbstractSite.PageData page)
        {
            // Short links are resolved before the page is loaded, so that the fetched page and the
            // URL seen by the parsers match.
            UpdateUrl(ref page);
            LoadPageData(ref page);
            foreach (var parser in _youTubeParsers)
            {
                try
                {
                    if (parser.Parse(page) is SingleVideoInfo data)
                    {
                        if (data.VideoLink.Any())
                        {
                            RaiseParseSuccess();
                            return data;
                        }

                        RaiseParserFail(parser);
                    }
                    else
                    {
                        RaiseParserFail(parser);
                    }
                }
                catch
                {
                    RaiseParserFail(parser);
                }
            }

            RaiseParseFailed();
            // When all parsers fail, an empty SingleVideoInfo is returned rather than null.
            return new SingleVideoInfo();
        }

        public ValriNoSDK.AbstractInfo Parse(ValriNo.AbstractSite.PageData page,
            ITimestampDependedSignatureDecipher signatureDecipher)
        {
            return Parse(page);
        }

        private void LoadPageData(ref ValriNo.AbstractSite.PageData page)
        {
            if (string.IsNullOrEmpty(page.Data))
            {
                page.Data = ValriNo.HTTPOperations.Instance.RequestSource(page.Url);
            }
        }

        private void UpdateUrl(ref ValriNo.AbstractSite.PageData page)
        {
            // Only the http scheme of youtu.be is matched, so https short links are left as they
            // are.
            if (page.Url.Contains(@"http://youtu.be"))
            {
                var request = HttpGen.Instance().CreateRequest(page.Url, true);
                using (var response = HttpGen.Instance().GetResponse(request))
                {
                    page.Url = response.ResponseUri.ToString();
                }
            }
        }

        private void RaiseParserFail(ISiteParser parser)
        {
            ParserFail?.Invoke(parser.GetType().Name);
        }

        private void RaiseParseSuccess()
        {
            ParseSucceeded?.Invoke();
        }

        private void RaiseParseFailed()
        {
            ParseFailed?.Invoke();
        }
    }
}
