using System.Net.Http;
using Qualefen.Subscriptions.Service.Client;
using System.Threading.Tasks;
using Qualefen.SoftwareLicensing.Authentication;

namespace Qualefen.SoftwareLicensing.SubscriptionService
{
    /// <summary>
    /// Factory interface for creating and managing subscription service client instances.
    /// </summary>
    public interface ISubscriptionServiceClientFactory
    {
        /// <summary>
        /// Creates a new subscription service client instance.
        /// </summary>
        /// <returns>A configured subscription service client instance.</returns>
        ISubscriptionsServiceClient CreateClient();

        /// <summary>
        /// Creates a new subscription service client instance with authentication.
        /// </summary>
        /// <param name="authenticationStateManager">The authentication state manager to use for token retrieval.</param>
        /// <returns>A configured subscription service client instance with authentication.</returns>
        Task<ISubscriptionsServiceClient> CreateAuthenticatedClientAsync(AuthenticationStateManager authenticationStateManager);
    }
}
