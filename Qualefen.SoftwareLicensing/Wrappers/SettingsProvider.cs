/*
 * Exposes the server URL from the application's default settings instance.
 */
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Wrappers
{
    public class SettingsProvider : ISettingsProvider
    {
        public string ServerUrl => Properties.Settings.Default.ServerUrl;
    }
}
