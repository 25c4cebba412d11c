namespace SupportedSite.YoutubeParsers
{
    /// <summary>
    /// Holds the URL, page, player config, response JSON and error message captured from one failed
    /// parse.
    /// </summary>
    public class ParsingFail
    {
        public string PageUrl { get; set; }
        public string PageContent { get; set; }
        public string YtPlayerConfig { get; set; }
        public string PlayerResponseJson { get; set; }
        public string ExceptionMessage { get; set; }
    }
}
