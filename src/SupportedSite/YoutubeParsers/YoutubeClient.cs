/*
 * Builds a fixed lookup of YouTube client profiles, one per YoutubeClientType. Each YoutubeClient
 * pairs an API key string, an object describing the client, and a host name. The object holds the
 * client name, version, language, region and UTC time zone, and the mobile entries add SDK, device
 * model and user-agent fields. Callers fetch a profile through InnerYoutubeClients.GetClient. The
 * table is static and filled once, so every caller shares the same instances.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SupportedSite.YoutubeParsers
{
    public class YoutubeClient
    {
        /// <summary>
        /// Key that goes with this profile; the private setter means only the constructor assigns
        /// it.
        /// </summary>
        public string ApiKey { get; private set; }
        public string Host { get; private set; }

        /// <summary>
        /// An explicit JsonProperty name overrides any naming strategy in Newtonsoft, so this
        /// member always serializes under the key "client".
        /// </summary>
        [JsonProperty(PropertyName = "client")]
        public object client { get; private set; }

        public YoutubeClient(string apiKey, object info, string host = "www.youtube.com")
        {
            ApiKey = apiKey;
            client = info;
            Host = host;
        }
    }

    /// <summary>
    /// Static registry that maps each client type to its prebuilt profile.
    /// </summary>
    public static class InnerYoutubeClients
    {
        public static YoutubeClient GetClient(YoutubeClientType name)
        {
            return Clients[name];
        }

        /// <summary>
        /// 总列表，包含clientInfo, apikey.
        /// </summary>
        private static Dictionary<YoutubeClientType, YoutubeClient> Clients = new Dictionary<YoutubeClientType, YoutubeClient>
        {
            { YoutubeClientType.web, new YoutubeClient("YOUR_YOUTUBE_WEB_API_KEY", new { clientName="WEB",clientVersion= "2.20220801.00.00",hl= "en",gl= "US",timeZone= "UTC",utcOffsetMinutes=0 }) },
            { YoutubeClientType.web_embedded, new YoutubeClient("YOUR_YOUTUBE_WEB_API_KEY", new { clientName="WEB_EMBEDDED_PLAYER",clientVersion= "1.20220731.00.00",hl= "en",gl="US",timeZone= "UTC",utcOffsetMinutes= 0  }) },
            { YoutubeClientType.web_music, new YoutubeClient("YOUR_YOUTUBE_WEB_MUSIC_API_KEY", new { clientName="WEB_REMIX" ,clientVersion= "1.20220727.01.00",hl= "en" ,gl= "US" ,timeZone= "UTC",utcOffsetMinutes=0}, "music.youtube.com") },
            { YoutubeClientType.web_creator, new YoutubeClient("YOUR_YOUTUBE_WEB_CREATOR_API_KEY", new { clientName="WEB_CREATOR" ,clientVersion= "1.20220726.00.00",hl= "en",gl="US",timeZone= "UTC",utcOffsetMinutes= 0  }) },

            { YoutubeClientType.android, new YoutubeClient("YOUR_YOUTUBE_ANDROID_API_KEY", new { clientName="ANDROID",clientVersion= "19.09.37",androidSdkVersion= "30",userAgent= "com.google.android.youtube/19.09.37 (Linux; U; Android 11) gzip",hl= "en",gl= "US",timeZone= "UTC",utcOffsetMinutes=0}) },
            { YoutubeClientType.android_embedded, new YoutubeClient("YOUR_YOUTUBE_ANDROID_EMBEDDED_API_KEY", new { clientName="ANDROID_EMBEDDED_PLAYER",clientVersion= "19.09.37",androidSdkVersion= "30",userAgent= "com.google.android.youtube/19.09.37 (Linux; U; Android 11) gzip",hl= "en",gl= "US",timeZone= "UTC",utcOffsetMinutes=0}) },
            { YoutubeClientType.android_music, new YoutubeClient("YOUR_YOUTUBE_ANDROID_MUSIC_API_KEY", new { clientName="ANDROID_MUSIC",clientVersion= "6.42.52",androidSdkVersion= "30",userAgent= "com.google.android.apps.youtube.music/6.42.52 (Linux; U; Android 11) gzip",hl= "en",gl= "US",timeZone= "UTC",utcOffsetMinutes=0}) },
            { YoutubeClientType.android_creator, new YoutubeClient("YOUR_YOUTUBE_ANDROID_CREATOR_API_KEY", new { clientName="ANDROID_CREATOR",clientVersion= "22.30.100",androidSdkVersion= "30",userAgent= "com.google.android.apps.youtube.creator/22.30.100 (Linux; U; Android 11) gzip",hl= "en",gl= "US",timeZone= "UTC",utcOffsetMinutes=0}) },

            { YoutubeClientType.ios, new YoutubeClient("YOUR_YOUTUBE_IOS_API_KEY", new { clientName="IOS",clientVersion= "19.09.3",deviceModel= "iPhone14,3",userAgent= "com.google.ios.youtube/19.09.3 (iPhone14,3; U; CPU iOS 15_6 like Mac OS X)",hl= "en",gl= "US",timeZone= "UTC",utcOffsetMinutes=0}) },
            { YoutubeClientType.ios_embedded, new YoutubeClient("", new { clientName="IOS_MESSAGES_EXTENSION",clientVersion= "19.09.3",deviceModel= "iPhone14,3",userAgent= "com.google.ios.youtube/19.09.3 (iPhone14,3; U; CPU iOS 15_6 like Mac OS X)",hl= "en",gl= "US",timeZone= "UTC",utcOffsetMinutes=0}) },
            { YoutubeClientType.ios_music, new YoutubeClient("YOUR_YOUTUBE_IOS_MUSIC_API_KEY", new { clientName="IOS_MUSIC",clientVersion= "6.33.3",deviceModel= "iPhone14,3",userAgent= "com.google.ios.youtubemusic/5.21 (iPhone14,3; U; CPU iOS 15_6 like Mac OS X)",hl= "en",gl= "US",timeZone= "UTC",utcOffsetMinutes=0}) },
            { YoutubeClientType.ios_creator, new YoutubeClient("YOUR_YOUTUBE_IOS_CREATOR_API_KEY", new { clientName="IOS_CREATOR",clientVersion= "22.33.101",deviceModel= "iPhone14,3",userAgent= "com.google.ios.ytcreator/22.33.101 (iPhone14,3; U; CPU iOS 15_6 like Mac OS X)",hl= "en",gl= "US",timeZone= "UTC",utcOffsetMinutes=0}) },

            { YoutubeClientType.mweb, new YoutubeClient("YOUR_YOUTUBE_WEB_API_KEY", new { clientName="MWEB",clientVersion= "2.20220801.00.00",hl= "en",gl= "US",timeZone= "UTC",utcOffsetMinutes=0 }) },


            { YoutubeClientType.media_connect_frontend, new YoutubeClient("YOUR_YOUTUBE_IOS_CREATOR_API_KEY", new{ clientName="MEDIA_CONNECT_FRONTEND", clientVersion= "0.1", hl="en", gl="US", timeZone= "UTC",utcOffsetMinutes=0}) },
            { YoutubeClientType.tv_embedded, new YoutubeClient("YOUR_YOUTUBE_WEB_API_KEY", new { clientName="TVHTML5_SIMPLY_EMBEDDED_PLAYER",clientVersion="2.0",hl="en",gl="US",timeZone="UTC",utcOffsetMinutes=0}) }
        };




    }

}
