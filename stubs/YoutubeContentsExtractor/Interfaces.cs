// Stand-in for the outside YouTube extraction library (YoutubeContentsExtractor), which is not
// available here: the types ExternalYouTubeParser calls. A plain stand-in: it reads the watch
// page's player response JSON (see Parsers.cs).
using System;
using System.Collections.Generic;

using YoutubeContentsExtractor.Model;

namespace YoutubeContentsExtractor.Interfaces
{
    /// <summary>
    /// Where the library reports parsing issues; this stand-in reports none.
    /// </summary>
    public interface IParsingIssuesAnalyticsSender
    {
    }

    public interface ISingleVideoInfo
    {
        string VideoId { get; }
        string Title { get; }
        TimeSpan Duration { get; }
        Uri SourcePage { get; }
        ThumbnailSet ThumbnailUrls { get; }
        IEnumerable<string> Keywords { get; }
        /// <summary>
        /// True when a stream's address carries a gcr (country restriction) parameter.
        /// </summary>
        bool HasGcrStatus { get; }
        IEnumerable<IQualityInfo> Qualities { get; }
    }

    public interface IQualityInfo
    {
        int Itag { get; }
        FormatType FileFormat { get; }
        ContentType Type { get; }
        Uri DirectLink { get; }
        long Size { get; }
        /// <summary>
        /// In bits per second, for an audio stream; 0 for the others.
        /// </summary>
        int AudioBitrate { get; }
    }
}
