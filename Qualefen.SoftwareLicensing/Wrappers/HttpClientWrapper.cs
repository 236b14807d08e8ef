using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Wrappers
{
    /// <summary>
    /// Instance wrapper over HttpClient so it can be replaced in tests. With no client given it
    /// makes and disposes its own.
    /// </summary>
    public class HttpClientWrapper : IHttpClientWrapper, IDisposable
    {
        private readonly HttpClient m_httpClient;
        private readonly bool m_ownsClient;

        public HttpClientWrapper(HttpClient httpClient)
        {
            m_ownsClient = httpClient == null;
            m_httpClient = httpClient ?? new HttpClient();
        }

        public Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content, CancellationToken cancellationToken = default)
        {
            return m_httpClient.PostAsync(requestUri, content, cancellationToken);
        }

        public void Dispose()
        {
            if (m_ownsClient)
            {
                m_httpClient.Dispose();
            }
        }
    }
}
