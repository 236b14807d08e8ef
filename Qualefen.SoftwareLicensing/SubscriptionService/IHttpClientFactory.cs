using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security;
using Qualefen.Subscriptions.Service.Client;

namespace Qualefen.SoftwareLicensing.SubscriptionService
{
    /// <summary>
    /// Disposing the factory is part of the contract. Callers should not assume that clients
    /// created by CreateClient outlive it.
    /// </summary>
    public interface IHttpClientFactory : IDisposable
    {
        /// <summary>
        /// Creates a new HttpClient instance configured for subscription service requests.
        /// </summary>
        /// <returns>A configured HttpClient instance.</returns>
        HttpClient CreateClient();
    }
}
