using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualefen.SoftwareLicensing.Configuration.Models
{
    /// <summary>
    /// Event arguments for subscription status change notifications.
    /// </summary>
    public class SubscriptionStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// This is a private copy of the caller's IDs, so later changes to the source sequence do
        /// not show through the event.
        /// </summary>
        private readonly List<string> m_changedSubscriptionIds;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriptionStatusChangedEventArgs"/> class.
        /// </summary>
        /// <param name="changeType">The type of subscription change detected.</param>
        /// <param name="changedSubscriptionIds">IDs of subscriptions that changed.</param>
        /// <param name="billingStatusChanged">Whether billing status changed.</param>
        /// <param name="hasBillingIssues">Whether any subscription has billing issues.</param>
        /// <param name="previousBillingIssues">Whether there were previous billing issues.</param>
        public SubscriptionStatusChangedEventArgs(
            SubscriptionChangeType changeType,
            IEnumerable<string> changedSubscriptionIds,
            bool billingStatusChanged,
            bool hasBillingIssues,
            bool previousBillingIssues)
        {
            // All values are fixed at construction, so handlers on any thread see the same data.
            ChangeType = changeType;
            // A null ID sequence becomes an empty list, so ChangedSubscriptionIds and HasChanges
            // never meet null.
            m_changedSubscriptionIds = new List<string>(changedSubscriptionIds ?? Enumerable.Empty<string>());
            // UTC is used so timestamps compare correctly across time-zone or daylight-saving
            // changes.
            Timestamp = DateTime.UtcNow;
            BillingStatusChanged = billingStatusChanged;
            HasBillingIssues = hasBillingIssues;
            PreviousBillingIssues = previousBillingIssues;
        }

        /// <summary>
        /// Gets the type of subscription change detected.
        /// </summary>
        public SubscriptionChangeType ChangeType { get; }

        /// <summary>
        /// Gets the subscription IDs that changed.
        /// </summary>
        public IEnumerable<string> ChangedSubscriptionIds => m_changedSubscriptionIds;

        /// <summary>
        /// Gets the timestamp of the change event.
        /// </summary>
        public DateTime Timestamp { get; }

        /// <summary>
        /// Gets a value indicating whether any changes were detected.
        /// </summary>
        public bool HasChanges => m_changedSubscriptionIds.Count > 0 || BillingStatusChanged;

        /// <summary>
        /// Gets a value indicating whether billing status changed (payment issues resolved or new issues detected).
        /// </summary>
        public bool BillingStatusChanged { get; }

        /// <summary>
        /// Gets a value indicating whether any subscription has billing issues.
        /// </summary>
        public bool HasBillingIssues { get; }

        /// <summary>
        /// Gets a value indicating whether there were previous billing issues (for change detection).
        /// </summary>
        public bool PreviousBillingIssues { get; }
    }
}
