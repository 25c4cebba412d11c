/*
 * Pairs a parsed media playlist with the URL it was downloaded from; both are set only by the
 * constructor.
 */
namespace SupportedSite.TwitchTools {
    public class TwitchDownloadInfo {
        public TwitchDownloadInfo(M3U8Content m3u8Content, string videoDownloadEndpointUrl) {
            this.M3U8Content = m3u8Content;
            VideoDownloadEndpointUrl = videoDownloadEndpointUrl;
        }

        public M3U8Content M3U8Content { get; private set; }
        public string VideoDownloadEndpointUrl { get; private set; }
    }
}
