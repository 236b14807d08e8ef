namespace Qualefen.Infrastructure.Logging
{
    /// <summary>
    /// Receives the log entries of the update services.
    /// </summary>
    public interface ILogWriter
    {
        /// <summary>
        /// Adds an entry; parameter values are inserted into the description at {0}, {1} etc.
        /// </summary>
        void AddLogEntry(Severity severity, string source, string description, params object[] parameterValues);
    }
}
