using System;
using System.Collections.Generic;
using Qualefen.Subscriptions.Service.Client;

namespace Qualefen.SoftwareLicensing.Configuration.Models
{
    /// <summary>
    /// Snapshot of a single subscription's status for change detection.
    /// </summary>
    public class SubscriptionItemSnapshot
    {
        /// <summary>
        /// Gets the subscription identifier.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the product name.
        /// </summary>
        public string ProductName { get; }

        /// <summary>
        /// Gets the subscription status.
        /// </summary>
        public string Status { get; }

        /// <summary>
        /// Gets the subscription expiry date.
        /// </summary>
        public DateTimeOffset? ExpiryDate { get; }

        /// <summary>
        /// Gets the auto-renew status.
        /// </summary>
        public bool? AutoRenew { get; }

        /// <summary>
        /// Gets the count of licenses in this subscription.
        /// </summary>
        public int LicenseCount { get; }

        /// <summary>
        /// Gets the protection key IDs of licenses in this subscription.
        /// </summary>
        public IEnumerable<string> LicenseProtectionKeyIds => m_licenseProtectionKeyIds;
        /// <summary>
        /// Only non-empty protection key IDs are kept, so this list can be shorter than
        /// LicenseCount.
        /// </summary>
        private readonly List<string> m_licenseProtectionKeyIds;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriptionItemSnapshot"/> class.
        /// </summary>
        /// <param name="subscription">The subscription details item.</param>
        public SubscriptionItemSnapshot(SubscriptionDetailsItem subscription)
        {
            // A null item is rejected, so every snapshot in a status snapshot carries real data.
            if (subscription == null)
            {
                throw new ArgumentNullException(nameof(subscription));
            }

            Id = subscription.Id;
            ProductName = subscription.ProductName;
            Status = subscription.Status;
            // The values are copied at construction, so later changes to the source item do not
            // affect comparisons.
            ExpiryDate = subscription.ExpiryDate;
            AutoRenew = subscription.AutoRenew;
            // A null license list counts as zero licenses, the same as an empty one.
            LicenseCount = subscription.Licenses?.Count ?? 0;

            m_licenseProtectionKeyIds = new List<string>();
            if (subscription.Licenses != null)
            {
                foreach (var license in subscription.Licenses)
                {
                    // Licenses without a key still count toward LicenseCount but take no part in
                    // the key-set comparison.
                    if (!string.IsNullOrEmpty(license.ProtectionKeyId))
                    {
                        m_licenseProtectionKeyIds.Add(license.ProtectionKeyId);
                    }
                }
            }
        }

        /// <summary>
        /// Compares this snapshot with another to detect status changes.
        /// </summary>
        /// <param name="previous">The previous snapshot to compare against.</param>
        /// <returns>True if the status has changed.</returns>
        public bool HasStatusChangedFrom(SubscriptionItemSnapshot previous)
        {
            // With no previous snapshot there is nothing to differ from, so no change is reported;
            // new subscriptions are reported as added by the caller instead.
            if (previous == null)
            {
                return false;
            }

            // License data is compared separately in HasLicenseStatusChangedFrom, so a
            // license-only change does not make this return true.
            return Status != previous.Status ||
                   ExpiryDate != previous.ExpiryDate ||
                   AutoRenew != previous.AutoRenew ||
                   ProductName != previous.ProductName;
        }

        /// <summary>
        /// Compares this snapshot with another to detect license status changes.
        /// </summary>
        /// <param name="previous">The previous snapshot to compare against.</param>
        /// <returns>True if the license configuration has changed.</returns>
        public bool HasLicenseStatusChangedFrom(SubscriptionItemSnapshot previous)
        {
            // A missing previous snapshot counts as unchanged, matching HasStatusChangedFrom.
            if (previous == null)
            {
                return false;
            }

            // Check if license count changed
            if (LicenseCount != previous.LicenseCount)
            {
                // Checking the count first catches licenses with empty keys being added or
                // removed, which the key sets alone cannot see.
                return true;
            }

            // Check if any license protection keys changed
            var currentKeySet = new HashSet<string>(LicenseProtectionKeyIds);
            // Sets ignore order and duplicates, so ["A","B"] and ["B","A","A"] compare equal once
            // the counts match.
            var previousKeySet = new HashSet<string>(previous.LicenseProtectionKeyIds);
            
            return !currentKeySet.SetEquals(previousKeySet);
        }
    }
}
