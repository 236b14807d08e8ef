namespace Qualefen.SoftwareLicensing
{
    /// <summary>
    /// Contains information related to an error message.
    /// </summary>
    public class ErrorMessageEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorMessageEventArgs"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public ErrorMessageEventArgs(string message)
        {
            // The message is stored as given; null is allowed.
            Message = message;
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        public string Message { get; }
    }
}
