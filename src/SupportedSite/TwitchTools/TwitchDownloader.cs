/*
 * Writes the segments of a parsed media playlist to a stream, one after another in playlist order.
 * Each chunk name is resolved against the directory of the playlist URL, fetched whole with a new
 * WebClient, written and flushed before the next fetch.
 */
using System;
using System.IO;
using System.Net;

namespace SupportedSite.TwitchTools
{
    public class TwitchDownloader
    {
        private readonly TwitchDownloadInfo _twitchDownloadInfo;

        public TwitchDownloader(TwitchDownloadInfo twitchDownloadInfo)
        {
            this._twitchDownloadInfo = twitchDownloadInfo;
        }

        public void StartDownload(Stream outputStream)
        {
            this.Download(this._twitchDownloadInfo.M3U8Content, this._twitchDownloadInfo.VideoDownloadEndpointUrl, outputStream);
        }

        private void Download(M3U8Content content, string url, Stream stream)
        {
            string baseUrl = url.Substring(0, url.LastIndexOf("/") + 1);
            foreach (var chunk in content.Chunks) {
                byte[] data = this.DownloadBytes(baseUrl + chunk);

                try {
                    stream.Write(data, 0, data.Length);
                } catch (Exception) {
                    return;
                }

                stream.Flush();
            }
        }

        private byte[] DownloadBytes(string url)
        {
            using (var client = new WebClient()) {
                client.Headers.Add("Client-ID", "YOUR_TWITCH_CLIENT_ID");
                return client.DownloadData(url);
            }
        }
    }
}
