// Stand-in for the downloader's common library (DownloaderCommon), which is not available here:
// only the page fetch that SupportedSite.PornHub's caller hands in, done with HttpClient.
using System.Net;
using System.Net.Http;

namespace DownloaderCommon
{
    public interface ICurlHelper
    {
        string Start(string url, CookieCollection cookies);
    }

    /// <summary>
    /// Fetches a page, following redirects, with the given cookies.
    /// </summary>
    public class CurlHelper : ICurlHelper
    {
        public string Start(string url, CookieCollection cookies)
        {
            CookieContainer container = new CookieContainer();
            container.Add(cookies);
            using (HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = container }))
            {
                return client.GetStringAsync(url).Result;
            }
        }
    }
}
