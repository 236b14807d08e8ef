/*
 * Base for update lists that refresh on a background thread and bind to WPF views. Refresh stops
 * any running refresh and then starts a thread that calls the subclass's OnRefresh, stamps
 * LastCheckTime in UTC and raises FinishedChecking from that thread. Change notices are marshalled
 * to the captured dispatcher and dropped once the object is disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows.Threading;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
	public abstract class AvailableUpdates : IAvailableUpdates
	{

		/// <summary>
		/// Manual-reset, so once set it stays signalled for OnRefresh to see until Refresh resets
		/// it for the next run.
		/// </summary>
		protected readonly ManualResetEvent m_cancel = new ManualResetEvent(false);
		private DateTime m_lastCheckTime;
		private Thread m_refreshThread;
		protected readonly ILogWriter m_logWriter;
		private readonly string m_logSource;
		private readonly PropertyChangedEventArgs s_anyAvailableChangedEventArgs = new PropertyChangedEventArgs(nameof(AnyAvailable));

		protected AvailableUpdates(string logSource, ILogWriter logWriter)
		{
			m_logSource = logSource;
			m_logWriter = logWriter;
		}

		public abstract bool AnyAvailable { get; }

		public abstract event NotifyCollectionChangedEventHandler CollectionChanged;
		public abstract void Load();
		public abstract void Save();
		public abstract void Clear();
		public abstract void Remove(IAvailableUpdate update);

		#region IDisposable

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				CancelRefresh();
				IsDisposed = true;
			}
		}

		#endregion

		public event EventHandler AvailableUpdatesChanged;

		protected virtual void OnAvailableUpdatesChanged()
		{
			// When this is called off the dispatcher thread, the call is queued there and returns
			// without waiting.
			if (!s_dispatcher.CheckAccess())
			{
				s_dispatcher.BeginInvoke((Action)OnAvailableUpdatesChanged);
				return;
			}

			if (!IsDisposed)
			{
				AvailableUpdatesChanged?.Invoke(this, EventArgs.Empty);
				OnPropertyChanged(s_anyAvailableChangedEventArgs);
			}
		}

		private static readonly PropertyChangedEventArgs s_lastCheckTimePropertyChangedEventArgs = new PropertyChangedEventArgs(nameof(LastCheckTime));

		public DateTime LastCheckTime
		{
			get => m_lastCheckTime;

			protected set
			{
				if (value != m_lastCheckTime)
				{
					m_lastCheckTime = value;
					OnPropertyChanged(s_lastCheckTimePropertyChangedEventArgs);
				}
			}
		}

		public event EventHandler FinishedChecking;

		/// <summary>Refresh() will spin up a secondary thread that invokes OnRefresh() (on the host object).</summary>
		public void Refresh()
		{
			// Cancelling first keeps at most one refresh thread alive. The reset must come after
			// it, or the new thread would see the old cancel signal.
			CancelRefresh();
			m_cancel.Reset();
			m_refreshThread = new Thread(RefreshThreadProc)
			{
				Name = m_logSource + "." + nameof(RefreshThreadProc)
			};
			m_refreshThread.Start();
		}

		public void CancelRefresh()
		{
			if (m_refreshThread != null)
			{
				m_cancel.Set();
				// Join blocks the caller until OnRefresh returns, so it ends promptly only if
				// OnRefresh checks m_cancel.
				m_refreshThread.Join();
				m_refreshThread = null;
			}
		}

		private void RefreshThreadProc()
		{
			OnRefresh();
			// This runs even after a cancelled refresh, and its PropertyChanged fires on the
			// background thread.
			LastCheckTime = DateTime.UtcNow;
			FinishedChecking?.Invoke(this, EventArgs.Empty);
		}

		protected abstract void OnRefresh();

		[SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local")]
		protected void AddLogEntry(Severity severity, string description, params object[] parameterValues)
			=> m_logWriter?.AddLogEntry(severity, m_logSource, description, parameterValues);

		#region MEF\WPF Databinding

		public bool ContainsListCollection => true;

		public abstract IList GetList();

		public abstract IEnumerator GetEnumerator();

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(PropertyChangedEventArgs e) => PropertyChanged?.Invoke(this, e);

		#endregion

		/// <summary>
		/// Captures the dispatcher of whichever thread first touches this type.
		/// </summary>
		protected static readonly Dispatcher s_dispatcher = Dispatcher.CurrentDispatcher;

		protected bool IsDisposed { get; private set; }
	}
}
