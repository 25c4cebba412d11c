/*
 * Lists the labels that GetVideoQualityEntity maps VIDEO attribute values to, with Unknown for
 * anything it does not match. Members take implicit values in declaration order, so inserting one
 * renumbers all members after it.
 */
namespace SupportedSite.TwitchTools
{
    public enum VideoQuality
    {
        Chunked,
        High,
        Medium,
        Low,
        Mobile,
        p720,
        p1080,
        p480,
        Unknown,
        p360,
        p240,
        p144,
        p1080p60,
        p1080p30,
        p720p60,
        p720p30,
        p480p60,
        p480p30,
        p360p60,
        p360p30,
        p240p60,
        p240p30,
        p144p60,
        p144p30,
        p540p30,
        p540p60
    }
}
