/*
 * Uploads a C2V string to the subscription service through a client from the injected factory.
 * Network failures are retried by the retry policy, which defaults to a RetryPolicy that uses the
 * same logger.
 */
using System;
using System.Threading.Tasks;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.SoftwareLicensing.Services;
using Qualefen.Subscriptions.Service.Client;

namespace Qualefen.SoftwareLicensing.SubscriptionService
{
    /// <summary>
    /// Sends licence update receipts (C2V) to the subscription service.
    /// </summary>
    public class C2VUploadService : IC2VUploadService
    {
        private const string s_source = "C2VUploadService";

        private readonly ISubscriptionServiceClientFactory m_clientFactory;
        private readonly ILicenseUpdateLogger m_logger;
        private readonly IRetryPolicy m_retryPolicy;

        public C2VUploadService(ISubscriptionServiceClientFactory clientFactory, ILicenseUpdateLogger logger, IRetryPolicy retryPolicy = null)
        {
            m_clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            m_retryPolicy = retryPolicy ?? new RetryPolicy(logger);
        }

        /// <summary>
        /// Returns false, and never throws, when the upload fails, so the caller can keep the receipt.
        /// </summary>
        public async Task<bool> UploadC2VAsync(string c2vData)
        {
            try
            {
                // One client is made per upload and reused by every retry attempt; a failure to
                // create it is caught below, just like an upload failure.
                var client = m_clientFactory.CreateClient();

                return await m_retryPolicy.ExecuteAsync(async () =>
                {
                    await client.UploadC2VAsync(new UploadC2VRequest { C2V = c2vData }).ConfigureAwait(false);
                    return true;
                }, "UploadC2V").ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Reached when client creation fails, when a non-network exception occurs, or when
                // the last retry attempt fails; the message is logged and the exception is
                // swallowed.
                m_logger.LogError(s_source, $"Failed to upload C2V data: {ex.Message}");
                return false;
            }
        }
    }
}
