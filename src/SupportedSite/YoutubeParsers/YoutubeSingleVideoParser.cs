using ValriNo;
using PageData = ValriNo.AbstractSite.PageData;

namespace SupportedSite.YoutubeParsers
{
    /// <summary>
    /// The single-video parser: ExternalYouTubeParser first, HtmlBasedSingleVideoYoutubeParser
    /// when that gives no links.
    /// </summary>
    public class YoutubeSingleVideoParser : HybridSingleVideoYoutubeParser
    {
        public YoutubeSingleVideoParser(IHttpOperations operations)
            : base(new HtmlBasedSingleVideoYoutubeParser(), new ExternalYouTubeParser(null))
        {
        }

        public static bool CanParse(PageData page)
        {
            return YoutubeRegexes.Is.SingleVideo.IsMatch(page.Url);
        }
    }
}
