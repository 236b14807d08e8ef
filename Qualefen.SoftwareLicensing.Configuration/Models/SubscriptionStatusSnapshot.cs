using System;
using System.Collections.Generic;
using System.Linq;
using Qualefen.Subscriptions.Service.Client;

namespace Qualefen.SoftwareLicensing.Configuration.Models
{
    /// <summary>
    /// Snapshot of subscription status for change detection.
    /// </summary>
    public class SubscriptionStatusSnapshot
    {
        /// <summary>
        /// Items keep the order of response.Subscriptions, which sets the order of IDs reported as
        /// added.
        /// </summary>
        private readonly List<SubscriptionItemSnapshot> m_subscriptionSnapshots;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriptionStatusSnapshot"/> class.
        /// </summary>
        public SubscriptionStatusSnapshot()
        {
            // The parameterless form is an empty snapshot: no subscriptions and no billing issues.
            m_subscriptionSnapshots = new List<SubscriptionItemSnapshot>();
            // The capture time is taken in UTC at construction, before any subscription data is
            // copied.
            Timestamp = DateTime.UtcNow;
            HasBillingIssues = false;
        }

        /// <summary>
        /// Initializes a new instance with subscription data.
        /// </summary>
        /// <param name="response">The subscription response to snapshot.</param>
        /// <param name="hasBillingIssues">Whether the response indicates billing issues.</param>
        public SubscriptionStatusSnapshot(SubscriptionDetailsResponse response, bool hasBillingIssues)
            : this()
        {
            // The billing flag is supplied by the caller and is not derived from the response.
            HasBillingIssues = hasBillingIssues;

            // A null response or a null subscription list gives an empty snapshot instead of an
            // exception.
            if (response?.Subscriptions != null)
            {
                foreach (var subscription in response.Subscriptions)
                {
                    var snapshot = new SubscriptionItemSnapshot(subscription);
                    m_subscriptionSnapshots.Add(snapshot);
                }
            }
        }

        /// <summary>
        /// Gets a snapshot of all subscription Snapshots.
        /// </summary>
        public IEnumerable<SubscriptionItemSnapshot> SubscriptionSnapshots => m_subscriptionSnapshots;

        /// <summary>
        /// Gets the timestamp when this snapshot was captured.
        /// </summary>
        public DateTime Timestamp { get; }

        /// <summary>
        /// Gets a value indicating whether there are billing issues.
        /// </summary>
        public bool HasBillingIssues { get; set; }

        /// <summary>
        /// Gets a snapshot of subscription IDs.
        /// </summary>
        public IEnumerable<string> SubscriptionIds => SubscriptionSnapshots.Select(s => s.Id);

        /// <summary>
        /// Compares this snapshot with another to detect changes.
        /// </summary>
        /// <param name="other">The snapshot to compare against.</param>
        /// <returns>A comparison result indicating what changed.</returns>
        public SubscriptionSnapshotComparison CompareTo(SubscriptionStatusSnapshot other)
        {
            // This snapshot is the current state and other is the earlier one, so added means
            // present here but not in other.
            var result = new SubscriptionSnapshotComparison();

            // With no earlier snapshot every current ID is reported as added and the more detailed
            // checks are skipped.
            if (other == null)
            {
                // No previous data to compare against
                result.AddAddedSubscriptionIds(SubscriptionIds);
                result.ChangeType |= SubscriptionChangeType.DataRefreshed;
                return result;
            }

            // Check for billing status changes
            if (HasBillingIssues != other.HasBillingIssues)
            {
                // The before and after billing values are both recorded so handlers can tell
                // issues appearing from issues being resolved.
                result.ChangeType |= SubscriptionChangeType.BillingStatusChanged;
                result.BillingStatusChanged = true;
                result.PreviousHasBillingIssues = other.HasBillingIssues;
                result.CurrentHasBillingIssues = HasBillingIssues;
            }

            // Check for added subscriptions
            var otherIds = new HashSet<string>(other.SubscriptionIds);
            foreach (var id in SubscriptionIds)
            {
                if (!otherIds.Contains(id))
                {
                    result.AddAddedSubscriptionId(id);
                    result.ChangeType |= SubscriptionChangeType.SubscriptionAdded;
                }
            }

            // Check for removed subscriptions
            var currentIds = new HashSet<string>(SubscriptionIds);
            foreach (var otherId in other.SubscriptionIds)
            {
                if (!currentIds.Contains(otherId))
                {
                    result.AddRemovedSubscriptionId(otherId);
                    result.ChangeType |= SubscriptionChangeType.SubscriptionRemoved;
                }
            }

            // Check for status changes in existing subscriptions
            var otherSubscriptions = other.SubscriptionSnapshots.ToDictionary(s => s.Id);
            foreach (var current in SubscriptionSnapshots)
            {
                if (otherSubscriptions.TryGetValue(current.Id, out var previous))
                {
                    if (current.HasStatusChangedFrom(previous))
                    {
                        result.AddChangedSubscriptionId(current.Id);
                        result.ChangeType |= SubscriptionChangeType.StatusChanged;
                    }

                    if (current.HasLicenseStatusChangedFrom(previous))
                    {
                        // A subscription with both a status and a license change is listed only
                        // once.
                        if (!result.ChangedSubscriptionIds.Contains(current.Id))
                            result.AddChangedSubscriptionId(current.Id);

                        result.ChangeType |= SubscriptionChangeType.LicenseStatusChanged;
                    }
                }
            }

            return result;
        }
    }
}
