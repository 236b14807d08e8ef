namespace Qualefen.Infrastructure.ApplicationUpdates.XML
{
    using System.Collections.ObjectModel;
    using System.Windows.Markup;

    /// <summary>
    /// The definition of application updates as defined in the Qualefen updates downloads file
    /// </summary>
    [ContentProperty("Applications")]
    public class Updates
    {
        /// <summary>
        /// Gets the collection of applications
        /// </summary>
        public Collection<Application> Applications { get; set; } = new Collection<Application>();
    }
}
