namespace SupportedSite.YoutubeParsers
{
    #region

    using ValriNo;

    #endregion

    /// <summary>
    /// Part of "YoutubeParsers" namespace, that consists classes, that implements youtube parser functions.<br/> <b>Ultimate parser</b>. To use in all youtube drsscribed pages.
    /// </summary>
    public class YoutubeUltimatePlaylistParser: YoutubeContentListPageParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="YoutubeUltimatePlaylistParser"/> class.
        /// </summary>
        /// <param name="operations">definitely, IHTTPOperations, used in the process of parsing</param>
        public YoutubeUltimatePlaylistParser(IHttpOperations operations)
            : base(
                operations,
                "//tr[contains(@class,'pl-video')]//td[contains(@class,'pl-video-title')]//a[contains(@href,'/watch?v=')]")
        {
        }
    }
}
