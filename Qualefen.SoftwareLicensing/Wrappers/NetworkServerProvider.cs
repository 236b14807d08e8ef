/*
 * Returns the first known network server marked as localhost, or null when there is none.
 */
using System.Linq;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Wrappers
{
    public class NetworkServerProvider : INetworkServerProvider
    {
        public NetworkServer GetLocalhostServer()
        {
            return NetworkServers.Servers.FirstOrDefault(s => s.IsLocalhost);
        }
    }
}
