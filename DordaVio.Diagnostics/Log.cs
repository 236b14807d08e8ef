/*
 * Queues log entries from any thread and hands them to Added subscribers on one background thread.
 * Start sets s_running and creates that thread. Add only enqueues while running, then signals
 * s_newLogEvent. The thread wakes on that signal or on s_dieEvent, drains the whole queue under
 * its lock and raises Added once per entry, in queue order. End signals s_dieEvent and joins the
 * thread, which drains what is still queued and raises a last "Closing Log File" entry before it
 * exits. Subscribing, unsubscribing and raising share one lock object.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace DordaVio.Diagnostics
{
	public static class Log
	{
		#region EVENT

		/// <summary>
		/// The accessors take the same lock that OnAdded takes when it copies the delegate, so
		/// handlers can be added or removed on any thread while entries are being raised.
		/// </summary>
		public static event EventHandler<LogEventArgs> Added
		{
			add
			{
				lock (s_lockObjectAddedEvent)
				{
					s_added += value;
				}
			}
			remove
			{
				lock (s_lockObjectAddedEvent)
				{
					s_added -= value;
				}
			}
		}

		private static event EventHandler<LogEventArgs> s_added;

		#endregion EVENT

		private static bool s_running;

		private static readonly Queue<LogEventArgs> s_logEvents = new Queue<LogEventArgs>();
		private static Thread s_logEventThread;
		private static readonly AutoResetEvent s_dieEvent = new AutoResetEvent(false);
		private static readonly AutoResetEvent s_newLogEvent = new AutoResetEvent(false);
		private const int s_logWatchdogTimeout = 100;

		private const string s_source = "Log";
		private static readonly object s_lockObjectAddedEvent = new object();

		private static void StartLogThread()
		{
			s_logEventThread = new Thread(LogThreadProc);
			s_logEventThread.Name = "Log Event";
			s_logEventThread.Priority = ThreadPriority.BelowNormal;
			s_logEventThread.Start();
		}

		private static void StopLogThread()
		{
			if (s_logEventThread != null)
			{
				s_dieEvent.Set();
				s_logEventThread.Join();
				s_logEventThread = null;
			}
		}


		/// <summary>
		/// A second call while running does nothing, so only one log thread ever exists at a time.
		/// </summary>
		public static void Start()
		{
			if (!s_running)
			{
				s_running = true;
				Settings.Default.Upgrade();
				StartLogThread();
			}
		}

		public static void End()
		{
			if (s_running)
			{
				StopLogThread();
				s_running = false;
			}
		}

		/// <summary>
		/// Entries added before Start or after End are dropped. The description is not formatted
		/// here; that happens on the log thread when Description is first read.
		/// </summary>
		public static void Add(Severity severity, string source, string description, params object[] parameterValues)
		{
			if (s_running)
			{
				lock (s_logEvents)
				{
					s_logEvents.Enqueue(new LogEventArgs(DateTime.Now, severity, source, description, parameterValues));
				}
				s_newLogEvent.Set();
			}
		}

		/// <summary>
		/// An AggregateException is flattened by logging each inner exception through this same
		/// method. Any other exception becomes a Critical entry with its message and stack trace,
		/// followed by an "InnerException:" marker and its inner chain. A null exception throws.
		/// </summary>
		public static void Add(string source, Exception ex)
		{
			if (ex == null)
			{
				throw new ArgumentNullException("ex");
			}

			AggregateException aggregateException = ex as AggregateException;
			if (aggregateException != null)
			{
				foreach (Exception exception in aggregateException.InnerExceptions)
				{
					Add(source, exception);
				}
			}
			else
			{
				Add(Severity.Critical, source, "Exception: {0}\r\n{1}", ex.Message, ex.StackTrace);
				if (ex.InnerException != null)
				{
					Add(Severity.Critical, source, "InnerException:");
					Add(source, ex.InnerException);
				}
			}
		}

		private static void LogThreadProc()
		{
			WaitHandle[] waitHandles = { s_dieEvent, s_newLogEvent };

			bool running = true;

			while (running)
			{
				// WaitAny returns 0 for s_dieEvent and 1 for s_newLogEvent. The events auto-reset,
				// so several Adds made before the thread wakes give one wake-up, which is why the
				// whole queue is drained each time.
				int signalled = WaitHandle.WaitAny(waitHandles);

				if (s_logEvents.Count > 0)
				{
					LogEventArgs[] logEvents = null;

					lock (s_logEvents)
					{
						// The queue is copied and cleared under the lock, so handlers run outside
						// it and a slow handler does not block callers of Add.
						logEvents = new LogEventArgs[s_logEvents.Count];
						s_logEvents.CopyTo(logEvents, 0);
						s_logEvents.Clear();
					}

					foreach (LogEventArgs logEvent in logEvents)
					{
						// Reading Description formats it with its parameters, so the copy passed
						// to handlers carries the finished text.
						OnAdded(new LogEventArgs(logEvent.DateTime, logEvent.Severity, logEvent.Source, logEvent.Description));
					}

				}

				// The stop signal ends the loop only after this pass has drained the queue.
				if (signalled == 0)
				{
					running = false;
				}
			}

			OnAdded(new LogEventArgs(DateTime.Now, Severity.Information, s_source, "Closing Log File"));
		}

		/// <summary>
		/// The delegate is copied under the lock and invoked outside it. Handlers receive null as
		/// the sender.
		/// </summary>
		private static void OnAdded(LogEventArgs e)
		{
			EventHandler<LogEventArgs> temp = null;

			lock (s_lockObjectAddedEvent)
			{
				temp = s_added;
			}

			if (temp != null)
			{
				temp(null, e);
			}
		}

	}
}
