#region Using directives

using System;

#endregion

namespace Qualefen.Toolbox {
    /// <summary>
    /// Event args used by the ClipGenerationProgress event.
    /// </summary>
    public sealed class ClipGenerationProgressEventArgs : EventArgs {
        #region Constructor

        /// <summary>
        /// Internal, so only this assembly can raise progress.
        /// </summary>
        internal ClipGenerationProgressEventArgs(UInt32 progress) {
            Progress = progress;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the progress value.
        /// </summary>
        public UInt32 Progress { get; private set; }

        #endregion
    }
}
