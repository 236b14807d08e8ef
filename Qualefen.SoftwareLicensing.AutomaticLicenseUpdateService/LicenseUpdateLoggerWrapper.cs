using Qualefen.SoftwareLicensing.Interfaces;
using DordaVio.Diagnostics;

namespace Qualefen.SoftwareLicensing.AutomaticLicenseUpdateService
{
    /// <summary>
    /// Provides a wrapper for logging license update messages, adapting the DordaVio.Diagnostics logging system to the application's logging interface.
    /// </summary>
    public class LicenseUpdateLoggerWrapper : ILicenseUpdateLogger
    {
        /// <summary>
        /// Logs a debug message to the DordaVio.Diagnostics log.
        /// </summary>
        /// <param name="source">The source of the log message, typically the name of the class or method.</param>
        /// <param name="message">The log message content.</param>
        public void LogDebug(string source, string message)
        {
            Log.Add(Severity.Debug, source, message);
        }

        /// <summary>
        /// Logs an informational message to the DordaVio.Diagnostics log.
        /// </summary>
        /// <param name="source">The source of the log message, typically the name of the class or method.</param>
        /// <param name="message">The log message content.</param>
        public void LogInformation(string source, string message)
        {
            // Each method maps one interface level onto one Severity value and passes source and
            // message through unchanged, so callers control all text and formatting.
            Log.Add(Severity.Information, source, message);
        }

        /// <summary>
        /// Logs a warning message to the DordaVio.Diagnostics log.
        /// </summary>
        /// <param name="source">The source of the log message, typically the name of the class or method.</param>
        /// <param name="message">The log message content.</param>
        public void LogWarning(string source, string message)
        {
            Log.Add(Severity.Warning, source, message);
        }

        /// <summary>
        /// Logs an error message to the DordaVio.Diagnostics log.
        /// </summary>
        /// <param name="source">The source of the log message, typically the name of the class or method.</param>
        /// <param name="message">The log message content.</param>
        public void LogError(string source, string message)
        {
            Log.Add(Severity.Error, source, message);
        }
    }
}
