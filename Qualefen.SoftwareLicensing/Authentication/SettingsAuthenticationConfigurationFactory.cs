/*
 * Builds an authentication configuration by copying values from the application settings as they
 * stand. The asynchronous method wraps the synchronous result in an already completed task.
 */
using System;
using System.Threading.Tasks;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.SoftwareLicensing.Properties;
using Qualefen.SoftwareLicensing.SubscriptionService;

namespace Qualefen.SoftwareLicensing.Authentication
{
    /// <summary>
    /// Makes the authentication configuration from the application settings.
    /// </summary>
    public class SettingsAuthenticationConfigurationFactory : IAuthenticationConfigurationFactory
    {
        private const string s_source = "SettingsAuthenticationConfigurationFactory";

        private readonly ILicenseUpdateLogger m_logger;

        public SettingsAuthenticationConfigurationFactory(ISubscriptionServiceClientFactory clientFactory, ILicenseUpdateLogger logger, IRetryPolicy retryPolicy)
        {
            // The logger is required because every configuration read is logged.
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public Task<AuthenticationConfiguration> CreateConfigurationAsync()
        {
            // CreateConfiguration runs before the task is made, so a settings error is thrown by
            // this call itself, not by the awaited task.
            return Task.FromResult(CreateConfiguration());
        }

        public AuthenticationConfiguration CreateConfiguration()
        {
            m_logger.LogInformation(s_source, "Reading the authentication configuration from the settings.");

            // Scopes are kept as one space-separated setting: null becomes empty and runs of
            // spaces give no empty entries, so "a  b" yields two scopes and a missing setting
            // yields an empty array, which Validate rejects.
            return new AuthenticationConfiguration
            {
                ClientId = Settings.Default.AuthenticationClientId,
                Authority = Settings.Default.AuthenticationAuthority,
                RedirectUri = Settings.Default.AuthenticationRedirectUri,
                Scopes = (Settings.Default.AuthenticationScopes ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries),
                CustomerPortalUrl = Settings.Default.CustomerPortalUrl
            };
        }
    }
}
