/*
 * Runs single HTTP requests synchronously with a 10-second timeout. Each call builds a fresh
 * HttpClient around the caller's handler and disposes it once the response returns. Despite the
 * Async names, every method blocks on Result and hands back the finished HttpResponseMessage.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;

namespace SupportedSite.YoutubeParsers.Models
{
    public class HttpClientWrapper
    {
        private readonly TimeSpan _requestTimeout = TimeSpan.FromSeconds(10);

        public HttpResponseMessage GetAsync(string requestUri, HttpClientHandler handler)
        {
            // Disposing a client built with this constructor also disposes the handler, so a
            // handler passed in serves one call only.
            using (var httpClient = new HttpClient(handler) { Timeout = _requestTimeout })
            {
                return httpClient.GetAsync(requestUri).Result;
            }
        }

        public HttpResponseMessage GetAsync(string requestUri, HttpClientHandler handler, CancellationToken cancellationToken)
        {
            using (var httpClient = new HttpClient(handler){Timeout = _requestTimeout})
            {
                return httpClient.GetAsync(requestUri, cancellationToken).Result;
            }
        }

        public HttpResponseMessage PostAsync(string requestUri, HttpClientHandler handler, HttpContent httpContent, IDictionary<string, string> headers)
        {
            using (var httpClient = new HttpClient(handler) { Timeout = _requestTimeout })
            {
                // The headers go on this throwaway client's defaults, so they apply only to this
                // one POST; a null dictionary throws here.
                foreach (var header in headers)
                {
                    httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                }

                return httpClient.PostAsync(requestUri, httpContent).Result;
            }
        }

        public HttpResponseMessage SendAsync(HttpRequestMessage request, HttpClientHandler handler, HttpCompletionOption completionOption)
        {
            using (var httpClient = new HttpClient(handler) { Timeout = _requestTimeout })
            {
                return httpClient.SendAsync(request, completionOption).Result;
            }
        }
    }
}
