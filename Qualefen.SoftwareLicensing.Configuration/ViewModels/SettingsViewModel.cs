/*
 * Backs the settings screen: two boolean options that are loaded from and saved to a per-user
 * registry key, plus a manual "check for license updates" command. The command is enabled only
 * while no check is running and an upload service has been supplied through
 * SetSubscriptionApiService, and UpdateCommand recomputes the enabled state and its reason text
 * whenever either of those changes. A check shows a progress window and runs the update helper on
 * a worker thread. It then uploads any pending .c2v files from a fixed folder, records the result
 * and the time in the registry, and raises UpdatesChecked. For the whole check, settings and
 * closing are disabled.
 */
namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
    using Qualefen.SoftwareLicensing.Configuration.Views;
    using Qualefen.SoftwareLicensing.Interfaces;
    using Qualefen.SoftwareLicensing.SubscriptionService;
    using Microsoft.Win32;
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    internal class SettingsViewModel : NotificationObject
    {
        private readonly ILicenseUpdateLogger m_logger;

        /// <summary>
        /// Null until SetSubscriptionApiService is called; while it is null, the check command
        /// stays disabled and pending uploads are skipped with a warning.
        /// </summary>
        private C2VUploadService m_subscriptionApiService;

        /// <summary>
        /// True only from the start of OnAsyncCheckForLicenseUpdates until the end of its finally
        /// block; UpdateCommand reads it to disable the command and pick the "update in progress"
        /// reason.
        /// </summary>
        private bool m_checkForLicenseUpdatesIsDisabled;

        private string m_checkForLicenseUpdatesDisabledReason = string.Empty;

        private bool m_automaticallyCheckForUpdates = true;
        
        private bool m_hasCheckForLicenseUpdatesDisabledReason;
        /// <summary>
        /// SettingsEnabled and CanClose start true and are held false for as long as a check runs.
        /// </summary>
        private bool m_settingsEnabled = true;
        private bool m_canClose = true;
        private bool m_disableChecksOnMeteredNetworkConnection;

        // Registry names
        private const string s_disableChecksOnMeteredNetworkConnectionRegistryName = "DisableChecksOnMeteredNetworkConnection";
        private const string s_automaticallyCheckForUpdatesRegistryName = "AutomaticallyCheckForUpdates";

        private const string s_source = "SettingsViewModel";

        // Registry settings key
        private const string s_softwareLicensingSettingsKey = @"SOFTWARE\Qualefen Electronics Ltd\Software Licensing\Settings";

        // Registry
        private static readonly RegistryKey s_rootKey = Registry.CurrentUser;

        // File system constants
        private const string s_updateFilesDirectory = @"C:\Northwind Systems\Software Licensing Configurator\Update Files";
        private const string s_updateFilesFilter = "*.c2v";

        public SettingsViewModel(ILicenseUpdateLogger logger)
        {
            m_logger = logger;

            // The command must exist before UpdateCommand runs at the end of the constructor,
            // because UpdateCommand sets its IsExecuteDisabled.
            CheckForLicenseUpdates = new ParameterlessCommand(OnAsyncCheckForLicenseUpdates);
            
            // Initialise DisableChecksOnMeteredNetworkConnection from the registry
            DisableChecksOnMeteredNetworkConnection = s_rootKey.ReadBool(s_softwareLicensingSettingsKey, s_disableChecksOnMeteredNetworkConnectionRegistryName, false);
            
            // Initialise AutomaticallyCheckForUpdates from the registry
            AutomaticallyCheckForUpdates = s_rootKey.ReadBool(s_softwareLicensingSettingsKey, s_automaticallyCheckForUpdatesRegistryName, true);

            // No service has been supplied yet, so the command starts disabled with the
            // "subscription service unavailable" reason.
            UpdateCommand();
        }

        public bool AutomaticallyCheckForUpdates
        {
            get
            {
                return m_automaticallyCheckForUpdates;
            }

            set
            {
                if (value != m_automaticallyCheckForUpdates)
                {
                    m_automaticallyCheckForUpdates = value;
                    // The change notification uses the registry value name, which is spelled the
                    // same as the property name; bindings depend on that match, so renaming either
                    // one breaks them.
                    OnPropertyChanged(s_automaticallyCheckForUpdatesRegistryName);

                    // Store setting persistently
                    s_rootKey.SaveBool(s_softwareLicensingSettingsKey, s_automaticallyCheckForUpdatesRegistryName, AutomaticallyCheckForUpdates);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether settings are enabled.
        /// </summary>
        /// <value>
        /// True if settings are enabled, false otherwise
        /// </value>
        public bool SettingsEnabled
        {
            get
            {
                return m_settingsEnabled;
            }

            set
            {
                if (m_settingsEnabled != value)
                {
                    m_settingsEnabled = value;
                    OnPropertyChanged("SettingsEnabled");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the view can close.
        /// </summary>
        /// <value>
        /// True if the view can close, false otherwise
        /// </value>
        public bool CanClose
        {
            get
            {
                return m_canClose;
            }

            private set
            {
                if (m_canClose != value)
                {
                    m_canClose = value;
                    OnPropertyChanged("CanClose");
                }
            }
        }

        /// <summary>
        /// Gets the check license updates command
        /// </summary>
        public ParameterlessCommand CheckForLicenseUpdates { get; }
        /// <summary>
        /// Loaded through this setter in the constructor, so a stored true differs from the field
        /// default and is written back to the registry unchanged, while a stored false changes
        /// nothing.
        /// </summary>
        public bool DisableChecksOnMeteredNetworkConnection
        {
            get
            {
                return m_disableChecksOnMeteredNetworkConnection;
            }

            set
            {
                if (m_disableChecksOnMeteredNetworkConnection != value)
                {
                    m_disableChecksOnMeteredNetworkConnection = value;
                    OnPropertyChanged(s_disableChecksOnMeteredNetworkConnectionRegistryName);

                    // Store setting persistently
                    s_rootKey.SaveBool(s_softwareLicensingSettingsKey, s_disableChecksOnMeteredNetworkConnectionRegistryName, DisableChecksOnMeteredNetworkConnection);
                }
            }
        }

        /// <summary>
        /// Gets the reason for the check for license updates command being disabled
        /// </summary>
        public string CheckForLicenseUpdatesDisabledReason
        {
            get
            {
                return m_checkForLicenseUpdatesDisabledReason;
            }

            private set
            {
                if (m_checkForLicenseUpdatesDisabledReason != value)
                {
                    m_checkForLicenseUpdatesDisabledReason = value;
                    OnPropertyChanged("CheckForLicenseUpdatesDisabledReason");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the check for license updates command is disabled for 
        /// any reason
        /// </summary>
        public bool HasCheckForLicenseUpdatesDisabledReason
        {
            get
            {
                return m_hasCheckForLicenseUpdatesDisabledReason;
            }

            private set
            {
                if (m_hasCheckForLicenseUpdatesDisabledReason != value)
                {
                    m_hasCheckForLicenseUpdatesDisabledReason = value;
                    OnPropertyChanged("HasCheckForLicenseUpdatesDisabledReason");
                }
            }
        }

        /// <summary>
        /// Sent whenever the check for licenses command has completed
        /// </summary>
        public event EventHandler UpdatesChecked;

        /// <summary>
        /// May be called after construction or again later; passing null disables the command again
        /// with the "service unavailable" reason.
        /// </summary>
        internal void SetSubscriptionApiService(C2VUploadService subscriptionApiService)
        {
            this.m_subscriptionApiService = subscriptionApiService;
            UpdateCommand();
        }

        /// <summary>
        /// Called by <see cref="CheckForLicenseUpdates"/>
        /// </summary>
        private async void OnAsyncCheckForLicenseUpdates()
        {
            // Check for updates asynchronously
            if (!DisableChecksOnMeteredNetworkConnection || !NetworkConnectionChecker.IsMeteredConnection(null))
            {
                m_logger.LogInformation(s_source, "Asynchronously checking for license updates");
                // Set before the first await so the command is disabled for the whole check and a
                // second click cannot start an overlapping run.
                m_checkForLicenseUpdatesIsDisabled = true;
                UpdateCommand();
                SettingsEnabled = false;
                CanClose = false;

                var viewModel = new AutomaticLicenseUpdateHelper(m_subscriptionApiService);
                viewModel.ErrorMessage += automaticLicenseUpdateHelper_ErrorMessage;
                viewModel.LogMessage += automaticLicenseUpdateHelper_InfoMessage;

                m_logger.LogInformation(s_source, "Showing license update dialog");

                var updateProgressViewModel = new LicenseUpdateDialogViewModel();
                // Shown non-modally with Show rather than ShowDialog, so the UI thread keeps
                // pumping messages while the update runs on the worker thread.
                LicenseUpdateDialog updateProgress = new LicenseUpdateDialog(updateProgressViewModel) { Owner = Application.Current.MainWindow };

                bool result = false;

                try
                {
                    updateProgress.Show();

                    // The update runs on a thread-pool thread with no cancellation. If it throws,
                    // result stays false, the finally block still runs, and the exception then
                    // leaves this async void handler, so the registry writes and UpdatesChecked
                    // below are skipped.
                    result = await Task.Run(async () => await viewModel.UpdateLicenses(default(CancellationToken)));
                }
                finally
                {
                    // False covers both a helper that returned false and one that threw.
                    if (result == true)
                    {
                        m_logger.LogInformation(s_source, "License check succeeded");
                    }
                    else
                    {
                        m_logger.LogError(s_source, "License check failed");
                        // Failed to update licenses so leave License Update dialog open for user to view
                    }

                    // Detached here so the helper's later events no longer reach this view model's
                    // logger.
                    viewModel.ErrorMessage -= automaticLicenseUpdateHelper_ErrorMessage;
                    viewModel.LogMessage -= automaticLicenseUpdateHelper_InfoMessage;
                    // The progress window is not closed here; its view model is only told that the
                    // update has finished.
                    updateProgressViewModel.MarkUpdateCompleted();

                    // Upload any pending C2V files (for network licenses not on license server)
                    m_logger.LogInformation(s_source, "Uploading any pending C2V files");
                    // Runs whether or not the update succeeded. Settings, closing and the command
                    // stay disabled until all uploads have been awaited.
                    await this.UploadPendingC2VFilesAsync();
                    m_logger.LogInformation(s_source, "Finished uploading any pending C2V files");

                    SettingsEnabled = true;
                    CanClose = true;
                    m_checkForLicenseUpdatesIsDisabled = false;
                    UpdateCommand();
                }

                // Written only when a check actually ran and its finally block completed; the
                // metered-connection branch below writes neither value.
                s_rootKey.SaveBool(s_softwareLicensingSettingsKey, "UpdateResult", result);
                
                // Store date and time updates checked
                s_rootKey.WriteDateTime(s_softwareLicensingSettingsKey, "LastUpdateTime", DateTime.Now);

                // Raised after both registry values are written, so handlers that read them see
                // this check's result and time.
                if (UpdatesChecked != null)
                {
                    UpdatesChecked(this, EventArgs.Empty);
                }

                UpdateCommand();
            }
            else
            {
                // On a metered connection with checks on metered connections disabled so warn the user
                m_logger.LogWarning(s_source, "Warning user that updates were skipped as on a metered connection and updates on metered connections are disabled");
                // Reached only when the metered-connection option is on and the connection is
                // reported as metered. No check runs, nothing is stored, and UpdatesChecked is not
                // raised.
                MessageBox.Show("License update skipped because metered connection detected and automatic updates on metered connections are disabled. Enable updates on metered connections in Settings or manually check for updates when on an unmetered connection.", "License Update Skipped", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Forwards the helper's informational events to the logger under this view model's source
        /// name.
        /// </summary>
        private void automaticLicenseUpdateHelper_InfoMessage(object sender, LogMessageEventArgs e)
        {
            m_logger.LogInformation(s_source, e.Message);
        }

        /// <summary>
        /// Forwards the helper's error events to the logger as errors under this view model's
        /// source name.
        /// </summary>
        private void automaticLicenseUpdateHelper_ErrorMessage(object sender, ErrorMessageEventArgs e)
        {
            m_logger.LogError(s_source, e.Message);
        }

        /// <summary>
        /// A running check takes priority over a missing service when choosing the reason. For
        /// example, with a null service and a check in progress, the "update in progress" text is
        /// shown. The reason text and HasCheckForLicenseUpdatesDisabledReason are always set
        /// together.
        /// </summary>
        private void UpdateCommand()
        {
            var serviceIsMissing = m_subscriptionApiService == null;
            var disableUpdates = m_checkForLicenseUpdatesIsDisabled || serviceIsMissing;

            CheckForLicenseUpdates.IsExecuteDisabled = disableUpdates;

            if (disableUpdates)
            {
                if (m_checkForLicenseUpdatesIsDisabled)
                {
                    CheckForLicenseUpdatesDisabledReason = ConfigurationResources.CheckForLicenseUpdates_Disabled_UpdateInProgress;
                    HasCheckForLicenseUpdatesDisabledReason = true;
                }
                else
                {
                    CheckForLicenseUpdatesDisabledReason = ConfigurationResources.CheckForLicenseUpdates_Disabled_SubscriptionServiceUnavailable;
                    HasCheckForLicenseUpdatesDisabledReason = true;
                }
            }
            else
            {
                CheckForLicenseUpdatesDisabledReason = string.Empty;
                HasCheckForLicenseUpdatesDisabledReason = false;
            }
        }

        // Implementation to upload pending C2V files (created by the desktop application for network licenses)
        internal async Task CheckForUpdateFilesAsync()
        {
            // Lets code outside the class run only the upload step, without the update check, the
            // progress window or any change to the disabled state.
            await this.UploadPendingC2VFilesAsync();
        }

        /// <summary>
        /// Upload any pending C2V files created by the desktop application when generating license updates. These C2V files are created by the desktop application when detecting a local network license (as the desktop currently has no access to the license server).
        /// </summary>
        private async Task UploadPendingC2VFilesAsync()
        {
            // A missing folder, or a folder with no matching files, returns without logging or
            // prompting.
            if (!Directory.Exists(s_updateFilesDirectory))
            {
                return;
            }

            var c2vFiles = Directory.GetFiles(s_updateFilesDirectory, s_updateFilesFilter);
            if (c2vFiles.Length == 0)
            {
                return;
            }

            // Check if the service is available
            if (this.m_subscriptionApiService == null)
            {
                // The files are left in place, so a later run that has a service can retry them;
                // no prompt is shown in this case.
                m_logger.LogWarning(s_source, $"Cannot upload {c2vFiles.Length} pending C2V file(s): API service not available.");
                return;
            }

            m_logger.LogInformation(s_source, $"Found {c2vFiles.Length} pending C2V file(s). Attempting to upload...");

            int successCount = 0;
            int failCount = 0;

            // Files are uploaded one at a time, each awaited before the next is read.
            foreach (var filePath in c2vFiles)
            {
                try
                {
                    // Read the C2V content
                    var c2vContent = File.ReadAllText(filePath);

                    // Upload to the subscription service
                    var success = await this.m_subscriptionApiService.UploadC2VAsync(c2vContent);

                    // A file counts as a success only once both the upload and the delete have
                    // completed; an exception at any step goes to the catch below and counts as
                    // one failure.
                    if (success)
                    {
                        // Delete the file after successful upload
                        File.Delete(filePath);
                        successCount++;
                        m_logger.LogInformation(s_source, $"Successfully uploaded and deleted: {Path.GetFileName(filePath)}");
                    }
                    else
                    {
                        failCount++;
                        m_logger.LogWarning(s_source, $"Failed to upload: {Path.GetFileName(filePath)}");
                    }
                }
                catch (Exception ex)
                {
                    // Catching per file lets the remaining files still be tried. For example, with
                    // three files where the second throws, the totals are 2 successes and 1
                    // failure, and the prompt reports 1.
                    failCount++;
                    m_logger.LogError(s_source, $"Error uploading {Path.GetFileName(filePath)}: {ex.Message}");
                }
            }

            m_logger.LogInformation(s_source, $"C2V upload complete. Success: {successCount}, Failed: {failCount}");

            // Files that could not be uploaded are left in the folder for the user to send on.
            if (failCount > 0)
            {
                // Non-modal and owned by the main window. It is given the failure count and the
                // folder, and is shown only when at least one file failed.
                new UpdateFilesPromptWindow(failCount, s_updateFilesDirectory) { Owner = Application.Current.MainWindow }.Show();
            }
        }
    }
}
