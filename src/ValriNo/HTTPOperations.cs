using System;
using System.IO;
using System.Net;

using GlobalSettings;

namespace ValriNo
{
    public interface IHttpOperations
    {
        string RequestSource(string url);
    }

    /// <summary>
    /// Page requests through HttpGen, so they share its cookie container.
    /// </summary>
    public class HTTPOperations : IHttpOperations
    {
        public static HTTPOperations Instance { get; } = new HTTPOperations();

        string IHttpOperations.RequestSource(string url)
        {
            return RequestSource(url);
        }

        /// <summary>
        /// The page text after any redirects; the given cookies are sent with the request and kept.
        /// </summary>
        public string RequestSource(string url, CookieCollection cookies = null)
        {
            return RequestSourceWithCookies(url, ref cookies);
        }

        /// <summary>
        /// As RequestSource; afterwards cookies holds every cookie the container has for the address.
        /// </summary>
        public string RequestSourceWithCookies(string url, ref CookieCollection cookies, string referer = null)
        {
            HttpWebRequest request = HttpGen.Instance().CreateRequest(url, true);
            if (cookies != null)
            {
                request.CookieContainer.Add(cookies);
            }
            if (referer != null)
            {
                request.Referer = referer;
            }

            string data;
            using (HttpWebResponse response = HttpGen.Instance().GetResponse(request))
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                data = reader.ReadToEnd();
            }

            if (cookies != null)
            {
                cookies = request.CookieContainer.GetCookies(new Uri(url));
            }
            return data;
        }

        public static void requestSource(string url, ref string data)
        {
            data = Instance.RequestSource(url);
        }

        /// <summary>
        /// Sets next to the Location of the redirect that url answers with, or to
        /// "not redirected" when it answers without one.
        /// </summary>
        public static void Redirect(string url, ref string next)
        {
            HttpWebRequest request = HttpGen.Instance().CreateRequest(url);
            using (HttpWebResponse response = HttpGen.Instance().GetResponse(request))
            {
                next = response.Headers[HttpResponseHeader.Location] ?? "not redirected";
            }
        }
    }
}
