namespace Qualefen.Infrastructure.ApplicationUpdates.XML
{
    using System.Collections.ObjectModel;
    using System.Windows.Markup;

    /// <summary>
    /// The definition of an application component as defined in the Qualefen component updates downloads file
    /// </summary>
    [ContentProperty("Releases")]
    public class ApplicationComponent
    {
        /// <summary>
        /// Gets or sets the component name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether releases of different major.minor versions install side by side
        /// </summary>
        public bool AllowSideBySideInstallation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether installing a release requires the application to restart
        /// </summary>
        public bool RequiresApplicationRestart { get; set; }

        /// <summary>
        /// Gets the releases of the component
        /// </summary>
        public Collection<Release> Releases { get; set; } = new Collection<Release>();
    }
}
