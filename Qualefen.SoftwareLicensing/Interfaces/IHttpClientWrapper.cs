using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Qualefen.SoftwareLicensing.Interfaces
{
    /// <summary>
    /// Interface for HTTP client operations
    /// </summary>
    public interface IHttpClientWrapper
    {
        /// <summary>
        /// Sends a POST request to the specified URI
        /// </summary>
        /// <param name="requestUri">The URI to send the request to</param>
        /// <param name="content">The content to send</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>The HTTP response message</returns>
        Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content, CancellationToken cancellationToken = default);
    }
}
