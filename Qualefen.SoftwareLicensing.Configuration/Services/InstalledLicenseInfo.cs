using System.Collections.Generic;

namespace Qualefen.SoftwareLicensing.Configuration.Services
{
    /// <summary>
    /// Information about an installed licence container
    /// </summary>
    public class InstalledLicenseInfo
    {
        /// <summary>
        /// Licence container identifier
        /// </summary>
        public string ContainerId { get; set; }

        /// <summary>
        /// Product ID
        /// </summary>
        public string ProductId { get; set; }

        /// <summary>
        /// Product name
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// All product IDs in this container (for multi-product containers)
        /// </summary>
        public List<string> ProductIds { get; set; }

        /// <summary>
        /// Indicates if the license was locked to a different machine (fingerprint changed)
        /// </summary>
        public bool MachineFingerprintChanged { get; set; }
    }
}
