/*
 * Adapts the VK site to the shared site framework by treating every page as a single video and
 * handing parsing to VKontakte.Process, whose result is stored in m_code. Login is optional. When
 * it is used, the stored credentials are posted as a form to the login endpoint through the shared
 * HttpGen request factory. Login fails only if the response body contains the failure callback
 * marker.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;

using GlobalSettings;
using ValriNo.Miscellaneous;

using ValriNoSDK;

namespace ValriNo.SupportedSite
{
    public class VkCom : AbstractSite
    {
        public override SiteID SiteID
        {
            get { return SiteID.O_VKONTAKTE; }
        }

        protected override bool isSingleVideo(AbstractSite.PageData page)
        {
            // Every page goes to ParseSingleVideo, so there is no playlist path.
            return true;
        }

        protected override void ParseSingleVideo(AbstractSite.PageData page, SingleVideoInfo videoInfo)
        {
            m_code = VKontakte.Process(page, videoInfo);
        }

        public override bool MandatoryLogin
        {
            get { return false; }
        }

        public override bool Login(String url)
        {
            // Starts true, so any response without the failure marker counts as success.
            bool bRet = true;

            HttpWebRequest httpRequest = HttpGen.Instance().CreateRequest("https://login.vk.com/?act=login");
            httpRequest.Method = "POST";
            httpRequest.ContentType = "application/x-www-form-urlencoded";
            httpRequest.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 6.1; en-US) AppleWebKit/534.10 (KHTML, like Gecko) Chrome/8.0.552.237 Safari/534.10";
            httpRequest.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";

            // Percent-escaping keeps characters like & or = in the credentials from breaking the
            // form body, and a null password becomes an empty field.
            string requestPostData = String.Format("act=login&q=1&al_frame=1&expire=&captcha_sid=&captcha_key=&from_host=vk.com&email={0}&pass={1}",
                Uri.EscapeDataString(HttpGen.Instance().GlobalInfo.m_VkontakteInfo.m_login), Uri.EscapeDataString(HttpGen.Instance().GlobalInfo.m_VkontakteInfo.m_password ?? String.Empty));
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] postData = encoding.GetBytes(requestPostData);

            // The length must be set before the request stream is opened.
            httpRequest.ContentLength = postData.Length;
            using (Stream tmpStream = httpRequest.GetRequestStream())
            {
                tmpStream.Write(postData, 0, postData.Length);
            }

            using (HttpWebResponse response = HttpGen.Instance().GetResponse(httpRequest))
            {
                using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                {
                    string content = streamReader.ReadToEnd();

                    if (content.Contains("parent.onLoginFailed"))
                    {
                        bRet = false;
                    }
                }
            }
            return bRet;
        }

        public override bool LoginInfoExists()
        {
            // Checks only that the settings object exists, not that the login or password inside
            // it are filled.
            return HttpGen.Instance().GlobalInfo.m_VkontakteInfo != null;
        }
    }//end class
}//endnamespace
