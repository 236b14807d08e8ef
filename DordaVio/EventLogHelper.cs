using System.Diagnostics;
using System.Security.Cryptography;

namespace DordaVio {
    public static class EventLogHelper {
        /// <summary>
        /// Writes the log.
        /// </summary>
        /// <param name="logSource">The <see cref="EventLog.Source"/> to write to.</param>
        /// <param name="logEntry">The message.</param>
        /// <param name="logType">the <see cref="EventLogEntryType"/>.</param>
        public static void WriteLog(string logName, string logSource, string logEntry, EventLogEntryType logType) {
            // Makes sure the source exists before writing to it.
            NewLog(logSource, logName);
            WriteLog(logSource, logEntry, logType);
        }

        /// <summary>
        /// Writes the log.
        /// </summary>
        /// <param name="logSource">The <see cref="EventLog.Source"/> to write to.</param>
        /// <param name="logEntry">The message.</param>
        /// <param name="logType">the <see cref="EventLogEntryType"/>.</param>
        public static void WriteLog(string logSource, string logEntry, EventLogEntryType logType) {
            // All failures are ignored, so a missing source or denied access loses the entry
            // silently.
            try {
                EventLog.WriteEntry(logSource, logEntry, logType);
            } catch { }
        }

        /// <summary>
        /// News the log.
        /// </summary>
        /// <param name="logSource">The log source.</param>
        /// <param name="logName">Name of the log.</param>
        public static void NewLog(string logSource, string logName) {
            try {
                // Creating a source usually needs administrator rights. If that fails, the catch
                // drops the error and skips the overflow policy too.
                if (!EventLog.SourceExists(logSource)) {
                    EventLog.CreateEventSource(logSource, logName);
                }

                var log = new EventLog();
                log.Source = logSource;
                // Old entries are overwritten once the log is full. The 7 is the retention day
                // count, which this policy does not use.
                log.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 7);
            } catch { }
        }


        /// <summary>
        /// Clears the log.
        /// </summary>
        /// <param name="logName">Name of the log.</param>
        public static void ClearLog(string logName) {
            try {
                EventLog log = new EventLog();
                log.Log = logName;
                log.Clear();
            } catch { }
        }

        /// <summary>
        /// Deletes the log.
        /// </summary>
        /// <param name="logName">Name of the log.</param>
        public static void DeleteLog(string logName) {
            try {
                EventLog.Delete(logName);
            } catch { }
        }
    }
}
