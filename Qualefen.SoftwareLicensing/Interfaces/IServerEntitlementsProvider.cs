using System.Collections.Generic;

namespace Qualefen.SoftwareLicensing.Interfaces
{
    /// <summary>
    /// Interface for server entitlement provisioning operations
    /// </summary>
    public interface IServerEntitlementsProvider
    {
        /// <summary>
        /// Gets license containers for a specific server
        /// </summary>
        /// <param name="server">Server address</param>
        /// <param name="retryOnFailure">Whether to retry on failure</param>
        /// <param name="error">Error message if operation fails</param>
        /// <returns>Collection of license containers</returns>
        IEnumerable<LicenseContainer> GetEntitlements(string server, bool retryOnFailure, out string error);
        
        /// <summary>
        /// Gets product IDs for a specific container
        /// </summary>
        /// <param name="containerId">Container ID</param>
        /// <returns>Collection of product IDs</returns>
        IEnumerable<string> GetProductIdForContainer(string containerId);
    }
}
