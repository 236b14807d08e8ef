/*
 * Wraps HttpClients from the injected factory in subscription service clients, either without
 * credentials or with a bearer token taken from the authentication state manager. Each call
 * creates a new HttpClient. A bearer header set on one client is therefore not seen by the others,
 * even though HttpClientFactory gives them a shared handler.
 */
using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Qualefen.SoftwareLicensing.Authentication;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.Subscriptions.Service.Client;

namespace Qualefen.SoftwareLicensing.SubscriptionService
{
    public class SubscriptionServiceClientFactory : ISubscriptionServiceClientFactory
    {
        private const string s_source = "SubscriptionServiceClientFactory";

        private readonly IHttpClientFactory m_httpClientFactory;
        private readonly ILicenseUpdateLogger m_logger;

        public SubscriptionServiceClientFactory(IHttpClientFactory httpClientFactory, ILicenseUpdateLogger logger)
        {
            m_httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public ISubscriptionsServiceClient CreateClient()
        {
            return new SubscriptionsServiceClient(m_httpClientFactory.CreateClient());
        }

        /// <summary>
        /// Throws <see cref="InvalidOperationException"/> when no access token can be had without the
        /// user signing in.
        /// </summary>
        public async Task<ISubscriptionsServiceClient> CreateAuthenticatedClientAsync(AuthenticationStateManager authenticationStateManager)
        {
            if (authenticationStateManager == null) throw new ArgumentNullException(nameof(authenticationStateManager));

            // The token is fetched before any HttpClient is created, so a missing token leaves no
            // client behind.
            var result = await authenticationStateManager.GetAccessTokenAsync().ConfigureAwait(false);

            // A null result and an empty token are treated alike. The warning is logged before the
            // exception is thrown, so the cause shows in the log.
            if (result == null || string.IsNullOrEmpty(result.AccessToken))
            {
                m_logger.LogWarning(s_source, "No access token is available; the user must sign in.");
                throw new InvalidOperationException("The user is not signed in.");
            }

            var httpClient = m_httpClientFactory.CreateClient();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", result.AccessToken);
            return new SubscriptionsServiceClient(httpClient);
        }
    }
}
