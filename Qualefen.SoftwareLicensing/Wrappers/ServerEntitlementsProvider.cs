/*
 * Forwards both entitlement queries to the static ServerEntitlements methods behind
 * IServerEntitlementsProvider. Results, null returns and error text pass through unchanged.
 */
using System.Collections.Generic;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Wrappers
{
    public class ServerEntitlementsProvider : IServerEntitlementsProvider
    {
        public IEnumerable<LicenseContainer> GetEntitlements(string server, bool retryOnFailure, out string error)
        {
            return ServerEntitlements.GetEntitlements(server, retryOnFailure, out error);
        }

        public IEnumerable<string> GetProductIdForContainer(string containerId)
        {
            return ServerEntitlements.GetProductIdForContainer(containerId);
        }
    }
}
