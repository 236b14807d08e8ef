namespace Qualefen.SoftwareLicensing.Authentication
{
    /// <summary>
    /// Centralizes environment-specific settings from App.config EnvironmentSettings section.
    /// All values are now driven by App.config transforms for different environments.
    /// </summary>
    public static class EnvironmentSettings
    {
        /// <summary>
        /// Gets the subscription service base URL from configuration.
        /// Value is configured in App.config [EnvironmentSettings] and overridden in Debug/Release transforms.
        /// </summary>
        public static string GetSubscriptionServiceBaseUrl()
        {
            // Returns whatever the settings file holds for the active build configuration; no
            // check is made here, so an empty or missing value reaches the caller unchanged.
            return Qualefen.SoftwareLicensing.Properties.Settings.Default.SubscriptionServiceUrl;
        }

    }
}
