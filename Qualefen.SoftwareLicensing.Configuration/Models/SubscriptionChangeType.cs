using System;

namespace Qualefen.SoftwareLicensing.Configuration.Models
{
    /// <summary>
    /// Indicates the type of subscription change detected.
    /// </summary>
    [Flags]
    public enum SubscriptionChangeType
    {
        /// <summary>
        /// No changes detected.
        /// </summary>
        None = 0,

        /// <summary>
        /// New subscriptions were added.
        /// </summary>
        SubscriptionAdded = 1,

        /// <summary>
        /// Subscriptions were removed.
        /// </summary>
        SubscriptionRemoved = 2,

        /// <summary>
        /// Subscription status changed (expired, active, cancelled, etc.).
        /// </summary>
        StatusChanged = 3,

        /// <summary>
        /// Billing status changed (payment issues detected or resolved).
        /// </summary>
        BillingStatusChanged = 4,

        /// <summary>
        /// License count changed within subscriptions.
        /// </summary>
        LicenseStatusChanged = 5,

        /// <summary>
        /// General refresh without specific changes detected.
        /// </summary>
        DataRefreshed = 6
    }
}
