using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace SupportedSite.TwitchTools {
    /// <summary>
    /// Serves each registered downloader at a local numbered path and streams its output to the
    /// requesting client.
    /// </summary>
    public class TwitchHttpProxy {
        private readonly HttpListener _listener;
        private int _currentProxyPathId;
        private const string ProxyUrlTemplate = "http://localhost:{0}/";
        private readonly string _proxyUrl;

        private readonly Dictionary<string, TwitchDownloader> _proxyLinksToDownloaderMap =
            new Dictionary<string, TwitchDownloader>();

        public TwitchHttpProxy() {
            _listener = new HttpListener();
            _proxyUrl = string.Format(ProxyUrlTemplate, GetFreePort());
            _listener.Prefixes.Add(_proxyUrl);
            // The port is taken as soon as it is chosen, so the next proxy made finds it in use.
            _listener.Start();
        }

        /// <summary>
        /// Blocks forever accepting requests; each one is handled on its own task.
        /// </summary>
        public void StartListener() {
            while (true) {
                var context = _listener.GetContext();
                System.Threading.Tasks.Task.Factory.StartNew(() => {
                    _proxyLinksToDownloaderMap[context.Request.Url.Segments[1]]
                        .StartDownload(context.Response.OutputStream);
                    context.Response.OutputStream.Flush();
                    context.Response.OutputStream.Close();
                    context.Response.Close();
                });
            }
        }

        /// <summary>
        /// Ids count up from zero and are never reused, so each link maps to exactly one
        /// downloader. The lock lets several threads make links at once.
        /// </summary>
        public string CreateDownloadLink(TwitchDownloader twitchDownloader) {
            lock (_proxyLinksToDownloaderMap) {
                _proxyLinksToDownloaderMap.Add((_currentProxyPathId).ToString(), twitchDownloader);

                var downloadPath = _proxyUrl + (_currentProxyPathId);
                _currentProxyPathId++;
                return downloadPath;
            }
        }

        /// <summary>
        /// A port counts as free only when no active connection or listener uses it locally.
        /// </summary>
        private bool IsPortAvailable(ushort port) {
            var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            var tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();
            var tcpListenerInfoArray = ipGlobalProperties.GetActiveTcpListeners();

            return tcpConnInfoArray.All(tcpi => tcpi.LocalEndPoint.Port != port) &&
                   tcpListenerInfoArray.All(l => l.Port != port);
        }

        /// <summary>
        /// Scans ports 48654 to 48998 and takes the first free one; none free throws.
        /// </summary>
        private int GetFreePort() {
            for (ushort i = 48654; i < 48999; i++) {
                if (IsPortAvailable(i)) {
                    return i;
                }
            }

            throw new Exception("There is no available port in range");
        }
    }
}
