/*
 * Forwards each of the four ILicenseUpdateLogger levels to the static Log.Add with the matching
 * Severity value, passing source and message through unchanged. It keeps no state, so one instance
 * can serve every caller.
 */
using DordaVio.Diagnostics;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Configuration.Services
{
    /// <summary>
    /// Writes the licensing library's log messages to the DordaVio.Diagnostics log.
    /// </summary>
    public class LogWrapper : ILicenseUpdateLogger
    {
        public void LogDebug(string source, string message) => Log.Add(Severity.Debug, source, message);

        public void LogInformation(string source, string message) => Log.Add(Severity.Information, source, message);

        public void LogWarning(string source, string message) => Log.Add(Severity.Warning, source, message);

        public void LogError(string source, string message) => Log.Add(Severity.Error, source, message);
    }
}
