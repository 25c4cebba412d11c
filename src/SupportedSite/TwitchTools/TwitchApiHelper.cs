/*
 * Fetches Twitch video or clip metadata and playback URLs from the GraphQL endpoint and the video
 * page. The constructor calls GetAuthorizationInfo at once, which loads the video page to collect
 * cookies and then requests a signature and token. Those values are later added to clip quality
 * URLs and the playlist URL. Every request goes through MakeRequest, which wraps the one shared
 * CookieContainer in a new client and blocks on the reply, so cookies carry over between calls.
 * VideoType decides whether the id is treated as a full video id or a clip slug.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SupportedSite.TwitchInfoExtractor;
using SupportedSite.TwitchInfoExtractor.StructureModel.TwitchRoot;
using Common.Tools.Utils;

namespace SupportedSite.TwitchTools
{
    public class TwitchApiHelper
    {
        private readonly string _vodId;
        private readonly AuthorizationInfo _authorizationInfo;
        
        /// <summary>
        /// Only ASCII digits means Full, so "123456" is Full and "SomeClipSlug" is Clip; an empty
        /// id also matches this pattern and counts as Full.
        /// </summary>
        public TwitchVideoType VideoType => Regex.IsMatch(_vodId, "^[0-9]*$") ? TwitchVideoType.Full : 
            TwitchVideoType.Clip;

        private string _graphQlUri = "https://gql.twitch.tv/gql";
        /// <summary>
        /// Sent on every request both as a header and as a cookie for the GraphQL host.
        /// </summary>
        private string _clientId = "<twitch-client-id>";
        /// <summary>
        /// Shared by all requests so cookies set by the video page reach later calls; MakeRequest
        /// takes it by ref but never reassigns it.
        /// </summary>
        private CookieContainer _cookieContainer = new CookieContainer();

        /// <param name="vodId">If it's clip then it's slug, otherwise id</param>
        public TwitchApiHelper(string vodId)
        {
            _vodId = vodId;
            // Network calls happen here, so constructing the helper blocks until the token
            // requests finish and throws if they fail.
            _authorizationInfo = GetAuthorizationInfo();
        }

        public TwitchRootModel ExtractClipInfo()
        {
            // Three aliased thumbnailURL fields request the same image at three sizes in one
            // query.
            var query = "{ " +
                                 $"clip(slug: \"{_vodId}\") {{" +
                                 "broadcaster { displayName } " +
                                 "createdAt " +
                                 "curator { displayName id } " +
                                 "durationSeconds id " +
                                 "tiny: thumbnailURL(width: 86, height: 45) " +
                                 "small: thumbnailURL(width: 260, height: 147) " +
                                 "medium: thumbnailURL(width: 480, height: 272) " +
                                 "title " +
                                 "videoQualities { frameRate quality sourceURL } " +
                                 "viewCount " +
                                 "} " +
                                 "}";

            // The body is a plain JSON object with only a "query" key, unlike the batched
            // persisted-query bodies below.
            var stringContent = new StringContent(new JObject(
                new JProperty("query", query)).ToString());

            var req = new HttpRequestMessage(HttpMethod.Post, _graphQlUri) {Content = stringContent};
            var httpResponse = MakeRequest(req, ref _cookieContainer);
            var res = JsonConvert.DeserializeObject<TwitchRootModel>(httpResponse.Content.ReadAsStringAsync().Result);
            // Each quality URL is changed in place to carry the signature and token from the
            // constructor; only the token is encoded by HttpUtility, and the signature is appended
            // as is.
            res.DataInfo.Clip.Qualities.ForEach(x =>
            {
                x.Url += $"?sig={_authorizationInfo.Sig}&token={HttpUtility.UrlEncode(_authorizationInfo.Token)}";
            });
            return res;
        }

        public Tuple<string, string> ExtractVideoMetaInfo()
        {
            // A persisted query is named by operation and hash instead of sending query text, and
            // it is wrapped in an array as a batch of one.
            var stringContent = new StringContent(new JArray(new JObject(
                new JProperty("operationName", "VideoMetadata"),
                new JProperty("variables", new JObject(
                    new JProperty("channelLogin", ""),
                    new JProperty("videoID", _vodId.ToString()))),
                new JProperty("extensions", new JObject(
                    new JProperty("persistedQuery", new JObject(
                        new JProperty("version", 1),
                        new JProperty("sha256Hash", "49b5b8f268cdeb259d75b58dcb0c1a748e3b575003448a2333dc5cdafd49adad")))))
            )).ToString());
            
            var req = new HttpRequestMessage(HttpMethod.Post, _graphQlUri) {Content = stringContent};
            var httpResponse = MakeRequest(req, ref _cookieContainer);
            var response = httpResponse.Content.ReadAsStringAsync().Result;
            // The fields are read by regex, escapes included, and then decoded as JSON strings. If
            // there is no match, an empty string is returned, not null.
            var description = JsonConvert.DeserializeObject<string>("\"" + Regex.Match(response, "title\":\"((?:\\\\.|[^\"\\\\])+?)\"").Groups[1].Value + "\"");
            // The regex takes the first match in the whole reply, and an escaped quote does not
            // end it: "title":"A \"b\"" captures A \"b\", which the JSON decode turns into A "b".
            var posterUrl = JsonConvert.DeserializeObject<string>("\"" + Regex.Match(response, "previewThumbnailURL\":\"((?:\\\\.|[^\"\\\\])+?)\"").Groups[1].Value + "\"");
            
            return Tuple.Create(description, posterUrl);
        }

        /// <summary>
        /// Only builds the URL and makes no request; the token is put in without URL encoding,
        /// unlike the clip quality URLs.
        /// </summary>
        public string GetRootMU38PlaylistUrl()
        {
            return $"https://usher.ttvnw.net/vod/{_vodId}.m3u8?" +
                    "reassignments_supported=true" +
                   $"&sig={_authorizationInfo.Sig}" +
                    "&supported_codecs=vp09,avc1" +
                   $"&token={_authorizationInfo.Token}" +
                    "&cdm=wv" +
                    "&player_version=1.2.0";
        }

        /// <summary>
        /// Fetches any URL with the same Client-ID header and shared cookies and returns the body
        /// as text.
        /// </summary>
        public string GetM3U8QualityContent(string url)
        {
            var req = new HttpRequestMessage(HttpMethod.Get, url);
            var httpResponse = MakeRequest(req, ref _cookieContainer);
            return httpResponse.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// SendAsync buffers the body by default, so callers can read Content after the handler and
        /// client are disposed here; .Result makes every call synchronous.
        /// </summary>
        private HttpResponseMessage MakeRequest(HttpRequestMessage requestMessage, ref CookieContainer cookieContainer)
        {
            using (var handler = new HttpClientHandler
            {
                CookieContainer = cookieContainer,
            })
            using (var client = new HttpClient(handler))
            {
                cookieContainer.Add(new Uri(_graphQlUri), new Cookie("Client-ID", _clientId));
                requestMessage.Headers.Add("Client-ID", _clientId);
                return client.SendAsync(requestMessage).Result;
            }
        }
        
        /// <summary>
        /// The video page is loaded first to fill the cookie container, then a token request is
        /// sent by the branch that matches VideoType.
        /// </summary>
        private AuthorizationInfo GetAuthorizationInfo()
        {
            var req = new HttpRequestMessage(HttpMethod.Get, $"https://www.twitch.tv/videos/{_vodId}");
            req.Headers.Add("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,image/avif,image/webp,image/apng,*/*;q=0.8,application/signed-exchange;v=b3;q=0.9");
            // The reply is discarded; this request only collects cookies, of which unique_id
            // becomes DeviceId, or null if it was not set.
            MakeRequest(req, ref _cookieContainer);

            var uniqueId = _cookieContainer.GetCookies(new Uri("https://www.twitch.tv/")).Cast<Cookie>().
                FirstOrDefault(c => c.Name == "unique_id");

            StringContent stringContent;
            dynamic root;
            // Full videos use an inline query with isVod true and isLive false, so only
            // videoPlaybackAccessToken is requested.
            if (VideoType == TwitchVideoType.Full)
            {
                stringContent = new StringContent(new JObject(
                    new JProperty("operationName", "PlaybackAccessToken_Template"),
                    new JProperty("query",
                        "query PlaybackAccessToken_Template($login: String!, $isLive: Boolean!, $vodID: ID!, $isVod: Boolean!, $playerType: String!) {  streamPlaybackAccessToken(channelName: $login, params: {platform: \"web\", playerBackend: \"mediaplayer\", playerType: $playerType}) @include(if: $isLive) {    value    signature    __typename  }  videoPlaybackAccessToken(id: $vodID, params: {platform: \"web\", playerBackend: \"mediaplayer\", playerType: $playerType}) @include(if: $isVod) {    value    signature    __typename  }}"),
                    new JProperty("variables", new JObject(
                        new JProperty("isLive", false),
                        new JProperty("login", ""),
                        new JProperty("isVod", true),
                        new JProperty("vodID", _vodId),
                        new JProperty("playerType", "site")))
                ).ToString());
                req = new HttpRequestMessage(HttpMethod.Post, _graphQlUri) {Content = stringContent};
                
                root = JsonConvert.DeserializeObject(MakeRequest(req, ref _cookieContainer).Content.ReadAsStringAsync().Result);
                // When the token object is missing, the empty-string fallback has no child values,
                // so sig and tok both become empty strings.
                var videoToken = root?.data?.videoPlaybackAccessToken as JToken ?? "";
                var sig = videoToken.HasValues ? root?.data?.videoPlaybackAccessToken?.signature : "";
                var tok = videoToken.HasValues ? root?.data?.videoPlaybackAccessToken?.value : "";
                
                return new AuthorizationInfo
                {
                     Sig = sig,
                     DeviceId = uniqueId?.Value,
                     Token = tok
                };
            }

            stringContent = new StringContent(new JArray(new JObject(
                new JProperty("operationName", "VideoAccessToken_Clip"),
                new JProperty("variables", new JObject(
                    new JProperty("slug", _vodId))),
                new JProperty("extensions", new JObject(
                    new JProperty("persistedQuery", new JObject(
                        new JProperty("version", 1),
                        new JProperty("sha256Hash", "36b89d2507fce29e5ca551df756d27c1cfe079e2609642b4390aa4c35796eb11")))))
            )).ToString());
            req = new HttpRequestMessage(HttpMethod.Post, _graphQlUri) {Content = stringContent};
            
            root = JsonConvert.DeserializeObject(MakeRequest(req, ref _cookieContainer).Content.ReadAsStringAsync().Result);
            // The clip operation is sent as a batch array, so the reply is read from its first
            // element. With the empty-string fallback, HasValues is false and both become empty.
            JToken playbackAccessToken = root[0]?.data?.clip?.playbackAccessToken as JToken ?? "";
            var signature = playbackAccessToken.HasValues ? playbackAccessToken["signature"].ToString() : "";
            var value = playbackAccessToken.HasValues ? playbackAccessToken["value"].ToString() : "";
            
            return new AuthorizationInfo
            {
                Sig = signature,
                DeviceId = uniqueId?.Value,
                Token = value
            };
        }
    }
}
