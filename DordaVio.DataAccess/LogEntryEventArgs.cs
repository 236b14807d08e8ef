using System;

namespace DordaVio.DataAccess
{
    /// <summary>
    /// Represents a log entry event.
    /// </summary>
    public sealed class LogEntryEventArgs : EventArgs
    {
        #region [ Members ]

        // Fields
        private string m_logEntry;

        #endregion

        #region [ Constructors ]

        /// <summary>
        /// Initializes a <see cref="LogEntryEventArgs"/>.
        /// </summary>
        public LogEntryEventArgs(string logEntry)
        {
            // The entry is stored as given, so a null or empty string reaches listeners unchanged.
            m_logEntry = logEntry;
        }

        #endregion

        #region [ Properties ]

        /// <summary>
        /// Gets the log entry.
        /// </summary>
        public string LogEntry
        {
            get
            {
                return m_logEntry;
            }
        }
        #endregion
    }
}
