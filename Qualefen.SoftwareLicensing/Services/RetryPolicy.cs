using System;
using System.Net.Http;
using System.Threading.Tasks;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Services
{
    /// <summary>
    /// Tries a network operation up to three times, waiting a little longer after each network
    /// failure; any other exception, and the last failure, reach the caller.
    /// </summary>
    public class RetryPolicy : IRetryPolicy
    {
        private const string s_source = "RetryPolicy";
        private const int s_maxAttempts = 3;
        private static readonly TimeSpan s_retryDelay = TimeSpan.FromSeconds(1);

        private readonly ILicenseUpdateLogger m_logger;

        public RetryPolicy(ILicenseUpdateLogger logger)
        {
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<T> ExecuteAsync<T>(Func<Task<T>> operation, string operationName)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return await operation().ConfigureAwait(false);
                }
                catch (Exception ex) when (attempt < s_maxAttempts && (ex is HttpRequestException || ex is TaskCanceledException))
                {
                    m_logger.LogDebug(s_source, $"{operationName} failed on attempt {attempt}, retrying: {ex.Message}");
                    await Task.Delay(TimeSpan.FromTicks(s_retryDelay.Ticks * attempt)).ConfigureAwait(false);
                }
            }
        }
    }
}
