/*
 * Names the client profiles a YouTube client can pose as; most form groups of base, embedded,
 * music and creator variants per platform.
 */
namespace SupportedSite.YoutubeParsers
{
    /// <summary>
    /// The client profiles of InnerYoutubeClients.
    /// </summary>
    public enum YoutubeClientType
    {
        web,
        web_embedded,
        web_music,
        web_creator,
        android,
        android_embedded,
        android_music,
        android_creator,
        ios,
        ios_embedded,
        ios_music,
        ios_creator,
        mweb,
        media_connect_frontend,
        tv_embedded
    }
}
