/*
 * Builds HttpClient instances with a 30-second timeout and the subscription service base address
 * from EnvironmentSettings, all running over one HttpClientHandler that the factory owns.
 */
using System;
using System.Net.Http;
using Qualefen.SoftwareLicensing.Authentication;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.SubscriptionService
{
    /// <summary>
    /// Makes clients for the subscription service that share one connection handler, which the
    /// factory releases when it is disposed.
    /// </summary>
    public class HttpClientFactory : IHttpClientFactory
    {
        private const string s_source = "HttpClientFactory";
        private static readonly TimeSpan s_timeout = TimeSpan.FromSeconds(30);

        private readonly ILicenseUpdateLogger m_logger;
        private readonly HttpClientHandler m_handler = new HttpClientHandler();

        public HttpClientFactory(ILicenseUpdateLogger logger)
        {
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public HttpClient CreateClient()
        {
            // Because disposeHandler is false, callers can dispose each client without closing the
            // shared handler; only Dispose below releases it.
            var client = new HttpClient(m_handler, disposeHandler: false) { Timeout = s_timeout };

            // When the setting is empty or is not an absolute address, the client is still
            // returned, without a base address, and only a warning is logged.
            if (Uri.TryCreate(EnvironmentSettings.GetSubscriptionServiceBaseUrl(), UriKind.Absolute, out Uri baseAddress))
            {
                client.BaseAddress = baseAddress;
            }
            else
            {
                m_logger.LogWarning(s_source, "No subscription service address is set.");
            }

            return client;
        }

        public void Dispose()
        {
            m_handler.Dispose();
        }
    }
}
