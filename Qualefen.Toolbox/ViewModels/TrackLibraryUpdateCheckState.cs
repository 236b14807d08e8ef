namespace Qualefen.Toolbox.ViewModels
{
    /// <summary>
    /// Describes the state of the track library update check.
    /// </summary>
    public enum TrackLibraryUpdateCheckState
    {
        /// <summary>
        /// Updates have not yet been checked.
        /// </summary>
        NotStarted,

        /// <summary>
        /// The network interaction required to check for updates is in progress.
        /// </summary>
        InProgress,

        /// <summary>
        /// The current library version is the latest.
        /// </summary>
        CurrentIsLatest,

        /// <summary>
        /// The current library version is not the latest.
        /// </summary>
        UpdateIsAvailable,

        /// <summary>
        /// The current library could not be checked.
        /// </summary>
        Error,

        /// <summary>
        /// The track library is of a version which requires a newer version of the Toolbox.
        /// </summary>
        LatestLibraryRequiresNewerToolbox
    }
}
