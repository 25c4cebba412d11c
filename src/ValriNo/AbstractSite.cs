using ValriNoSDK;

namespace ValriNo
{
    /// <summary>
    /// Base of every site handler. A handler either overrides Parse(PageData) or the older pair of
    /// hooks, isSingleVideo and ParseSingleVideo, that the default Parse runs.
    /// </summary>
    public abstract class AbstractSite : ISite
    {
        /// <summary>
        /// The page address and its text; Url and Data are the newer names of m_url and m_data.
        /// </summary>
        public class PageData
        {
            public string m_url;
            public string m_data;

            public string Url
            {
                get { return m_url; }
                set { m_url = value; }
            }

            public string Data
            {
                get { return m_data; }
                set { m_data = value; }
            }
        }

        /// <summary>
        /// The code ISite.Parse returns; it is reset to NoError before each parse.
        /// </summary>
        protected uint m_code;

        public uint ErrorCode
        {
            get { return m_code; }
            set { m_code = value; }
        }

        public abstract SiteID SiteID
        {
            get;
        }

        public virtual bool MandatoryLogin
        {
            get { return false; }
        }

        public virtual bool Login(string url)
        {
            return false;
        }

        public virtual bool LoginInfoExists()
        {
            return false;
        }

        public uint Parse(string url, out AbstractInfo info)
        {
            m_code = (uint)ValriNoSDK.ErrorCode.NoError;
            info = Parse(new PageData { Url = url });
            return m_code;
        }

        public virtual AbstractInfo Parse(PageData page)
        {
            SingleVideoInfo info = new SingleVideoInfo { m_siteID = SiteID, m_url = page.m_url };
            if (isSingleVideo(page))
            {
                ParseSingleVideo(page, info);
            }
            return info;
        }

        protected virtual bool isSingleVideo(PageData page)
        {
            return false;
        }

        protected virtual void ParseSingleVideo(PageData page, SingleVideoInfo videoInfo)
        {
        }
    }
}
