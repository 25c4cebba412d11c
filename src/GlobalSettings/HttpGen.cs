using System.Net;

using ValriNo.Settings;

namespace GlobalSettings
{
    /// <summary>
    /// Makes the library's web requests; they all share one cookie container, so a sign-in holds
    /// for the requests after it.
    /// </summary>
    public class HttpGen
    {
        private static readonly HttpGen m_instance = new HttpGen();

        public CookieContainer Cookie { get; } = new CookieContainer();

        /// <summary>
        /// The settings the library's caller fills, the sign-ins among them.
        /// </summary>
        public GlobalInfo GlobalInfo { get; } = new GlobalInfo();

        public static HttpGen Instance()
        {
            return m_instance;
        }

        /// <summary>
        /// A request that carries the shared cookies; it follows redirects only when asked to.
        /// </summary>
        public HttpWebRequest CreateRequest(string url, bool allowAutoRedirect = false)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = Cookie;
            request.AllowAutoRedirect = allowAutoRedirect;
            return request;
        }

        public HttpWebResponse GetResponse(HttpWebRequest request)
        {
            return (HttpWebResponse)request.GetResponse();
        }
    }

    public class LoginInfo
    {
        public string m_login;
        public string m_password;
    }
}
