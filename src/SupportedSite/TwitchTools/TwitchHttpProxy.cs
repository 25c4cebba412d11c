using System;
using System.Collections.Concurrent;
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

        private readonly ConcurrentDictionary<string, TwitchDownloader> _proxyLinksToDownloaderMap =
            new ConcurrentDictionary<string, TwitchDownloader>();

        public TwitchHttpProxy() {
            _listener = new HttpListener();
            _proxyUrl = string.Format(ProxyUrlTemplate, GetFreePort());
            _listener.Prefixes.Add(_proxyUrl);
            // The port is taken as soon as it is chosen, so the next proxy made finds it in use.
            _listener.Start();
        }

        /// <summary>
        /// Blocks forever accepting requests; each one is handled on its own task. The response is
        /// always closed: a path that is no link answers 404, and a segment that cannot be fetched
        /// answers 502 if nothing was sent yet.
        /// </summary>
        public void StartListener() {
            while (true) {
                var context = _listener.GetContext();
                System.Threading.Tasks.Task.Factory.StartNew(() => {
                    try {
                        _proxyLinksToDownloaderMap[context.Request.Url.Segments[1]]
                            .StartDownload(context.Response.OutputStream);
                        context.Response.OutputStream.Flush();
                        context.Response.OutputStream.Close();
                    } catch (Exception e) {
                        try {
                            context.Response.StatusCode = e is WebException ? 502 : 404;
                        } catch (InvalidOperationException) {
                            // Segments were sent already; the output ends where it stopped.
                        }
                    }
                    context.Response.Close();
                });
            }
        }

        /// <summary>
        /// Ids count up from zero and are never reused, so each link maps to exactly one
        /// downloader. The lock lets several threads make links at once, and the map may be read
        /// by the listener's tasks meanwhile.
        /// </summary>
        public string CreateDownloadLink(TwitchDownloader twitchDownloader) {
            lock (_proxyLinksToDownloaderMap) {
                _proxyLinksToDownloaderMap.TryAdd(_currentProxyPathId.ToString(), twitchDownloader);

                var downloadPath = _proxyUrl + _currentProxyPathId;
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
