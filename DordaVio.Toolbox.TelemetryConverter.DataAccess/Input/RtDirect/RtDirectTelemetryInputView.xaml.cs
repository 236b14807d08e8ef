/*
 * Backs a view for choosing the server, port and source of a direct real-time connection, and
 * writes every choice straight into the input's settings. Sources are fetched on demand:
 * RefreshSources opens a temporary reader, asks it for sources and starts a ten-second timer.
 * Whichever comes first, the reader's source list or the timeout, ends the attempt through
 * StopRefreshing, which disposes the reader and stops the timer. Changing the server or port
 * cancels any running attempt and empties the list, because the list belonged to the old endpoint.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DordaVio.Toolbox.TelemetryConverter.DataAccess.Input.RtDirect
{
	internal class RtDirectTelemetryInputViewModel : System.ComponentModel.INotifyPropertyChanged, IDisposable
	{

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		DordaVio.DataAccess.DirectConnectionRTReader m_reader;
		System.Windows.Threading.DispatcherTimer m_timer;
		readonly List<string> m_sources = new List<string>();

		internal RtDirectTelemetryInputViewModel(RtDirectTelemetryInput input)
		{
			this.Input = input;
			this.RevertPort = new Qualefen.UI.SimpleCommand(this.OnRevertPort, this.OnCanRevertPort);
			this.RefreshSources = new Qualefen.UI.SimpleCommand(this.OnRefreshSources, this.OnCanRefreshSources);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposing ends any fetch that is still running.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.StopRefreshing();
			}
		}

		public String Server
		{
			get
			{
				return this.Input.Settings.Server;
			}
			set
			{
				if (value != this.Server)
				{
					this.StopRefreshing();
					this.Input.Settings.Server = value;
					this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Server)));
					this.m_sources.Clear();
					this.OnSourcesChanged();
				}
			}
		}

		public UInt16 Port
		{
			get
			{
				return this.Input.Settings.Port;
			}
			set
			{
				if (value != this.Port)
				{
					this.StopRefreshing();
					this.Input.Settings.Port = value;
					this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Port)));
					this.m_sources.Clear();
					this.OnSourcesChanged();
					this.RevertPort.RaiseCanExecuteChanged();
				}
			}
		}

		public RtDirectTelemetryInput Input { get; }

		private bool m_updatingSources;

		/// <summary>
		/// Lists the fetched sources, then the selected source if it is not among them. A stored
		/// selection therefore still appears before a refresh or after one that did not return it.
		/// </summary>
		public IEnumerable<String> Sources
		{
			get
			{
				foreach (String item in this.m_sources)
				{
					yield return item;
				}

				if (!string.IsNullOrEmpty(this.SelectedSource) && !this.m_sources.Contains(this.SelectedSource))
				{
					yield return this.SelectedSource;
				}
			}
		}

		/// <summary>
		/// While the Sources notification is raised, SelectedSource ignores writes, so a bound list
		/// replacing its items cannot overwrite the stored selection.
		/// </summary>
		private void OnSourcesChanged()
		{
			this.m_updatingSources = true;
			this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Sources)));
			this.m_updatingSources = false;
		}

		public String SelectedSource
		{
			get
			{
				return this.Input.Settings.Source;
			}
			set
			{
				if (!this.m_updatingSources && value != this.SelectedSource)
				{
					this.Input.Settings.Source = value;
					this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(SelectedSource)));
					this.OnSourcesChanged();
				}
			}
		}

		public Qualefen.UI.SimpleCommand RevertPort { get; }
		public Qualefen.UI.SimpleCommand RefreshSources { get; }

		/// <summary>
		/// RevertPort is disabled while the port already equals 51414, the value it sets.
		/// </summary>
		private bool OnCanRevertPort()
		{
			return this.Port != 51414;
		}

		private void OnRevertPort()
		{
			this.Port = 51414;
		}

		private bool OnCanRefreshSources()
		{
			// Disabled without a server, with port zero, or while a fetch is running (timer
			// enabled).
			return !String.IsNullOrEmpty(this.Server) && this.Port != 0 && this.m_timer?.IsEnabled != true;
		}

		private void OnRefreshSources()
		{
			// Does nothing while a reader is open. StopRefreshing clears it so that the next
			// refresh can connect again.
			if (this.m_reader == null)
			{
				DordaVio.DataAccess.DirectConnectionRTReaderSettings settings = new DordaVio.DataAccess.DirectConnectionRTReaderSettings()
				{
					RequestWatchData = false,
				};

				this.m_reader = (DordaVio.DataAccess.DirectConnectionRTReader)DordaVio.DataAccess.DirectConnectionRTReader.Connect(settings, this.Input.Settings.Server, this.Input.Settings.Port);
				this.m_reader.AvailableSourcesChanged += this.m_reader_AvailableSourcesChanged;
				this.m_reader.DetermineSources();

				if (this.m_timer == null)
				{
					// The timer is created once, on the dispatcher of the calling thread, and
					// reused by later refreshes.
					this.m_timer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromSeconds(10), System.Windows.Threading.DispatcherPriority.Normal, this.OnTimeoutRefreshingSources, System.Windows.Threading.Dispatcher.CurrentDispatcher);
				}
				this.m_timer.IsEnabled = true;
				this.RefreshSources.RaiseCanExecuteChanged();
			}
		}

		private void OnTimeoutRefreshingSources(object sender, System.EventArgs e)
		{
			// After a timeout the list is empty, apart from a stored selection that Sources still
			// adds.
			this.StopRefreshing();
			this.m_sources.Clear();
			this.OnSourcesChanged();
		}

		private void m_reader_AvailableSourcesChanged(object sender, DordaVio.DataAccess.GenericEventArgs<IList<String>> e)
		{
			// Stopping first means one reply ends the attempt. The list is replaced, not merged.
			this.StopRefreshing();
			this.m_sources.Clear();
			this.m_sources.AddRange(e.Data);
			this.OnSourcesChanged();
		}


		private void StopRefreshing()
		{
			// Missing readers and timers are skipped, so this can run when no attempt is active,
			// as Dispose and the setters rely on.
			this.m_reader?.Dispose();
			this.m_reader = null;
			if (this.m_timer != null)
			{
				this.m_timer.IsEnabled = false;
			}
			this.RefreshSources.RaiseCanExecuteChanged();
		}
	}
}
