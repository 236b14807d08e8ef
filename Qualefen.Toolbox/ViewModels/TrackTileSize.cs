namespace Qualefen.Toolbox.ViewModels
{
    /// <summary>
    /// The size of track tiles when shown in an interface.
    /// </summary>
    public enum TrackTileSize
    {
        /// <summary>
        /// Very small, like the icon on a book-spine, and not really readable.
        /// </summary>
        Small,
        /// <summary>
        /// Large, like the cover of a book-spine, and very readable.
        /// </summary>
        Large
    }
}
