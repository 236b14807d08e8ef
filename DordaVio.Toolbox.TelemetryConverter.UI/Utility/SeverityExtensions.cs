/*
 * Converts severities from the update service's logging into the Diagnostics severities that Log
 * uses.
 */
using DordaVio.Diagnostics;

namespace DordaVio.Toolbox.TelemetryConverter.UI.Utility
{
    public static class SeverityExtensions
    {
        /// <summary>
        /// Maps a severity of the update service's log to the application log's.
        /// </summary>
        public static Severity ToCorePcSeverity(this Qualefen.Infrastructure.Logging.Severity severity)
        {
            switch (severity)
            {
                case Qualefen.Infrastructure.Logging.Severity.Critical: return Severity.Critical;
                case Qualefen.Infrastructure.Logging.Severity.Error: return Severity.Error;
                case Qualefen.Infrastructure.Logging.Severity.Warning: return Severity.Warning;
                case Qualefen.Infrastructure.Logging.Severity.Information: return Severity.Information;
                // Every other value, whether named or not, falls through to Debug, so any input
                // still yields a severity.
                default: return Severity.Debug;
            }
        }
    }
}
