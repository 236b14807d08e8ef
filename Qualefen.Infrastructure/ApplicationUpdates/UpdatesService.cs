using Qualefen.Infrastructure.Logging;
using Qualefen.Infrastructure.Properties;
using System;
using System.Collections.Generic;
using Windows = System.Windows;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
	/// <summary>
	/// Provides services for checking for, downloading and installing updates
	/// </summary>
	[DebuggerDisplay("{Title}")]
	public abstract class UpdatesService : IUpdatesService, INotifyPropertyChanged, IDisposable
	{
		#region Constants

		// Folder names
		private const string s_vendorFolder = "Vendor Data";
		private const string s_downloadsFolder = "Downloads";
		protected const string AzureUpdatesPathBase = "downloads/Updates/";

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="title">The user-friendly title for the updates service</param>
		/// <param name="webOperations">The web operations</param>
		/// <param name="fileOperations">The file operations</param>
		/// <param name="logSource">String to use as source for log writing</param>
		/// <param name="logWriter">Optional log writer</param>
		public UpdatesService(string title, IWebOperations webOperations, IFileOperations fileOperations, string logSource, ILogWriter logWriter)
		{
			//
			// Check inputs
			//

			if (webOperations == null)
			{
				throw new ArgumentNullException("webOperations");
			}

			if (fileOperations == null)
			{
				throw new ArgumentNullException("fileOperations");
			}

			// Store items
			Title = title;
			WebOperations = webOperations;
			FileOperations = fileOperations;
			LogWriter = logWriter;
			m_logSource = logSource;
			// With a title of "Apps" the key is "Apps/EnableUpdateChecking"; the setter writes to
			// it and Initialize reads it back.
			m_enableUpdateCheckingSettingName = Title + "/EnableUpdateChecking";

			// Subscribe for application update setting changes
			ApplicationUpdateSettings.Instance.AllowCheckToFindMajorVersionsChanged += ApplicationUpdateSettings_AllowCheckToFindMajorVersionsChanged;
			// These handlers hold a reference to this service until Dispose removes them.
			ApplicationUpdateSettings.Instance.AllowBetaVersionsChanged += ApplicationUpdateSettings_AllowBetaVersionsChanged;

			AddLogEntry(Severity.Information, "Updates service started");
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Dispose of resources
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Template method to dispose of resources
		/// </summary>
		/// <param name="disposing">True if called from dispose, False if garbage collected</param>
		protected virtual void Dispose(bool disposing)
		{
			// Runs once, and only for an explicit Dispose; the finalizer path does nothing.
			if (disposing && !IsDisposed)
			{
				// Order matters. CleanUp(false) keeps pending installs so DoInstall below can
				// install those queued for InstallOnClose, and Save must run before Updates is
				// disposed.
				AddLogEntry(Severity.Information, "Updates service stopping...");

				// Unsubscribe from setting change events
				ApplicationUpdateSettings.Instance.AllowCheckToFindMajorVersionsChanged -= ApplicationUpdateSettings_AllowCheckToFindMajorVersionsChanged;
				ApplicationUpdateSettings.Instance.AllowBetaVersionsChanged -= ApplicationUpdateSettings_AllowBetaVersionsChanged;

				// Release any outstanding updates and free resources
				CleanUp(false);

				// Making sure nothing is pending
				DoInstall();

				// Save the updates
				Updates.Save();

				// Free held resources
				Updates.Dispose();

				AddLogEntry(Severity.Information, "Updates service stopped");

				// Set last, because CleanUp and the event guards do nothing once IsDisposed is
				// true.
				IsDisposed = true;
			}
		}

		#endregion

		#region IUpdatesService Members

		/// <summary>
		/// Gets the user-friendly title for the updates service
		/// </summary>
		public string Title
		{
			get;
		}

		/// <summary>
		/// Gets the path to the Downloads directory
		/// </summary>
		public static string DownloadDirectory
		{
			// Computed once in the type initializer. If GetDownloadDirectory throws, the whole
			// type becomes unusable with a TypeInitializationException.
			get;
		} = GetDownloadDirectory();

		/// <summary>
		/// Gets or sets the last error that occurred
		/// </summary>
		public string LastError
		{
			get
			{
				return m_lastError;
			}

			protected set
			{
				if (value != m_lastError)
				{
					m_lastError = value;
					OnPropertyChanged(s_lastErrorPropertyChangedEventArgs);
				}
			}
		}

		/// <summary>
		/// Gets or sets the flag indicating whether update checking is enabled
		/// </summary>
		public bool EnableUpdateChecking
		{
			get
			{
				return m_enableUpdateChecking;
			}

			set
			{
				// Stored as "True" or "False", which Initialize reads back with bool.TryParse.
				if (value != m_enableUpdateChecking)
				{
					// Store the setting
					UpdateSettings.Instance[m_enableUpdateCheckingSettingName] = value.ToString();

					// Notify change
					m_enableUpdateChecking = value;
					OnEnableUpdateCheckingChanged();
				}
			}
		}

		/// <summary>
		/// Event raised when the EnableUpdateChecking property changes
		/// </summary>
		public event EventHandler EnableUpdateCheckingChanged;

		/// <summary>
		/// Template method invoked when the EnableUpdateChecking value changes
		/// </summary>
		protected virtual void OnEnableUpdateCheckingChanged()
		{
			// The change may happen off the UI thread, so the notification is queued to the
			// dispatcher.
			if (s_dispatcher.CheckAccess())
			{
				if (!IsDisposed)
				{
					// OnPropertyChanged must be called within the Dispatcher
					OnPropertyChanged(s_enableUpdateCheckingPropertyChangedEventArgs);

					EnableUpdateCheckingChanged?.Invoke(this, EventArgs.Empty);
				}
			}
			else // Marshal onto the dispatcher
			{
				s_dispatcher.BeginInvoke(new Action(OnEnableUpdateCheckingChanged));
			}
		}

		/// <summary>
		/// Gets the list of available updates retrieved from the source
		/// </summary>
		public IAvailableUpdates Updates
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the update state
		/// </summary>
		public UpdateState State
		{
			get
			{
				return m_state;
			}

			protected set
			{
				if (m_state != value)
				{
					AddLogEntry(Severity.Debug, String.Format("State changed from {0} to {1}", m_state, value));

					m_state = value;

					// An error survives the return to Checked or Idle, so a failure raised during
					// a download stays visible after the worker settles the state.
					if (value != UpdateState.Checked && value != UpdateState.Idle)
					{
						// Reset the error
						LastError = null;
					}

					OnStateChanged();
				}
			}
		}

		/// <summary>
		/// Event signalled whenever the State property changes
		/// </summary>
		public event EventHandler StateChanged;

		/// <summary>
		/// Template method indicating that the State property may have changed
		/// </summary>
		protected virtual void OnStateChanged()
		{
			// For compatibility when bridged with WinForms using ElementHost, we must invoke PropertyChanged always on the main thread
			if (s_dispatcher.CheckAccess())
			{
				if (!IsDisposed)
				{
					OnPropertyChanged(s_stateChangedEventArgs);
					StateChanged?.Invoke(this, EventArgs.Empty);
				}
			}
			else // Marshal onto the dispatcher
			{
				// Queued, not awaited. State may have changed again by the time this runs, so
				// handlers should read the current value.
				s_dispatcher.BeginInvoke(new Action(OnStateChanged));
			}
		}

		/// <summary>
		/// Gets the download mode as last requested by the calling application
		/// </summary>
		public DownloadMode DownloadMode
		{
			get
			{
				return m_downloadMode;
			}

			private set
			{
				if (value != m_downloadMode)
				{
					m_downloadMode = value;
					OnPropertyChanged(s_downloadModeChangedEventArgs);
				}
			}
		}

		/// <summary>
		/// Gets the progress of the current activity
		/// </summary>
		public int Progress
		{
			get
			{
				return m_progress;
			}

			private set
			{
				if (value != m_progress)
				{
					m_progress = value;
					OnPropertyChanged(s_progressChangedEventArgs);
				}
			}
		}

		/// <summary>
		/// Gets the update currently being downloaded / installed. Null if not applicable
		/// </summary>
		public IAvailableUpdate CurrentDownload
		{
			get
			{
				return m_currentDownload;
			}

			private set
			{
				if (value != m_currentDownload)
				{
					m_currentDownload = value;
					OnPropertyChanged(s_currentDownloadChangedEventArgs);
				}
			}
		}

		/// <summary>
		/// Event to request the application to be restarted. Updates are installed AFTER the event handler returns
		/// </summary>
		public event EventHandler RequestCloseApplication;

		/// <summary>
		/// Event to request any blocking window to be closed
		/// </summary>
		public event EventHandler RequestCloseBlockingWindow;

		/// <summary>
		/// Event to signal any property change
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Checks for updates
		/// </summary>
		public void CheckForUpdates()
		{
			// Does nothing while checking is disabled. CleanUp(true) also drops installs queued
			// for InstallOnClose.
			if (m_enableUpdateChecking)
			{
				// We want to get rid of any failed or partially downloaded updates.
				CleanUp(true);

				State = UpdateState.Checking;
				Updates.Refresh();
			}
		}

		/// <summary>
		/// Triggers any required downloads of the specified updates
		/// </summary>
		/// <param name="updates">List of updates that need downloading</param>
		/// <remarks>Updates are downloaded asynchronously</remarks>
		public void Download(IEnumerable<IAvailableUpdate> updates)
		{
			// An empty list is rejected with the same exception as null, so DownloadThreadProc
			// never sees zero items.
			if (updates == null || !updates.Any())
			{
				throw new ArgumentNullException("updates");
			}

			TriggerDownloads(updates, DownloadMode.DownloadOnly);
		}

		/// <summary>
		/// Triggers any required downloads of the specified updates and install them as soon as the download is complete
		/// </summary>
		/// <param name="updates">List of updates that need downloading and installing</param>
		/// <remarks>Updates are downloaded and installed asynchronously</remarks>
		public void InstallNow(IEnumerable<IAvailableUpdate> updates)
		{
			if (updates == null || !updates.Any())
			{
				throw new ArgumentNullException("updates");
			}

			TriggerDownloads(updates, DownloadMode.InstallNow);
		}

		/// <summary>
		/// Triggers any required downloads of the specified updates and schedule installation for when the application closes
		/// </summary>
		/// <param name="updates">List of updates that need downloading</param>
		/// <remarks>Updates are downloaded asynchronously</remarks>
		public void InstallOnClose(IEnumerable<IAvailableUpdate> updates)
		{
			if (updates == null || !updates.Any())
			{
				throw new ArgumentNullException("updates");
			}

			TriggerDownloads(updates, DownloadMode.InstallOnClose);
		}

		/// <summary>
		/// Open the release notes document for the specified update
		/// </summary>
		/// <param name="update">Update indicating which release notes to open</param>
		public void OpenReleaseNote(IAvailableUpdate update)
		{
			if (update == null)
			{
				throw new ArgumentNullException("update");
			}

			// Open the release note document
			string errorMessage;
			if (!String.IsNullOrEmpty(update.ReleaseNoteFilePath) &&
				!FileOperations.Open(update.ReleaseNoteFilePath, out errorMessage))
			{
				AddLogEntry(Severity.Error, String.Format(CultureInfo.CurrentCulture, Resources.FailedToOpenXY, update.ReleaseNoteFilePath, errorMessage));
			}
		}

		/// <summary>
		/// Cancel checking and download. 
		/// </summary>
		/// <remarks >Has no effect when installing.</remarks>
		public void CancelUpdate()
		{
			// Cancelling also drops pending installs, including any queued for InstallOnClose.
			if (s_dispatcher.CheckAccess())
			{
				if (!IsDisposed)
				{
					// Force a clean-up, recover to Checked or Idle state
					CleanUp(true);
					UpdateCheckedOrIdleState();
				}
			}
			else // Marshal onto the dispatcher
			{
				s_dispatcher.BeginInvoke(new Action(CancelUpdate));
			}
		}

		#endregion

		#region Properties

		protected IWebOperations WebOperations
		{
			get;
		}

		protected IFileOperations FileOperations
		{
			get;
		}

		protected ILogWriter LogWriter
		{
			get;
		}

		protected ManualResetEvent Cancel => m_cancel;

		/// <summary>
		/// This is the dispatcher of the thread that first touches this type. The type must first
		/// be used on the UI thread for the marshalling here to reach it.
		/// </summary>
		protected Dispatcher Dispatcher => s_dispatcher;

		protected bool IsDisposed
		{
			get;
			private set;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Constructor helper
		/// </summary>
		/// <param name="availableUpdates">Available updates source</param>
		protected void Initialize(IAvailableUpdates availableUpdates)
		{
			// Store updates and listen to changes
			Updates = availableUpdates;
			Updates.FinishedChecking += Updates_FinishedChecking;

			//
			// Load the cached list and go check for latest
			//

			// Load leaves the state unchanged
			Updates.Load();

			// State comes from the cached list before any network check.
			UpdateCheckedOrIdleState();

			// A missing or unparsable stored value falls back to the application-wide default.
			if (!bool.TryParse(UpdateSettings.Instance[m_enableUpdateCheckingSettingName], out m_enableUpdateChecking))
			{
				m_enableUpdateChecking = ApplicationUpdateSettings.Instance.CheckForApplicationUpdates;
			}

			// Check for updates on startup if required and we haven't checked yet today
			if (ApplicationUpdateSettings.Instance.CheckForUpdatesOnStartup &&
				m_enableUpdateChecking &&
				!Updates.LastCheckTime.Date.Equals(DateTime.UtcNow.Date))
			{
				// This allows at most one startup check per UTC day, because the date of
				// LastCheckTime is compared with today's UTC date.
				CheckForUpdates();
			}
		}

		/// <summary>
		/// Stop any pending downloads, reset progress and state
		/// </summary>
		/// <remarks>If this method is called from a thread other than WPF's MT then it
		/// will be marshalled to WPF's MT</remarks>
		private void CleanUp(bool clearPendingInstalls)
		{
			// This joins the download thread, so it must run on the dispatcher. When the download
			// thread calls it, the call is queued instead, so the thread is never asked to join
			// itself.
			if (s_dispatcher.CheckAccess())
			{
				if (!IsDisposed)
				{
					// Stop both checking and any ongoing download
					m_cancel.Set();
					Updates.CancelRefresh();

					if (m_downloadThread != null)
					{
						// m_cancel was set above so the worker leaves its loop. Join blocks the UI
						// thread until the current item returns.
						m_downloadThread.Join();
						m_downloadThread = null;
					}

					// Clear completed installs if neccesary
					if (clearPendingInstalls)
					{
						m_pendingInstalls.Clear();
					}

					// Reset progress
					if (CurrentDownload != null)
					{
						CurrentDownload.ResetProgress();
						CurrentDownload = null;
					}
					Progress = 0;

					// Kill temporary files etc
					OnCleanUp();

					// Reset only after the join and the cleanup, so the next run starts
					// uncancelled and the old worker cannot miss the signal.
					m_cancel.Reset();
				}
			}
			else // Marshal onto the dispatcher
			{
				s_dispatcher.BeginInvoke(new Action(() => CleanUp(clearPendingInstalls)));
			}
		}

		/// <summary>
		/// Template method for updaters to override to provide additional clean up
		/// </summary>
		protected virtual void OnCleanUp()
		{
		}

		/// <summary>
		/// Called when the value of ApplicationUpdateSettings.Instance.AllowCheckToFindMajorVersions changes
		/// </summary>
		private void ApplicationUpdateSettings_AllowCheckToFindMajorVersionsChanged(object sender, EventArgs e)
		{
			// Update the state
			UpdateCheckedOrIdleState();
		}

		/// <summary>
		/// Called when the value of ApplicationUpdateSettings.Instance.AllowBetaVersions changes
		/// </summary>
		private void ApplicationUpdateSettings_AllowBetaVersionsChanged(object sender, EventArgs e)
		{
			// Update the state
			UpdateCheckedOrIdleState();
		}

		/// <summary>
		/// Updates the updater state depending on whether new applications are available
		/// </summary>
		private void UpdateCheckedOrIdleState()
		{
			State = Updates.AnyAvailable ? UpdateState.Checked : UpdateState.Idle;
		}

		/// <summary>
		/// Add a debug log entry
		/// </summary>
		/// <param name="severity">The severity of the entry</param>
		/// <param name="description">The description of the event</param>
		/// <param name="parameterValues">Parameters will be inserted into the description at the points indicated with {0}, {1} etc.</param>
		protected void AddLogEntry(Severity severity, string description, params object[] parameterValues)
		{
			LogWriter?.AddLogEntry(severity, m_logSource, description, parameterValues);
		}

		/// <summary>
		/// Starts downloads
		/// </summary>
		/// <param name="updates">List of updates that need downloading</param>
		/// <param name="mode">Indicates whether the updates must be installed as soon as possible or up on application restart</param>
		/// <remarks>Updates are downloaded asynchronously.</remarks>
		private void TriggerDownloads(IEnumerable<IAvailableUpdate> updates, DownloadMode mode)
		{
			// Reset old state, keep pending installs
			CleanUp(false);

			// Store the download mode
			DownloadMode = mode;

			// Copy the list
			updates = updates.ToList();

			// Execute the downloads asynchronously
			m_downloadThread = new Thread(() => DownloadThreadProc(updates, mode))
			{
				Name = m_logSource + ".DownloadThreadProc"
			};

			m_downloadThread.Start();

			State = UpdateState.StartingDownload;
		}

		/// <summary>
		/// Thread for orchestating multiple downloads
		/// </summary>
		/// <param name="updates">Updates that require downloading</param>
		/// <param name="mode">Indicates whether the updates must be installed as soon as possible or upon application restart</param>
		private void DownloadThreadProc(IEnumerable<IAvailableUpdate> updates, DownloadMode mode)
		{
			// Reset progress
			Progress = 0;

			// Item-based progress if we have a single item,
			// item equal progress per item otherwise
			int itemCount = updates.Count();
			int itemProgress = 0;
			bool itemBasedProgress = (itemCount == 1);

			if (itemBasedProgress)
			{
				// A single item reports its own percentage through update_ProgressChanged.
				updates.Single().ProgressChanged += update_ProgressChanged;
			}
			else
			{
				// Each item adds an equal share. With 3 items each adds 33 and the total reaches
				// 99; Progress is set to 100 after the loop.
				itemProgress = (100 / itemCount);
			}

			// Enumerate each update in list and attempt to download it
			foreach (IAvailableUpdate update in updates)
			{
				bool showReleaseNote;
				if (DownloadAndExtract(update, mode, out showReleaseNote))
				{
					// If the download mode specifies the install, enqueue it for later
					if (mode != DownloadMode.DownloadOnly)
					{
						// Queued installs outlive this thread and are drained by DoInstall, either
						// here or from Dispose.
						m_pendingInstalls.Enqueue(update);
						State = UpdateState.ReadyToInstall;

						// If we're installing the updates right now, request the application to close or proceed
						if (mode == DownloadMode.InstallNow)
						{
							// If the application needs to shutdown, request that before attempting to install
							if (update.Flags.HasFlag(AvailableUpdateFlags.RequiresApplicationClose))
							{
								LogWriter?.AddLogEntry(Severity.Information, m_logSource, "Requesting application shutdown to complete installation");

								// Raised on the download thread, not the dispatcher. The update
								// stays queued and is installed by DoInstall during Dispose.
								RequestCloseApplication?.Invoke(this, EventArgs.Empty);

								LogWriter?.AddLogEntry(Severity.Information, m_logSource, "Application shutdown requested. Updates will be installed on shutdown");
							}
							else
							{
								// Check if we need to close a modal window before the download can continue
								if (update.Flags.HasFlag(AvailableUpdateFlags.CloseBlockingWindowAfterDownload))
								{
									LogWriter?.AddLogEntry(Severity.Information, m_logSource, "Download complete");

									// Also raised on the download thread. The install below starts
									// only after the handlers return.
									RequestCloseBlockingWindow?.Invoke(this, EventArgs.Empty);

									LogWriter?.AddLogEntry(Severity.Information, m_logSource, "Starting update installation");
								}

								DoInstall();
							}
						}

						// If the release notes need to be shown, open them
						// Note that this is only valid when installing the updates, never when downloading only                            
						if (showReleaseNote)
						{
							// In InstallNow mode this runs after DoInstall.
							OpenReleaseNote(update);
						}
					}
				}

				// Update overall progress
				if (!itemBasedProgress)
				{
					Progress += itemProgress;
				}

				// Cancel the downloads if we've been asked. All objects used will remain unchanged.
				if (m_cancel.WaitOne(0))
				{
					// Checked after each item, so the current item is fully handled before the
					// loop stops.
					break;
				}
			} // foreach (IAvailableUpdate update in updates)

			// If we haven't got any pending installs ready then reset the state
			if (!m_pendingInstalls.Any())
			{
				// We must only change the state within the Dispatcher because of WinForms compatibility
				s_dispatcher.BeginInvoke(new Action(() => UpdateCheckedOrIdleState()));
			}

			// Cleanup the download feedback
			if (itemBasedProgress)
			{
				updates.Single().ProgressChanged -= update_ProgressChanged;
			}

			// Indicate we're done with progress
			Progress = 100;

			// Notify downloader that the updates have been downloaded (and/or installed)
			OnDownloadComplete(m_cancel.WaitOne(0));

			// Force cleanup of failed updates now that the downloads are complete
			CleanUp(false);
		}

		/// <summary>
		/// A specific update has signalled progress changes
		/// </summary>
		/// <param name="sender">The update raising the event></param>
		/// <param name="e">Event args</param>
		private void update_ProgressChanged(object sender, EventArgs e)
		{
			// Only hooked up in single-item mode, so the item's own percentage is the overall
			// progress.
			Progress = ((IAvailableUpdate)sender).Progress;
		}

		/// <summary>
		/// Downloads and extracts a specific update
		/// </summary>
		/// <param name="update">The update to download</param>
		/// <param name="mode">Whether to schedule the updates for install after download</param>
		/// <param name="showReleaseNote">Out param indicates whether the release notes should be shown after a successful download</param>
		/// <returns>True if the download completed successfully, false otherwise</returns>
		private bool DownloadAndExtract(IAvailableUpdate update, DownloadMode mode, out bool showReleaseNote)
		{
			bool result = false;
			showReleaseNote = false;
			string errorMessage = string.Empty;

			// Indicate we're downloading
			CurrentDownload = update;
			State = UpdateState.Downloading;

			// See if we need to download it
			if (String.IsNullOrEmpty(update.FilePath) ||                                    // Never downloaded
				!FileOperations.Exists(update.FilePath))                                    // Or has been deleted
			{
				// Work out where to extract the release to.
				// When the download mode is to download the install at a later stage, the location must be persistent
				// When the download mode is to install, we can use the temporary applicant files. They will get deleted once the update installation has been triggered.
				string path;
				if (mode == DownloadMode.DownloadOnly)
				{
					// DownloadOnly needs a persistent folder. A source path ending in
					// "App_2.1.zip" extracts to DownloadDirectory\App_2.1.
					path = Path.Combine(DownloadDirectory, Path.GetFileNameWithoutExtension(update.SourcePath));
				}
				else
				{
					// A random subfolder under the temp path keeps repeated install attempts from
					// colliding.
					path = Path.Combine(Path.GetTempPath(), update.Name, Path.GetRandomFileName());
				}

				// Attempt to download and extract
				if (update.DownloadAndExtract(path, WebOperations, FileOperations, m_cancel, out errorMessage))
				{
					// Download has completed
					if (!m_cancel.WaitOne(0))
					{
						result = true;
						State = UpdateState.Downloaded;
						OnDownloaded(update);

						// Release notes are shown only for InstallNow and only when a note file
						// path is known.
						if (mode == DownloadMode.InstallNow)
						{
							showReleaseNote = update.Flags.HasFlag(AvailableUpdateFlags.ShowReleaseNote) &&
												!String.IsNullOrEmpty(update.ReleaseNoteFilePath);
						}
					}
				}
				else // Download failed
				{
					if (!m_cancel.WaitOne(0))
					{
						// The error message is passed on and kept in LastError.
						OnDownloadFailed(update, errorMessage);
						LastError = errorMessage;
					}
				}
			}
			else // Already got it
			{
				// The file is already on disk, so nothing is fetched and no release note is shown.
				update.SetDownloaded();
				result = true;
				State = UpdateState.Downloaded;
			}

			// A run that leaves FilePath empty counts as a failure even if the download reported
			// success.
			return result && !string.IsNullOrEmpty(update.FilePath);
		}

		/// <summary>
		/// Template method indicating that an update has been downloaded and extracted successfully
		/// </summary>
		/// <param name="update">The update that was downloaded</param>
		protected virtual void OnDownloaded(IAvailableUpdate update)
		{
		}

		/// <summary>
		/// Template method indicating that an update failed to download
		/// </summary>
		/// <param name="update">The update that was downloaded</param>
		/// <param name="errorMessage">Error message indicating why the update failed</param>
		protected virtual void OnDownloadFailed(IAvailableUpdate update, string errorMessage)
		{
		}

		/// <summary>
		/// Template method indicating that the downloads have completed
		/// </summary>
		/// <param name="canceled">True if the download was canceled, false if it completed</param>
		protected virtual void OnDownloadComplete(bool canceled)
		{
		}

		/// <summary>
		/// Installs any ready updates, setting the state to installing
		/// </summary>
		/// <remarks>Updates are installed synchronously</remarks>
		private void DoInstall()
		{
			// This uses the latest requested mode. If that mode is DownloadOnly, queued installs
			// stay queued, even during Dispose.
			if (m_pendingInstalls.Any() && DownloadMode != DownloadMode.DownloadOnly)
			{
				State = UpdateState.Installing;

				LogWriter?.AddLogEntry(Severity.Information, m_logSource, "Installing {0} updates", m_pendingInstalls.Count);

				while (m_pendingInstalls.Any())
				{
					// The update is dequeued before it is prepared, so one rejected by
					// OnPrepareToInstall is dropped without being reported.
					IAvailableUpdate update = m_pendingInstalls.Dequeue();

					// Always attempt to prepare the updates for installation
					if (OnPrepareToInstall(update))
					{
						string message;
						if (update.Install(out message))
						{
							OnInstalled(update);
						}
						else
						{
							OnInstallFailed(update, message);
							LastError = message;
						}
					}
				}
			}
		}

		/// <summary>
		/// Template method invoked when an update is being prepared to be installed
		/// </summary>
		/// <param name="update">The update to be prepared</param>
		/// <returns>True if the installer should be run, false otherwise</returns>
		protected virtual bool OnPrepareToInstall(IAvailableUpdate update)
		{
			return true;
		}

		/// <summary>
		/// Template method invoked when an update has been installed
		/// </summary>
		/// <param name="update">The update that was installed</param>
		protected virtual void OnInstalled(IAvailableUpdate update)
		{
			// Removing it keeps the installed release out of AnyAvailable and out of the next
			// Save.
			LogWriter?.AddLogEntry(Severity.Information, m_logSource, "Installed {0}", update.Name);

			// Remove the update from the list
			Updates.Remove(update);
		}

		/// <summary>
		/// Template method invoked when an update failed to install
		/// </summary>
		/// <param name="update">The update that could not be installed</param>
		/// <param name="errorMessage">Error message indicating why the update failed to install</param>
		protected virtual void OnInstallFailed(IAvailableUpdate update, string errorMessage)
		{
			LogWriter?.AddLogEntry(Severity.Information, m_logSource, "Failed to install {0}", update.Name);
		}

		/// <summary>
		/// Signal a property changed event
		/// </summary>
		/// <param name="e">Property change values</param>
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			// For compatibility when bridged with WinForms using ElementHost, we must invoke PropertyChanged always on the main thread
			if (s_dispatcher.CheckAccess())
			{
				PropertyChanged?.Invoke(this, e);
			}
			else // Marshal onto the dispatcher
			{
				s_dispatcher.BeginInvoke(new Action(() => OnPropertyChanged(e)));
			}
		}

		/// <summary>
		/// Event signalled at the end of an update check
		/// </summary>
		private void Updates_FinishedChecking(object sender, EventArgs e)
		{
			if (s_dispatcher.CheckAccess())
			{
				if (!IsDisposed)
				{
					// Force a cleanup
					CleanUp(true);
					UpdateCheckedOrIdleState();
				}
			}
			else // Marshal onto the dispatcher
			{
				s_dispatcher.BeginInvoke(new Action(() => Updates_FinishedChecking(sender, e)));
			}
		}

		/// <summary>
		/// Get the path to the Downloads directory
		/// </summary>
		/// <returns>Path to the Downloads directory</returns>
		private static string GetDownloadDirectory()
		{
			// Work out where Windows is installed
			string systemFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);
			// An empty result would leave no drive root to build on. With C:\Windows\System32 the
			// result is C:\Vendor Data\Downloads.
			if (string.IsNullOrEmpty(systemFolder))
			{
				throw new InvalidOperationException("Could not determine Windows system folder");
			}

			// Downloads folder is a sub folder of the vendor directory on the system drive
			// Don't create the downloads folder here, it will only get created when a user tries to download an update
			return Path.Combine(Path.GetPathRoot(systemFolder), s_vendorFolder, s_downloadsFolder);
		}

		#endregion

		#region Fields

		// Type initializer initializes a dispatcher for our components
		private static readonly Dispatcher s_dispatcher = Dispatcher.CurrentDispatcher;

		// Reusable PropertyChanged event arguments
		private static readonly PropertyChangedEventArgs s_currentDownloadChangedEventArgs = new PropertyChangedEventArgs(nameof(CurrentDownload));
		private static readonly PropertyChangedEventArgs s_downloadModeChangedEventArgs = new PropertyChangedEventArgs(nameof(DownloadMode));
		private static readonly PropertyChangedEventArgs s_enableUpdateCheckingPropertyChangedEventArgs = new PropertyChangedEventArgs(nameof(EnableUpdateChecking));
		private static readonly PropertyChangedEventArgs s_lastErrorPropertyChangedEventArgs = new PropertyChangedEventArgs(nameof(LastError));
		private static readonly PropertyChangedEventArgs s_progressChangedEventArgs = new PropertyChangedEventArgs(nameof(Progress));
		private static readonly PropertyChangedEventArgs s_stateChangedEventArgs = new PropertyChangedEventArgs(nameof(State));

		// Stores backing variables for properties
		private UpdateState m_state;
		/// <summary>
		/// DoInstall reads this, including when called from Dispose, to decide whether queued
		/// installs run.
		/// </summary>
		private DownloadMode m_downloadMode;
		private string m_lastError;
		private int m_progress;
		private bool m_enableUpdateChecking;
		private string m_enableUpdateCheckingSettingName;
		private IAvailableUpdate m_currentDownload;

		// Asynchronous things
		private readonly ManualResetEvent m_cancel = new ManualResetEvent(false);
		/// <summary>
		/// Set in TriggerDownloads; CleanUp joins it and then clears it.
		/// </summary>
		private Thread m_downloadThread;

		// Queue of installs
		private readonly Queue<IAvailableUpdate> m_pendingInstalls = new Queue<IAvailableUpdate>();

		// Log source
		private readonly string m_logSource;

		#endregion
	}
}
