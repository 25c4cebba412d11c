namespace ValriNo.SupportedSite.YouTube
{
    /// <summary>
    /// What went wrong while a YouTube page was read.
    /// </summary>
    public enum YoutubeIssueTypes
    {
        DecipherExtractionError,
        AdaptiveFmtMapExtractingError
    }
}
