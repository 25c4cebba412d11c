/*
 * Enumerates two Twitch video kinds, Full and Clip.
 */
namespace SupportedSite.TwitchTools
{
    public enum TwitchVideoType
    {
        Full,
        Clip
    }
}
