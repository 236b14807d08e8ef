/*
 * Reads the licence containers of the local licence server and pairs subscriptions with them by
 * protection key. GetInstalledLicenses asks the network server provider for the localhost server,
 * fetches its entitlements and turns each container into an InstalledLicenseInfo.
 * MatchSubscriptions takes that list and, for each subscription, looks for the first licence whose
 * ProtectionKeyId equals an installed ContainerId. The subscriptions view model reads the
 * installed list before matching, and reads it again after an activation to find the new key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualefen.SoftwareLicensing.Configuration.Models;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.SoftwareLicensing.Wrappers;
using Qualefen.Subscriptions.Service.Client;

namespace Qualefen.SoftwareLicensing.Configuration.Services
{
    /// <summary>
    /// Matches the licences of subscriptions with the protection keys (licence containers)
    /// installed on this computer.
    /// </summary>
    public class ProtectionKeyMatchingService
    {
        private const string s_source = "ProtectionKeyMatchingService";

        private readonly ILicenseUpdateLogger m_logger;
        private readonly IServerEntitlementsProvider m_entitlementsProvider;
        private readonly INetworkServerProvider m_networkServerProvider;

        /// <summary>
        /// Only the logger is required. The two providers default to the concrete
        /// ServerEntitlementsProvider and NetworkServerProvider, and passing substitutes replaces
        /// them.
        /// </summary>
        public ProtectionKeyMatchingService(ILicenseUpdateLogger logger, IServerEntitlementsProvider entitlementsProvider = null, INetworkServerProvider networkServerProvider = null)
        {
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            m_entitlementsProvider = entitlementsProvider ?? new ServerEntitlementsProvider();
            m_networkServerProvider = networkServerProvider ?? new NetworkServerProvider();
        }

        /// <summary>
        /// Lists the licence containers of this computer; empty when the licence manager cannot be queried.
        /// </summary>
        public List<InstalledLicenseInfo> GetInstalledLicenses()
        {
            var installed = new List<InstalledLicenseInfo>();
            // When no localhost server is found, the method returns the empty list and logs
            // nothing.
            var server = m_networkServerProvider.GetLocalhostServer();

            if (server != null)
            {
                var containers = m_entitlementsProvider.GetEntitlements(server.Server, false, out string error);

                // A null result signals failure. The out error is logged as a warning and the
                // empty list is returned, which is the same result a computer with no containers
                // gives.
                if (containers == null)
                {
                    m_logger.LogWarning(s_source, $"Installed licences could not be read: {error}");
                }
                else
                {
                    foreach (var container in containers)
                    {
                        // ProductId and ProductName come from the first product only and are null
                        // when the container has none. ProductIds keeps every product, and
                        // MachineFingerprintChanged is true when any product reports an error.
                        // Example: products A (no error) and B (error) give ProductId A,
                        // ProductIds [A, B] and MachineFingerprintChanged true.
                        installed.Add(new InstalledLicenseInfo
                        {
                            ContainerId = container.Id,
                            ProductId = container.Products.FirstOrDefault()?.Id,
                            ProductName = container.Products.FirstOrDefault()?.Name,
                            ProductIds = container.Products.Select(product => product.Id).ToList(),
                            MachineFingerprintChanged = container.Products.Any(product => product.Error != null)
                        });
                    }
                }
            }

            return installed;
        }

        /// <summary>
        /// Pairs each subscription with its licence whose protection key is installed here, if any.
        /// </summary>
        public List<SubscriptionDeviceInfo> MatchSubscriptions(IEnumerable<SubscriptionDetailsItem> subscriptions, IList<InstalledLicenseInfo> installed)
        {
            var devices = new List<SubscriptionDeviceInfo>();

            foreach (var subscription in subscriptions)
            {
                var device = new SubscriptionDeviceInfo { Subscription = subscription };

                // A subscription whose Licenses list is null is treated as having no licences and
                // is still added, unmatched.
                foreach (var license in subscription.Licenses ?? new List<LicenseDetailsItem>())
                {
                    // A licence without a ProtectionKeyId never matches, not even a container
                    // whose id is empty.
                    var key = installed.FirstOrDefault(info => !string.IsNullOrEmpty(license.ProtectionKeyId) && info.ContainerId == license.ProtectionKeyId);
                    if (key != null)
                    {
                        device.ActiveLicense = license;
                        device.InstalledLicenseInfo = key;
                        // Only the first matching licence counts. Later licences are not examined,
                        // even if they are also installed.
                        break;
                    }
                }

                devices.Add(device);
            }

            return devices;
        }
    }
}
