namespace ValriNoSDK
{
    public enum SiteID
    {
        DailyMotion,
        MegaVideo,
        NicoVideo,
        Vimeo,
        O_VKONTAKTE,
        xVideos,
        PornHub,
        YouTube,
        /// <summary>
        /// The list parsers' name for the same site.
        /// </summary>
        YoutubeCom = YouTube
    }

    public enum FormatType
    {
        Unkown,
        NormalQuality,
        HighQuality,
        VideoMuxed,
        VideoUnmuxed,
        MP4,
        Mp4 = MP4,
        FLV,
        WebM,
        M4A,
        _3GP,
        WebM3D,
        F4V,
        VP9
    }

    public enum CodecID
    {
        AAC,
        H264,
        avc1_64001E
    }

    public enum QualityType
    {
        HQ = 1
    }

    /// <summary>
    /// Codes a handler returns from ISite.Parse; NoError is 0.
    /// </summary>
    public enum ErrorCode : uint
    {
        NoError = 0,
        FileWasDeleted = 2
    }

    /// <summary>
    /// Codes carried by a ParserException.
    /// </summary>
    public enum Error : uint
    {
        ParsingErr = 1
    }
}
