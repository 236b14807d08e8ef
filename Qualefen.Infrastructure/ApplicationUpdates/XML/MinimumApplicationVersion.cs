namespace Qualefen.Infrastructure.ApplicationUpdates.XML
{
    /// <summary>
    /// The lowest version of an application that a release works with
    /// </summary>
    public class MinimumApplicationVersion
    {
        /// <summary>
        /// Gets or sets the application name
        /// </summary>
        public string Name { get; set; }

        public int Major { get; set; }

        public int Minor { get; set; }

        public int Build { get; set; }

        public int Patch { get; set; }
    }
}
