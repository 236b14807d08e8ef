using System.Threading.Tasks;

namespace Qualefen.SoftwareLicensing.Authentication
{
    /// <summary>
    /// Defines the contract for managing configuration specific to the licensing server. 
    /// </summary>
    public interface IAuthenticationConfigurationFactory
    {
        /// <summary>
        /// Gets the configuration data to the Licensing server.
        /// </summary>
        Task<AuthenticationConfiguration> CreateConfigurationAsync();

        /// <summary>
        /// Synchronously gets the configuration data to the Licensing server.
        /// </summary>
        AuthenticationConfiguration CreateConfiguration();
    }
}
