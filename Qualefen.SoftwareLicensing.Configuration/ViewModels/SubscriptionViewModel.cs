using System;
using System.Linq;
using Qualefen.Subscriptions.Service.Client;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
    /// <summary>
    /// View model for a single subscription in the subscription list
    /// </summary>
    public class SubscriptionViewModel : NotificationObject
    {
        private SubscriptionDetailsItem m_subscription;
        private bool m_isActiveOnThisMachine;
        private bool m_isActiveOnDifferentMachine;
        private bool m_machineFingerprintChanged;
        private string m_activeProtectionKeyId;
        private LicenseDetailsItem m_activeLicense;
        private bool m_isExpiringSoon;

        /// <summary>
        /// Gets the underlying subscription data
        /// </summary>
        public SubscriptionDetailsItem Subscription
        {
            get
            {
                return m_subscription;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="subscription">Subscription data</param>
        public SubscriptionViewModel(SubscriptionDetailsItem subscription)
        {
            m_subscription = subscription ?? throw new ArgumentNullException(nameof(subscription));
        }

        /// <summary>
        /// Gets the product name for this subscription
        /// </summary>
        public string ProductName
        {
            get
            {
                return m_subscription.ProductName;
            }
        }

        /// <summary>
        /// Gets or sets whether this subscription is active on this machine
        /// </summary>
        public bool IsActiveOnThisMachine
        {
            get
            {
                return m_isActiveOnThisMachine;
            }
            set
            {
                if (m_isActiveOnThisMachine != value)
                {
                    m_isActiveOnThisMachine = value;
                    OnPropertyChanged("IsActiveOnThisMachine");
                    // ActivationStatus, CanActivateOnThisMachine and CanDeactivateFromThisMachine
                    // are computed from this flag, so bound views need these extra notifications
                    // to refresh.
                    OnPropertyChanged("ActivationStatus");
                    OnPropertyChanged("CanActivateOnThisMachine");
                    OnPropertyChanged("CanDeactivateFromThisMachine");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether this subscription is active on a different machine
        /// </summary>
        public bool IsActiveOnDifferentMachine
        {
            get
            {
                return m_isActiveOnDifferentMachine;
            }
            set
            {
                if (m_isActiveOnDifferentMachine != value)
                {
                    m_isActiveOnDifferentMachine = value;
                    OnPropertyChanged("IsActiveOnDifferentMachine");
                    // Only ActivationStatus reads this flag. The activate and deactivate rules
                    // ignore activity on other machines.
                    OnPropertyChanged("ActivationStatus");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the machine fingerprint has changed (hardware change detected)
        /// </summary>
        public bool MachineFingerprintChanged
        {
            get
            {
                return m_machineFingerprintChanged;
            }
            set
            {
                if (m_machineFingerprintChanged != value)
                {
                    m_machineFingerprintChanged = value;
                    OnPropertyChanged("MachineFingerprintChanged");
                    OnPropertyChanged("ActivationStatus");
                    // CanActivateOnThisMachine also reads this flag but is not raised here. It is
                    // still refreshed when this changes through SetDeviceActivationStatus or
                    // ClearDeviceActivationStatus, because ActiveLicense is assigned in those
                    // calls.
                    OnPropertyChanged("RequiresReactivation");
                }
            }
        }

        /// <summary>
        /// Gets a status string showing activation state and any issues
        /// </summary>
        public string ActivationStatus
        {
            get
            {
                // The fingerprint check must come before the plain active check, or a changed
                // machine would show "Active on this machine". A changed fingerprint alone,
                // without activation here, falls through to the other states.
                if (IsActiveOnThisMachine && MachineFingerprintChanged)
                {
                    return "Hardware change detected.";
                }
                else if (IsActiveOnThisMachine)
                {
                    return "Active on this machine";
                }
                else if (IsActiveOnDifferentMachine)
                {
                    return "Active on different machine";
                }
                else
                {
                    return "Not active";
                }
            }
        }

        /// <summary>
        /// Gets whether reactivation is required (active here but the fingerprint changed)
        /// </summary>
        public bool RequiresReactivation
        {
            get
            {
                return IsActiveOnThisMachine && MachineFingerprintChanged;
            }
        }

        /// <summary>
        /// Gets the subscription status display text
        /// </summary>
        public string SubscriptionStatus
        {
            get
            {
                string status = string.Empty;

                if (Subscription != null && !string.IsNullOrEmpty(Subscription.Status))
                {
                    // Upper-cases only the first letter and turns underscores into spaces, so a
                    // raw status of "past_due" displays as "Past due".
                    status = char.ToUpper(Subscription.Status[0]) + Subscription.Status.Substring(1);
                    status = status.Replace("_", " ");

                    // The explicit expiry date is added only for subscriptions that will not renew
                    // and are not already expired or canceled. These comparisons use the raw
                    // lowercase status, not the reformatted text.
                    if (Subscription.AutoRenew == false && Subscription.Status != "expired" && Subscription.Status != "canceled")
                    {
                        if (Subscription.ExpiryDate != null)
                        {
                            status = string.Format("{0}\nExpires on {1:yyyy-MM-dd}", status, Subscription.ExpiryDate.Value);
                        }
                    }

                    // The countdown warning is appended beneath the status, so the status, an
                    // expiry date and a warning can appear on up to three lines.
                    if (!string.IsNullOrEmpty(ExpiryWarningText))
                    {
                        status += "\n" + ExpiryWarningText;
                    }
                }

                return status;
            }
        }

        /// <summary>
        /// Gets or sets the protection key ID for the active license on this machine
        /// </summary>
        public string ActiveProtectionKeyId
        {
            get
            {
                return m_activeProtectionKeyId;
            }
            set
            {
                if (m_activeProtectionKeyId != value)
                {
                    m_activeProtectionKeyId = value;
                    OnPropertyChanged("ActiveProtectionKeyId");
                }
            }
        }

        /// <summary>
        /// Gets or sets the active license details for this machine
        /// </summary>
        public LicenseDetailsItem ActiveLicense
        {
            get
            {
                return m_activeLicense;
            }
            set
            {
                if (m_activeLicense != value)
                {
                    m_activeLicense = value;
                    OnPropertyChanged("ActiveLicense");
                    OnPropertyChanged("ActiveEntitlementId");
                    // Deactivation needs both the active flag and a license, so changing the
                    // license alone can change which actions are offered.
                    OnPropertyChanged("CanActivateOnThisMachine");
                    OnPropertyChanged("CanDeactivateFromThisMachine");
                }
            }
        }

        /// <summary>
        /// Gets the entitlement ID for the active license on this machine
        /// </summary>
        public int? ActiveEntitlementId
        {
            get
            {
                return m_activeLicense?.EntitlementId;
            }
        }

        /// <summary>
        /// Gets whether this subscription can be activated on this machine
        /// </summary>
        public bool CanActivateOnThisMachine
        {
            get
            {
                // Activation is offered only when the subscription has at least one license, is
                // not already active here and no hardware change is pending. A null or empty
                // Licenses collection yields false rather than throwing.
                return !IsActiveOnThisMachine && !MachineFingerprintChanged && m_subscription?.Licenses?.Any() == true;
            }
        }

        /// <summary>
        /// Gets whether this subscription can be deactivated from this machine
        /// </summary>
        public bool CanDeactivateFromThisMachine
        {
            get
            {
                return IsActiveOnThisMachine && m_activeLicense != null;
            }
        }

        /// <summary>
        /// Gets or sets whether this subscription is expiring soon
        /// </summary>
        public bool IsExpiringSoon
        {
            get
            {
                return m_isExpiringSoon;
            }
            set
            {
                if (m_isExpiringSoon != value)
                {
                    m_isExpiringSoon = value;
                    OnPropertyChanged("IsExpiringSoon");
                    OnPropertyChanged("ExpiryWarningText");
                    // SubscriptionStatus embeds the warning text, so both must be re-raised.
                    OnPropertyChanged("SubscriptionStatus");
                }
            }
        }

        /// <summary>
        /// Gets the expiry warning text
        /// </summary>
        public string ExpiryWarningText
        {
            get
            {
                string warningText = string.Empty;

                if (IsExpiringSoon)
                {
                    // With no expiry date the warning stays empty even when IsExpiringSoon is set.
                    if (Subscription.ExpiryDate.HasValue)
                    {
                        var timeUntilExpiry = Subscription.ExpiryDate.Value - DateTimeOffset.UtcNow;
                        // The cast truncates toward zero, so 1.9 days left gives 1 ("tomorrow")
                        // and 0.5 days gives 0, which is reported as expired or overdue just as a
                        // date already past is.
                        var daysUntilExpiry = (int)timeUntilExpiry.TotalDays;

                        if (daysUntilExpiry <= 0)
                        {
                            // AutoRenew is compared with false explicitly, so an unknown (null)
                            // AutoRenew is worded as a renewal, not an expiry.
                            warningText = Subscription.AutoRenew == false ? "Expired" : "Renewal overdue";
                        }
                        else if (daysUntilExpiry == 1)
                        {
                            warningText = Subscription.AutoRenew == false ? "Expires tomorrow" : "Renews tomorrow";
                        }
                        else
                        {
                            warningText = Subscription.AutoRenew == false ? $"Expires in {daysUntilExpiry} days" : $"Renews in {daysUntilExpiry} days";
                        }
                    }
                }

                return warningText;
            }
        }

        /// <summary>
        /// Updates the subscription data with fresh information from the service
        /// </summary>
        /// <param name="updatedSubscription">Updated subscription data</param>
        public void UpdateSubscriptionData(SubscriptionDetailsItem updatedSubscription)
        {
            if (updatedSubscription == null)
            {
                throw new ArgumentNullException(nameof(updatedSubscription));
            }

            // A view model is tied to one subscription for its whole life, and data for a
            // different Id is rejected rather than silently swapping the row's identity.
            if (m_subscription.Id != updatedSubscription.Id)
            {
                throw new ArgumentException("Cannot update subscription: IDs do not match (current: " + m_subscription.Id + ", new: " + updatedSubscription.Id + ")");
            }

            // Activation state is kept across the refresh. Only properties computed from the
            // subscription data are re-raised.
            m_subscription = updatedSubscription;

            // Notify that subscription data has changed
            OnPropertyChanged("Subscription");
            OnPropertyChanged("ProductName");
            OnPropertyChanged("SubscriptionStatus");
            OnPropertyChanged("CanActivateOnThisMachine");
            OnPropertyChanged("ExpiryWarningText");
        }

        /// <summary>
        /// Sets the device activation status for this subscription on this machine
        /// </summary>
        /// <param name="isActive">Whether this subscription is active on this machine</param>
        /// <param name="protectionKeyId">The protection key ID if active</param>
        /// <param name="activeLicense">The active license details if available</param>
        /// <param name="isActiveElsewhere">Whether this subscription is active on a different machine</param>
        /// <param name="fingerprintChanged">Whether the machine fingerprint has changed</param>
        public void SetDeviceActivationStatus(bool isActive, string protectionKeyId, LicenseDetailsItem activeLicense, bool isActiveElsewhere = false, bool fingerprintChanged = false)
        {
            // Each setter raises notifications only on an actual change, so repeating the same
            // state causes no UI churn. The intermediate combinations are briefly visible to
            // listeners while the properties are assigned in turn.
            IsActiveOnThisMachine = isActive;
            ActiveProtectionKeyId = protectionKeyId;
            ActiveLicense = activeLicense;
            IsActiveOnDifferentMachine = isActiveElsewhere;
            MachineFingerprintChanged = fingerprintChanged;
        }

        /// <summary>
        /// Clears the device activation status
        /// </summary>
        public void ClearDeviceActivationStatus()
        {
            // Returns every activation field to its default, leaving the subscription showing "Not
            // active" with only activation possibly offered.
            IsActiveOnThisMachine = false;
            ActiveProtectionKeyId = null;
            ActiveLicense = null;
            IsActiveOnDifferentMachine = false;
            MachineFingerprintChanged = false;
        }
    }
}
