/*
 * Turns a Twitch video page URL into download data in three network steps. The constructor pulls
 * the numeric VOD id from the URL and fetches an access token and signature for it.
 * ExtractQualities uses those to fetch the master playlist and returns its quality-to-URL map.
 * GetTwitchDownloadInfoByQuality then takes that map and one key, downloads that quality's
 * playlist and parses it. Every request goes through DownloadString with a Client-ID header.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace SupportedSite.TwitchTools {
    public class TwitchDownloadInfoRetriever {
        private readonly string _vodId;
        private readonly AuthorizationInfo _authorizationInfo;

        private readonly M3U8Parser _m3U8Parser = new M3U8Parser();

        /// <summary>
        /// Makes a blocking HTTP request. If the URL has no slash followed by digits, the id is
        /// empty, GetAuthorizationInfo returns null and this throws.
        /// </summary>
        public TwitchDownloadInfoRetriever(string videoPageUrl) {
            _vodId = ExtractVodId(videoPageUrl);
            _authorizationInfo = GetAuthorizationInfo(_vodId);

            if (_authorizationInfo == null) {
                throw new System.Exception("GetAuthorizationInfo is null");
            }
        }

        public TwitchDownloadInfo GetTwitchDownloadInfoByQuality(Dictionary<TwitchQualityInfo, string> qualities, TwitchQualityInfo quality) {
            // Throws KeyNotFoundException when the quality is not in the map, so pass the map
            // returned by ExtractQualities.
            var downloadEndpointUrl = qualities[quality];
            var downloadEndpointBody = DownloadString(downloadEndpointUrl);
            
            return new TwitchDownloadInfo(_m3U8Parser.Parse(downloadEndpointBody, null), downloadEndpointUrl);
        }

        public Dictionary<TwitchQualityInfo, string> ExtractQualities() {
            var qualities = GetM3U8PlayListOfPlaylists(_vodId, _authorizationInfo);
            return _m3U8Parser.Parse(qualities, null).Qualities;
        }

        private string GetM3U8PlayListOfPlaylists(string vodId, AuthorizationInfo authorizationInfo) {
            // nauth and nauthsig carry the token and signature from the access-token call; a null
            // value becomes an empty query parameter.
            var url = $"https://usher.ttvnw.net/vod/{vodId}.m3u8?nauth={authorizationInfo.Token}&nauthsig={authorizationInfo.Sig}&allow_source=true&allow_spectre=true";

            return DownloadString(url);
        }

        private string ExtractVodId(string url) {
            var match = Regex.Match(url, @"\/(\d+)($)?");
            if (match.Groups.Count < 1) {
                throw new System.Exception("VOD ID not found");
            }

            return match.Groups[1].Value;
        }

        private AuthorizationInfo GetAuthorizationInfo(string vodId) {
            if (string.IsNullOrEmpty(vodId)) {
                return null;
            }

            var url = $"https://api.twitch.tv/api/vods/{vodId}/access_token?adblock=false&need_https=false&platform=web&player_type=site";
            dynamic result = JsonConvert.DeserializeObject(DownloadString(url));
            string sig = result.sig;
            string token = result.token;

            var authorizationInfo = new AuthorizationInfo() { Sig = sig, Token = token };

            return authorizationInfo;
        }

        private string DownloadString(string url) {
            // A new WebClient is made for each request and disposed once the body is read; network
            // and HTTP errors surface as WebException.
            using (System.Net.WebClient client = new System.Net.WebClient()) {
                client.Headers.Add("Client-ID", "YOUR_CLIENT_ID");
                return client.DownloadString(new System.Uri(url));
            }
        }
    }
}
