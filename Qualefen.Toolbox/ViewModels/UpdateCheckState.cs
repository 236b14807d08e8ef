namespace Qualefen.Toolbox.ViewModels
{
    /// <summary>
    /// Describes the state of the update check.
    /// </summary>
    public enum UpdateCheckState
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
        /// The current version is the latest.
        /// </summary>
        CurrentIsLatest,

        /// <summary>
        /// The current version is not the latest.
        /// </summary>
        UpdateIsAvailable,

        /// <summary>
        /// The current version could not be checked.
        /// </summary>
        Error
    }
}
