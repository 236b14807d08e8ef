namespace Qualefen.Infrastructure.ApplicationUpdates.XML
{
    using System.Collections.ObjectModel;
    using System.Windows.Markup;

    /// <summary>
    /// The definition of an application as defined in the Qualefen update downloads file
    /// </summary>
    [ContentProperty("Releases")]
    public class Application
    {
        /// <summary>
        /// Gets or sets the application name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the releases of the application
        /// </summary>
        public Collection<Release> Releases { get; set; } = new Collection<Release>();
    }
}
