/*
 * Resolves a video page into download links by first finding the video id, then reading its
 * metadata from an XML endpoint with a fallback host. Process fetches the page, takes the id from
 * a script assignment, the page URL or the redirect header, and gives up with FileWasDeleted if
 * none matches. The ROW fields supply title, runtime, server number and the three values that
 * Decrypter turns into a file key for the normal-quality link. A second XML query asks only for
 * hd_url and adds a high-quality link when one is present.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;
using System.Net;

using ValriNo.Miscellaneous;
using GlobalSettings;
using ValriNoSDK;
using MegaVideoDecrypter;

namespace ValriNo.SupportedSite
{

    public class MegaVideo : AbstractSite
    {
        public override SiteID SiteID
        {
            get { return SiteID.MegaVideo; }
        }

        protected override bool isSingleVideo(PageData page)
        {
            return true;
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo videoInfo)
        {
            // Keeps Process's uint result code in m_code.
            m_code = Process(page, videoInfo);
        }

        /// <summary>
        /// Returns NoError even when no link was added, for example when the decrypted key is empty
        /// and no hd_url exists.
        /// </summary>
        public static uint Process(PageData page, SingleVideoInfo videoInfo)
        {
            string un = null;
            int k1 = -1;
            int k2 = -1;
            string s = null;
            string embed = null;

            string v = null;

            HttpWebRequest httpReq = HttpGen.Instance().CreateRequest(page.m_url);
            HttpWebResponse httpResp = HttpGen.Instance().GetResponse(httpReq);
            using (Stream str = httpResp.GetResponseStream())
            {
                using (StreamReader strReader = new StreamReader(str))
                {
                    page.m_data = strReader.ReadToEnd();
                }
            }

            // Captures the value assigned to a .v property in the page script, up to the next
            // quote; a page containing .v = "ABC123" gives ABC123.
            Match m = Regex.Match(page.m_data, "\\.v\\s*=\\s*['\"]([^\"']+)");
            if (!m.Success)
            {
                m = Regex.Match(page.m_url, "v=([^&]+)");
                if(!m.Success)
                {
                    // A response without a Location header falls back to an empty string, so
                    // Regex.Match gets no null input and simply fails.
                    m = Regex.Match( httpResp.Headers[HttpResponseHeader.Location] ?? String.Empty, "v=([^&]+)");
                    if(!m.Success)
                    {
                        return (uint)ValriNoSDK.ErrorCode.FileWasDeleted;
                    }
                    else
                    {
                        v = m.Groups[1].ToString();
                    }
                }
                else
                {
                    v = m.Groups[1].ToString();
                }
            }
            else
            {
                v = m.Groups[1].ToString();
            }

            bool bRes = false;

            List<string> list = new List<string>();
            list.Add("runtime");
            list.Add("size");
            list.Add("title");
            list.Add("un");
            list.Add("k1");
            list.Add("k2");
            list.Add("s");
            list.Add("embed");

            Hashtable map = new Hashtable();
            string url = "http://www.megavideo.com/xml/videolink.php?v=" + v;
            // parseXML reads the listed child fields of the ROW element into map; a false result
            // tries the second host with the same id.
            bRes = Misc.parseXML(url, "ROW", list, ref map);
            if (!bRes)
            {
                url = "http://www.megaporn.com/video/xml/videolink.php?v=" + v;
                bRes = Misc.parseXML(url, "ROW", list, ref map);
                if (!bRes)
                {
                    return (uint)ValriNoSDK.ErrorCode.FileWasDeleted;
                }
            }

            // Plus signs in the title are turned into spaces before UTF-8 decoding.
            videoInfo.m_title = Convert.ToString(map["title"]).Replace('+', ' ');
            bRes = HexOperations.fromUTF8toString(videoInfo.m_title, ref videoInfo.m_title);

            string sTime = Convert.ToString(map["runtime"]);
            if (!String.IsNullOrEmpty(sTime))
            {
                // A non-numeric runtime makes Convert.ToInt64 throw FormatException.
                videoInfo.m_duration = Convert.ToInt64(sTime);
            }

            un = Convert.ToString(map["un"]);
            // A missing key field reaches Convert.ToInt32 as null and becomes 0.
            k1 = Convert.ToInt32(map["k1"]);
            k2 = Convert.ToInt32(map["k2"]);
            s = Convert.ToString(map["s"]);
            embed = Convert.ToString(map["embed"]);
            embed = Uri.UnescapeDataString(embed);

            // This bRes comes from decoding the title, not from the XML query, so a failed decode
            // ends here with FileWasDeleted.
            if (!bRes)
            {
                return (uint)ValriNoSDK.ErrorCode.FileWasDeleted;
            }

            Decrypter dec = new Decrypter();
            string fileKey = dec.decrypt(un, k1, k2);

            if (!String.IsNullOrEmpty(fileKey))
            {
                // The server number s is placed right after www in the host name, so s = "5" gives
                // a www5 host.
                QualityInfo qInfo = new QualityInfo("http://www" + s + ".megavideo.com/files/" + fileKey + "/");
                qInfo.m_formatType = FormatType.NormalQuality;
                qInfo.m_useMultiThreadDownload = false;
                videoInfo.AddVideoLinkInfo(qInfo);
            }

            //try to get High quality
            list = new List<string>();
            list.Add("hd_url");
            map = new Hashtable();
            url = "http://www.megavideo.com/xml/videolink.php?v=" + v;
            // If both hosts fail here, map stays empty and url_hd ends up as an empty string, so
            // no high-quality link is added.
            bRes = Misc.parseXML(url, "ROW", list, ref map);
            if (!bRes)
            {
                url = "http://www.megaporn.com/video/xml/videolink.php?v=" + v;
                bRes = Misc.parseXML(url, "ROW", list, ref map);
            }

            string url_hd = Convert.ToString(map["hd_url"]);
            url_hd = Uri.UnescapeDataString(url_hd);
            if (!String.IsNullOrEmpty(url_hd))
            {
                    QualityInfo qInfo = new QualityInfo(url_hd);
                    qInfo.m_formatType = FormatType.HighQuality;
                    qInfo.m_useMultiThreadDownload = false;
                    videoInfo.AddVideoLinkInfo(qInfo);
            }

            return (uint)ValriNoSDK.ErrorCode.NoError;
        }
    }
}
