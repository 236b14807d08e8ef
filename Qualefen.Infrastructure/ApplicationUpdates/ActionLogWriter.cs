using System;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// Hands every log entry to a delegate, so the application can route them to its own log.
    /// </summary>
    public class ActionLogWriter : ILogWriter
    {
        private readonly Action<Severity, string, string, object[]> m_log;

        public ActionLogWriter(Action<Severity, string, string, object[]> log)
        {
            m_log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public void AddLogEntry(Severity severity, string source, string description, params object[] parameterValues)
        {
            m_log(severity, source, description, parameterValues);
        }
    }
}
