namespace Qualefen.SoftwareLicensing.Interfaces
{
    /// <summary>
    /// Interface for logging events.
    /// </summary>
    public interface ILicenseUpdateLogger
    {
        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="source">Source of the message</param>
        /// <param name="message">Log message</param>
        void LogDebug(string source, string message);
        /// <summary>
        /// Logs an information message.
        /// </summary>
        /// <param name="source">Source of the message</param>
        /// <param name="message">Log message</param>
        void LogInformation(string source, string message);

        /// <summary>
        ///  Logs a warning message.
        /// </summary>
        /// <param name="source">Source of the message</param>
        /// <param name="message">Log message</param>
        void LogWarning(string source, string message);

        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="source">Source of the message</param>
        /// <param name="message">Log message</param>
        void LogError(string source, string message);
    }
}
