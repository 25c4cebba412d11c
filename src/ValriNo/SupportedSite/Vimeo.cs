/*
 * Turns a Vimeo page into a SingleVideoInfo by following the config_url found in the page to a
 * JSON config. Parse downloads the page, fetches and deserializes that config, then copies the
 * title, the base thumbnail and every progressive file URL into the result. Each step runs through
 * SafelyExecute, which turns any exception into a ParserException carrying ParsingErr, so a
 * failure at any step ends the parse instead of returning a partial result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriNoSDK;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace ValriNo.SupportedSite
{
	public class Vimeo : AbstractSite
	{
        #region implemented abstract members of AbstractSite
		public override ValriNoSDK.SiteID SiteID
		{
			get { return SiteID.Vimeo; }
		}

		public override ValriNoSDK.AbstractInfo Parse(PageData page)
        {
            SingleVideoInfo result = new SingleVideoInfo { m_siteID = SiteID, m_url = page.Url };
            page.Data = HTTPOperations.Instance.RequestSource(page.Url);
            // GetJObject reads page.Data, so the page must be downloaded first, as on the line
            // above.
            JObject jObject = SafelyExecute(() => GetJObject(page));

            SafelyExecute(() => AddTitle(result, jObject));
            SafelyExecute(() => AddThumbnail(result, jObject));
            SafelyExecute(() => AddVideoLinks(result, jObject));

			return result;
        }

        private static void AddVideoLinks(SingleVideoInfo singleVideoInfo, JObject jObject)
        {
            foreach (var url in SafelyExecute(() => GetVideoUrls(jObject)))
            {
                // Each link is built from its URL alone; no quality id or format is set here.
                singleVideoInfo.AddVideoLinkInfo(new QualityInfo(url));
            }
        }

        private static void AddThumbnail(AbstractInfo result, JObject jObject)
        {
            result.m_thumbnail = jObject["video"]["thumbs"].SelectToken("base").ToString();
        }

        private static void AddTitle(AbstractInfo result, JObject jObject)
        {
            result.m_title = jObject["video"]["title"].ToString();
        }

        private JObject GetJObject(PageData page)
        {
            // Lazily captures the quoted value after "config_url", stopping at the next double
            // quote.
            const string VIMEO_SAVE_URL_REGEX = "\"config_url\":\"(.+?)\"";
            string jsonSource;

            var jsonUrl = SafelyExecute(() => GetEmbedUrl(page, VIMEO_SAVE_URL_REGEX));
            jsonSource = HTTPOperations.Instance.RequestSource(jsonUrl.Replace("\\/", "/"));

            return JsonConvert.DeserializeObject<JObject>(jsonSource);
        }

        private string GetEmbedUrl(PageData page, string clipConfigRegex)
        {
            return Regex.Match(page.Data, clipConfigRegex, RegexOptions.Singleline).Groups[1].Value;
        }

        private static IEnumerable<string> GetVideoUrls(JObject jObject)
        {
            // Select is lazy, so reading each url happens while AddVideoLinks loops, outside the
            // inner SafelyExecute but still inside the one in Parse.
            return jObject["request"]["files"]["progressive"].Select(token => token["url"].ToString());
        }


        private static T SafelyExecute<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (Exception)
            {
                // The original exception is discarded; callers see only the ParsingErr code.
                throw new ParserException() { Error = (uint)Error.ParsingErr };
            }
        }

        private static void SafelyExecute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
                throw new ParserException() { Error = (uint)Error.ParsingErr };
            }
        }

        #endregion
    }
}
