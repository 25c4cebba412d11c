namespace SupportedSite.YoutubeParsers.Models
{
    /// <summary>
    /// One stream of a track, by its address.
    /// </summary>
    public class YoutubeTrackEntity
    {
        public string Url { get; set; }
    }
}
