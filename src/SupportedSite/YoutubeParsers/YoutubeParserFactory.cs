using ValriNo;
using PageData = ValriNo.AbstractSite.PageData;
using ValriNo.SupportedSite;

namespace SupportedSite.YoutubeParsers
{
    public class YoutubeParserFactory
    {
        private readonly IHttpOperations _operations;

        public YoutubeParserFactory(IHttpOperations operations)
        {
            _operations = operations;
        }

        /// <summary>
        /// Returns null when the page is not recognised, so callers must check the result before
        /// using it.
        /// </summary>
        public ISiteParser Create(PageData page)
        {
            return YoutubeSingleVideoParser.CanParse(page) ? new YoutubeSingleVideoParser(_operations) : default(ISiteParser);
        }
    }
}
