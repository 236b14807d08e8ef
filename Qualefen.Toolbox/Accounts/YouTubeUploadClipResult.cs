namespace Qualefen.Toolbox.Accounts
{
    /// <summary>
    /// Wraps the result of a YouTube upload task.
    /// </summary>
    public sealed class YouTubeUploadClipResult
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="YouTubeUploadClipResult"/> class.
        /// </summary>
        /// <param name="success">If the upload succeeded.</param>
        /// <param name="message">Any message.</param>
        /// <param name="youTubeId">The YouTube ID.</param>
        internal YouTubeUploadClipResult(bool success, string message, string youTubeId)
        {
            // Values are fixed at construction; the constructor is internal, so only this assembly
            // creates results.
            Success = success;
            Message = message;
            YouTubeId = youTubeId;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets if the upload succeeded.
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// Gets any message.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Gets the YouTube ID of the uploaded clip.
        /// </summary>
        public string YouTubeId { get; private set; }
        #endregion
    }
}
