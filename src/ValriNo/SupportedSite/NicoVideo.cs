/*
 * Scrapes a nicovideo.jp watch page into a SingleVideoInfo and logs in to that site with stored
 * credentials. Parse downloads the page and uses regexes to pull the thumbnail, title and length
 * out of its HTML-escaped JSON. It then takes the video id from the URL and asks the getflv API
 * for a stream address, which it adds as a single HQ MP4 link. Login posts the stored mail and
 * password to the secure login form. It reports success when the cookie store afterwards holds a
 * user_session cookie.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using ValriNoSDK;
using System.IO;

namespace ValriNo.SupportedSite
{
	public class NicoVideo : AbstractSite
	{
        #region implemented abstract members of AbstractSite

        public override SiteID SiteID
		{
			get { return SiteID.NicoVideo; }
		}

        public override AbstractInfo Parse(PageData page)
        {
            SingleVideoInfo result = new SingleVideoInfo {m_siteID = SiteID, m_url = page.Url};

            page.Data = HTTPOperations.Instance.RequestSource(page.Url);

            // get thumbnail
            Match match = Regex.Match(page.Data, "thumbnail_url&quot;:&quot;(.*?)&quot;");
            result.m_thumbnail = match.Groups[1].ToString().Replace("\\/", "/");

            // get title
            match = Regex.Match(page.Data, @"<span class=""videoHeaderTitle"".*?>(.*?)</span>");
            if (match.Success)
            {
                result.m_title = match.Groups[1].Value;
            }

            // get duration
            match = Regex.Match(page.Data, "length&quot;:(.*?),&quot;");
            if (match.Success)
            {
                // The capture runs from "length&quot;:" to the next ",&quot;", e.g.
                // "length&quot;:125,&quot;" gives 125; text that is not an integer makes int.Parse
                // throw.
                result.m_duration = int.Parse(match.Groups[1].Value);
            }

            // get video url
            const string REGEXP = @"watch\/(\w+)";
            string id = null;
            // For ".../watch/sm9?ref=x" the id is "sm9", since \w stops at "?" or "/".
            match = Regex.Match(page.Url, REGEXP);
            if (match.Success)
            {
                id = match.Groups[1].ToString();
            }

            if (!string.IsNullOrEmpty(id))
            {
                page.Data = HTTPOperations.Instance.RequestSource(
                    string.Format("http://www.nicovideo.jp/api/getflv/{0}?as3=1", id));
                // The getflv reply is URL-encoded; unescaping it first lets the next regex read
                // the url value as a plain address.
                page.Data = Uri.UnescapeDataString(page.Data);

                // The lazy capture ends at the first "&" or at the end of the text, so only the
                // url field's value is taken.
                match = Regex.Match(page.Data, "url=(.*?)(&|$)");
                if (match.Success)
                {
                    var info = new QualityInfo(match.Groups[1].Value);
                    // The single link found here is always labelled HQ and MP4.
                    info.m_qualityID = (int) QualityType.HQ;
                    info.m_formatType = FormatType.MP4;
                    result.AddVideoLinkInfo(info);
                }
            }

            return result;
        }
			
		public override bool Login(string url)
        {
            bool success = false;
            // LoginInfoExists checks this same key.
            var loginInfo = GlobalSettings.HttpGen.Instance().GlobalInfo.Logins[(uint)SiteID];
            
            // A null login or password is sent as an empty field.
            string requestPostData = string.Format("next_url=&mail={0}&password={1}&login.x=0&login.y=0",
                Uri.EscapeDataString(loginInfo.m_login ?? string.Empty),
                Uri.EscapeDataString(loginInfo.m_password ?? string.Empty));

            requestPostData = requestPostData.Replace("@", "%40");

            var request = GlobalSettings.HttpGen.Instance().CreateRequest("https://secure.nicovideo.jp/secure/login?site=niconico");
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "POST";
            // The response to the POST itself is received rather than any page it redirects to.
            request.AllowAutoRedirect = false;

            byte[] bytes = Encoding.ASCII.GetBytes(requestPostData);
            request.ContentLength = bytes.Length;
            using (Stream os = request.GetRequestStream())
            {
                os.Write(bytes, 0, bytes.Length);
            }

            // The response is only opened and disposed; success is judged from cookies, not from
            // the body or status.
            using (var response = GlobalSettings.HttpGen.Instance().GetResponse(request))
            {}

            // Any cookie named user_session stored for the login URL counts as a successful login.
            foreach (var cookie in GlobalSettings.HttpGen.Instance().Cookie.GetCookies(new Uri("https://secure.nicovideo.jp/secure/login?site=niconico")))
            {
                if (((Cookie) cookie).Name == "user_session")
                {
                    success = true;
                }
            }

            return success;
        }

        public override bool LoginInfoExists()
        {
            return GlobalSettings.HttpGen.Instance().GlobalInfo.Logins.ContainsKey((uint)SiteID);
        }

        public override bool MandatoryLogin
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
