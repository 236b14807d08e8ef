namespace Qualefen.Toolbox.Accounts
{
    /// <summary>
    /// The result of uploading a clip to Qualefen Live.
    /// </summary>
    public sealed class QualefenLiveUploadClipResult
    {
        #region Internal Constructor

        /// <summary>
        /// Creates an instance of the QualefenLiveUploadClipResult object.
        /// </summary>
        /// <param name="success">A flag indicating whether or not the upload succeeded.</param>
        /// <param name="message">A message indicating why the upload failed.</param>
        /// <param name="url">The URL of the clip on Qualefen Live.</param>
        internal QualefenLiveUploadClipResult(bool success, string message, string url)
        {
            // These properties are assigned only here, so a result never changes after it is
            // constructed.
            Success = success;
            Message = message;
            // Callers that fail pass an empty string here rather than null.
            QualefenLiveUrl = url;
        }

        #endregion // Internal Constructor

        #region Public Properties

        /// <summary>
        /// True if the result was successful, false otherwise.
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// The error message of an unsuccessful result, empty if Success is true.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// The URL of the clip on Qualefen Live.
        /// </summary>
        public string QualefenLiveUrl { get; private set; }

        #endregion // Public Properties
    }
}
