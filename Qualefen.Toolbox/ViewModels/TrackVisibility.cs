namespace Qualefen.Toolbox.ViewModels
{
    /// <summary>
    /// The visibility of tracks in the user interface.
    /// </summary>
    public enum TrackVisibility
    {
        /// <summary>
        /// Show all tracks.
        /// </summary>
        All,
        /// <summary>
        /// Show just official tracks.
        /// </summary>
        Official,
        /// <summary>
        /// Show just user tracks.
        /// </summary>
        User
    }
}
