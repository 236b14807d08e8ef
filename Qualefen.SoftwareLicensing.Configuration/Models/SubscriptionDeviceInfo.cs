using Qualefen.SoftwareLicensing.Configuration.Services;
using Qualefen.Subscriptions.Service.Client;

namespace Qualefen.SoftwareLicensing.Configuration.Models
{
    /// <summary>
    /// Represents subscription information augmented with device-specific license data.
    /// </summary>
    public class SubscriptionDeviceInfo
    {
        /// <summary>
        /// Gets or sets the subscription details from the API.
        /// </summary>
        public SubscriptionDetailsItem Subscription { get; set; }

        /// <summary>
        /// Gets or sets the active license for the device, if one matches.
        /// </summary>
        public LicenseDetailsItem ActiveLicense { get; set; }

        /// <summary>
        /// Gets or sets the installed license information from protection keys.
        /// </summary>
        public InstalledLicenseInfo InstalledLicenseInfo { get; set; }

        /// <summary>
        /// Determines whether this subscription is currently active on this device.
        /// </summary>
        public bool IsActiveOnCurrentDevice => InstalledLicenseInfo != null && ActiveLicense != null;
    }
}
