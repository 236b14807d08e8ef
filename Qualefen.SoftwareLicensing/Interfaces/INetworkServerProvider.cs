namespace Qualefen.SoftwareLicensing.Interfaces
{
    /// <summary>
    /// Interface for network server provisioning operations
    /// </summary>
    public interface INetworkServerProvider
    {
        /// <summary>
        /// Gets the localhost server configuration
        /// </summary>
        /// <returns>Localhost network server</returns>
        NetworkServer GetLocalhostServer();
    }
}
