using System;
using System.Diagnostics.CodeAnalysis;

namespace Qualefen.Infrastructure {

    /// <summary>
    /// Contains information about the latest version.
    /// </summary>
    public class VersionInfo {

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public Version Version {
            // Built from the four manifest parts, so all four components are always set.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the download URL.
        /// </summary>
        /// <value>
        /// The download URL.
        /// </value>
        [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings")]
        public string DownloadUrl {
            // Held as given in the manifest; it is not checked to be a valid address.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description {
            // Text of the manifest Description element; may be empty.
            get;
            set;
        }
    }
}
