namespace Qualefen.SoftwareLicensing.Interfaces
{
    /// <summary>
    /// Interface for native C++ wrapper operations
    /// </summary>
    public interface INativeWrapper
    {
        /// <summary>
        /// Gets update information for an entitlement
        /// </summary>
        /// <param name="entitlementId">The entitlement ID</param>
        /// <returns>The update information string</returns>
        string GetUpdateInformation(string entitlementId);
        
        /// <summary>
        /// Updates the license with the provided information
        /// </summary>
        /// <param name="updateInfo">The update information</param>
        /// <returns>Update response from the server</returns>
        string Update(string updateInfo);
    }
}
