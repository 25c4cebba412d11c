// Stand-in for the outside YouTube extraction library (YoutubeContentsExtractor): its model types.
using System;
using System.Collections.Generic;

using YoutubeContentsExtractor.Interfaces;

namespace YoutubeContentsExtractor.Model
{
    public enum ContentType
    {
        Unknown,
        Audio,
        Video,
        MultiplyVideoAndAudio
    }

    public enum FormatType
    {
        Unknown,
        Mp4,
        WebM,
        M4A,
        _3GP,
        Flv,
        WebM3D,
        Mhtml,
        Unknown2
    }

    public class ThumbnailSet
    {
        public Uri Default { get; set; }
    }

    public class VideoData : ISingleVideoInfo
    {
        public string VideoId { get; set; }
        public string Title { get; set; }
        public TimeSpan Duration { get; set; }
        public Uri SourcePage { get; set; }
        public ThumbnailSet ThumbnailUrls { get; set; }
        public IEnumerable<string> Keywords { get; set; }
        public bool HasGcrStatus { get; set; }
        public IEnumerable<IQualityInfo> Qualities { get; set; }
    }

    public class StreamData : IQualityInfo
    {
        public int Itag { get; set; }
        public FormatType FileFormat { get; set; }
        public ContentType Type { get; set; }
        public Uri DirectLink { get; set; }
        public long Size { get; set; }
        public int AudioBitrate { get; set; }
    }
}
