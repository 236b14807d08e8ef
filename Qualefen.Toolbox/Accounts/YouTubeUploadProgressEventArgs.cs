using System;

namespace Qualefen.Toolbox.Accounts
{
    /// <summary>
    /// Wraps the event args for the progress of a YouTube upload task.
    /// </summary>
    public sealed class YouTubeUploadProgressEventArgs : EventArgs
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="YouTubeUploadProgressEventArgs"/> class.
        /// </summary>
        /// <param name="progress">The progress.</param>
        internal YouTubeUploadProgressEventArgs(int progress)
        {
            // The value is passed through unchanged; its range is set by the code that raises the
            // event.
            Progress = progress;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the progress.
        /// </summary>
        public int Progress { get; private set; }
        #endregion
    }
}
