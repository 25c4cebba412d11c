namespace ValriNo.SupportedSite.YouTube
{
    /// <summary>
    /// One entry of a page's stream map, its values as written there.
    /// </summary>
    public class YouTubeEntry
    {
        public string Itag { get; set; }
        public string Url { get; set; }
        public string Quality { get; set; }
        public string Sig { get; set; }
        public string FallbackHost { get; set; }
        public string Type { get; set; }
    }
}
