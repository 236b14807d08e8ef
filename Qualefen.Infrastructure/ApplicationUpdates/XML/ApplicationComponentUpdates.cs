namespace Qualefen.Infrastructure.ApplicationUpdates.XML
{
    using System.Collections.ObjectModel;
    using System.Windows.Markup;

    /// <summary>
    /// The definition of component updates as defined in the Qualefen component updates downloads file
    /// </summary>
    [ContentProperty("Components")]
    public class ApplicationComponentUpdates
    {
        /// <summary>
        /// Gets the collection of components
        /// </summary>
        public Collection<ApplicationComponent> Components { get; set; } = new Collection<ApplicationComponent>();
    }
}
