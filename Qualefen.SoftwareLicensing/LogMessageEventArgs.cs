namespace Qualefen.SoftwareLicensing
{
    /// <summary>
    /// Contains information related to a log message.
    /// </summary>
    public class LogMessageEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogMessageEventArgs"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public LogMessageEventArgs(string message)
        {
            Message = message;
        }

        /// <summary>
        /// Gets the log message.
        /// </summary>
        public string Message { get; }
    }
}
