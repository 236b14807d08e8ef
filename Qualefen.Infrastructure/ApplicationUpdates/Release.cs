namespace Qualefen.Infrastructure.ApplicationUpdates.XML
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// The definition of an application release as defined in the Qualefen update downloads file
    /// </summary>
    public class Release
    {
        /// <summary>
        /// Gets or sets the source location of the release
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the major version number
        /// </summary>
        public int Major { get; set; }

        /// <summary>
        /// Gets or sets the minor version number
        /// </summary>
        public int Minor { get; set; }

        /// <summary>
        /// Gets or sets the build version number
        /// </summary>
        public int Build { get; set; }

        /// <summary>
        /// Gets or sets the patch version number
        /// </summary>
        public int Patch { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this release is a beta version
        /// </summary>
        public bool IsBeta { get; set; } = false;

        /// <summary>
        /// Gets the lowest versions of other applications that this release works with
        /// </summary>
        public Collection<MinimumApplicationVersion> MinimumApplicationVersions { get; set; } = new Collection<MinimumApplicationVersion>();
    }
}
