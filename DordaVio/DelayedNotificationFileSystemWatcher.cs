/*
 * Collapses bursts of file-system events in one folder into a single FileSystemChanged
 * notification raised after a delay. Start hooks all four watcher events to one handler, which
 * arms a one-shot timer under m_timerLock only if none is pending; the timer callback takes and
 * clears that field, disposes the timer and raises the event. Stop unhooks the handlers and
 * cancels any pending timer. After Dispose, Start and Stop throw ObjectDisposedException.
 */
using System;
using System.IO;
using System.Threading;

namespace DordaVio
{
    /// <summary>
    /// A class that encapsulates a delayed <see cref="FileSystemWatcher"/> instance.
    /// </summary>
    public sealed class DelayedNotificationFileSystemWatcher : IDisposable
    {
        /// <summary>
        /// Milliseconds, used as the timer's due time.
        /// </summary>
        private readonly int m_delay;
        private FileSystemWatcher m_watcher;
        /// <summary>
        /// Null while no notification is pending; non-null means one is already scheduled.
        /// </summary>
        private Timer m_actionsTimer;
        private readonly object m_timerLock = new object();

        /// <summary>
        /// Creates a new <see cref="DelayedNotificationFileSystemWatcher"/>.
        /// </summary>
        /// <param name="folderPath">The folder path to observe.</param>
        /// <param name="delay">The delay.</param>
        public DelayedNotificationFileSystemWatcher(string folderPath, int delay)
        {
            m_delay = delay;
            m_watcher = new FileSystemWatcher(folderPath);
        }

        public void Dispose()
        {
            this.Stop();
            m_watcher.Dispose();
            m_watcher = null;
        }

        public void Start()
        {
            if (m_watcher == null)
                throw new ObjectDisposedException("DelayedNotificationFileSystemWatcher");

            // The OR adds file-name and last-write changes to whatever filters are already set.
            m_watcher.NotifyFilter = m_watcher.NotifyFilter
                | NotifyFilters.FileName
                | NotifyFilters.LastWrite
                | NotifyFilters.LastWrite;

            m_watcher.Created += new FileSystemEventHandler(m_watcher_Updated);
            m_watcher.Changed += new FileSystemEventHandler(m_watcher_Updated);
            m_watcher.Renamed += new RenamedEventHandler(m_watcher_Updated);
            m_watcher.Deleted += new FileSystemEventHandler(m_watcher_Updated);

            m_watcher.EnableRaisingEvents = true;
        }

        public void Stop()
        {
            if (m_watcher == null)
                throw new ObjectDisposedException("DelayedNotificationFileSystemWatcher");

            // Removing a freshly created delegate works because delegate equality compares target
            // and method.
            m_watcher.Created -= new FileSystemEventHandler(m_watcher_Updated);
            m_watcher.Changed -= new FileSystemEventHandler(m_watcher_Updated);
            m_watcher.Renamed -= new RenamedEventHandler(m_watcher_Updated);
            m_watcher.Deleted -= new FileSystemEventHandler(m_watcher_Updated);

            m_watcher.EnableRaisingEvents = false;

            lock (m_timerLock)
            {
                if (m_actionsTimer != null)
                {
                    m_actionsTimer.Dispose();
                    m_actionsTimer = null;
                }
            }
        }

        public event EventHandler FileSystemChanged;

        private void OnFileSystemChanged()
        {
            // The local copy keeps the handler list from turning null between the check and the
            // call.
            var receivers = FileSystemChanged;

            if (receivers != null)
            {
                receivers(this, EventArgs.Empty);
            }
        }

        private void m_watcher_Updated(object sender, FileSystemEventArgs e)
        {
            lock (m_timerLock)
            {
                // Events arriving while a timer is pending are absorbed: with a delay of 500,
                // events at 0, 100 and 300 ms yield one notification at about 500 ms.
                if (m_actionsTimer == null)
                {
                    // Infinite period makes the timer fire once; the callback is static, so the
                    // instance travels as state.
                    m_actionsTimer = new Timer(m_actionsTimer_Callback, this, m_delay, Timeout.Infinite);
                }
            }
        }

        private static void m_actionsTimer_Callback(object state)
        {
            DelayedNotificationFileSystemWatcher that = (DelayedNotificationFileSystemWatcher)state;

            Timer timer;
            // Clearing the field under the lock lets the next event arm a new timer and keeps Stop
            // and this callback from both disposing it.
            lock (that.m_timerLock)
            {
                timer = that.m_actionsTimer;
                that.m_actionsTimer = null;
            }

            // Null when Stop already disposed and cleared the timer.
            if (timer == null)
                return;

            timer.Dispose();

            that.OnFileSystemChanged();
        }
    }
}
