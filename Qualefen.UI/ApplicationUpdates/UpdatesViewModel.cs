/*
 * Top-level view model for the updates window, which combines the UpdatesServiceViewModel
 * instances passed to Initialize. It subscribes to each service's state, close-request and
 * checking-enabled events. From all the services together it derives CanEditSettings and
 * IsBlocking, which drive the check and close commands. While any service is blocking, it shows a
 * modeless BlockingDownloadDialog owned by the given window, posting dialog work to the dispatcher
 * captured at construction. Settings are read and saved through
 * ApplicationUpdateSettings.Instance, and changing the major-version or beta setting refreshes
 * every service.
 */
using Qualefen.Infrastructure.ApplicationUpdates;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Qualefen.UI.ApplicationUpdates
{
    public class UpdatesViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// This is the dispatcher of the constructing thread; show and close calls made from other
        /// threads are posted to it.
        /// </summary>
        private readonly Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;
        private readonly Window m_owner;
        private readonly List<UpdatesServiceViewModel> m_services = new List<UpdatesServiceViewModel>();
        private bool m_isDisposed;

        private BlockingDownloadDialog m_blockingDownloadDialog;

        private bool m_allowCheckForUpdates;
        /// <summary>
        /// Cache of the major-version setting, null until first read; the setter keeps it in step.
        /// </summary>
        private bool? m_allowMajorVersions;

        public UpdatesViewModel(string title, Window owner)
        {
            Title = title;
            m_owner = owner;

            CheckForUpdates = new SimpleCommand(OnCheckForUpdates, () => m_allowCheckForUpdates);
            // Closing is allowed only while every service can edit settings, so the close command
            // stays disabled during downloads and installs.
            CloseWindow = new SimpleCommand(OnCloseWindow, () => CanEditSettings);
            ShowAllowOrRevertBetaVersionsDialog = new SimpleCommand(OnShowAllowOrRevertBetaVersionsDialog);
        }

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// m_isDisposed makes repeated calls no-ops and also stops pending dialog work.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing && !m_isDisposed)
            {
                foreach (var service in m_services)
                {
                    // Handlers are removed before service.Dispose, because that call sets
                    // service.Service to null.
                    service.Service.StateChanged -= service_StateChanged;
                    service.Service.RequestCloseApplication -= service_RequestCloseApplication;
                    service.Service.RequestCloseBlockingWindow -= service_RequestCloseBlockingWindow;
                    service.Service.EnableUpdateCheckingChanged -= service_EnableUpdateCheckingChanged;
                    service.Dispose();
                }

                m_services.Clear();

                // If called off the dispatcher thread, this only posts the close and returns.
                CloseBlockingDownloadDialog();

                m_isDisposed = true;
            }
        }

        #endregion

        public string Title { get; }

        public IEnumerable<UpdatesServiceViewModel> UpdatesServices => m_services;

        public SimpleCommand CheckForUpdates { get; }

        public SimpleCommand CloseWindow { get; private set; }

        public SimpleCommand ShowAllowOrRevertBetaVersionsDialog { get; }

        public bool CheckForUpdatesOnStartup
        {
            get => ApplicationUpdateSettings.Instance.CheckForUpdatesOnStartup;
            set
            {
                if (value != ApplicationUpdateSettings.Instance.CheckForUpdatesOnStartup)
                {
                    ApplicationUpdateSettings.Instance.CheckForUpdatesOnStartup = value;
                    // Each change is saved immediately rather than on window close.
                    ApplicationUpdateSettings.Instance.Save();
                    OnPropertyChanged(s_checkForUpdatesOnStartupPropertyChangedEventArgs);
                }
            }
        }

        public bool AllowCheckToFindMajorVersions
        {
            get
            {
                // The setting is read once and cached; from then on the getter returns the cached
                // value.
                if (!m_allowMajorVersions.HasValue)
                    m_allowMajorVersions = ApplicationUpdateSettings.Instance.AllowCheckToFindMajorVersions;
                return m_allowMajorVersions.Value;
            }
            set
            {
                // The comparison is against the stored setting, not the cache, so a stale cache
                // cannot block a real change.
                if (value != ApplicationUpdateSettings.Instance.AllowCheckToFindMajorVersions)
                {
                    ApplicationUpdateSettings.Instance.AllowCheckToFindMajorVersions = value;
                    ApplicationUpdateSettings.Instance.Save();
                    m_allowMajorVersions = value;
                    // Each service reruns OnRefresh and its filter under the new setting.
                    foreach (UpdatesServiceViewModel svcVM in m_services)
                    {
                        svcVM.Refresh();
                    }
                    OnPropertyChanged(s_allowCheckToFindMajorVersionsPropertyChangedEventArgs);
                }
            }
        }

        public bool AllowBetaVersions
        {
            get => ApplicationUpdateSettings.Instance.AllowBetaVersions;
            set
            {
                if (value != ApplicationUpdateSettings.Instance.AllowBetaVersions)
                {
                    ApplicationUpdateSettings.Instance.AllowBetaVersions = value;
                    ApplicationUpdateSettings.Instance.Save();
                    foreach (UpdatesServiceViewModel svcVM in m_services)
                    {
                        svcVM.Refresh();
                    }
                    OnPropertyChanged(s_allowBetaVersionsPropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// False once disposed; with no services, All returns true, so settings count as editable.
        /// </summary>
        public bool CanEditSettings
        {
            get
            {
                var result = false;
                if (!m_isDisposed)
                {
                    result = m_services.All(s => s.CanEditSettings);
                }
                return result;
            }
        }

        /// <summary>
        /// Occurs when the application wants to close and lets you handle it.
        /// </summary>
        public Action<bool?> RequestCloseApplication { get; set; }

        /// <summary>
        /// Returns true when atleast one service is blocking
        /// </summary>
        public bool IsBlocking
        {
            // The dialog's existence is the state. When the setter runs off the dispatcher thread,
            // the dialog is created later, and until then this still reads false.
            get { return m_blockingDownloadDialog != null; }
            private set
            {
                if (value != this.IsBlocking)
                {
                    // ShowBlockingDownloadDialog uses the first blocking service as the dialog's
                    // DataContext.
                    if (value) ShowBlockingDownloadDialog();
                    else CloseBlockingDownloadDialog();

                    OnPropertyChanged(s_isBlockingChangedEventArgs);
                }
            }
        }

        #region public methods

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private static readonly PropertyChangedEventArgs s_allowCheckToFindMajorVersionsPropertyChangedEventArgs = new PropertyChangedEventArgs(nameof(AllowCheckToFindMajorVersions));
        private static readonly PropertyChangedEventArgs s_canEditSettingsChangedEventArgs = new PropertyChangedEventArgs(nameof(CanEditSettings));
        private static readonly PropertyChangedEventArgs s_checkForUpdatesOnStartupPropertyChangedEventArgs = new PropertyChangedEventArgs(nameof(CheckForUpdatesOnStartup));
        private static readonly PropertyChangedEventArgs s_allowBetaVersionsPropertyChangedEventArgs = new PropertyChangedEventArgs(nameof(AllowBetaVersions));

        /// <summary>
        /// Each call appends services and attaches the handlers that Dispose later removes.
        /// </summary>
        protected void Initialize(IEnumerable<UpdatesServiceViewModel> services)
        {
            foreach (var service in services)
            {
                service.Service.StateChanged += service_StateChanged;
                service.Service.RequestCloseApplication += service_RequestCloseApplication;
                service.Service.RequestCloseBlockingWindow += service_RequestCloseBlockingWindow;
                service.Service.EnableUpdateCheckingChanged += service_EnableUpdateCheckingChanged;
                m_services.Add(service);
            }

            // The check command stays disabled until this first run sets its flag.
            UpdateCommands();
        }

        private void OnCheckForUpdates()
        {
            foreach (var service in m_services)
            {
                // Services with update checking turned off are skipped.
                if (service.Service.EnableUpdateChecking)
                {
                    service.Service.CheckForUpdates();
                }
            }
        }

        private void service_StateChanged(object sender, EventArgs e)
        {
            if (!m_isDisposed)
            {
                // Setting IsBlocking can show or close the dialog, so disposal is checked again
                // before the commands and CanEditSettings are refreshed.
                IsBlocking = m_services.Any(s => s.IsBlocking);
                if (!m_isDisposed)
                {
                    UpdateCommands();
                    OnPropertyChanged(s_canEditSettingsChangedEventArgs);
                }
            }
        }

        private void service_RequestCloseApplication(object sender, EventArgs e)
        {
            CloseBlockingDownloadDialog();
            // true marks a close requested by a service, while OnCloseWindow passes null for a
            // close from the window.
            RequestCloseApplication?.Invoke(true);
        }

        private void service_RequestCloseBlockingWindow(object sender, EventArgs e)
        {
            CloseBlockingDownloadDialog();
        }

        private void service_EnableUpdateCheckingChanged(object sender, EventArgs e)
        {
            UpdateCommands();
        }

        private void ShowBlockingDownloadDialog()
        {
            if (!m_dispatcher.CheckAccess())
            {
                // Re-enters this method on the dispatcher thread with an empty argument list.
                m_dispatcher.BeginInvoke(
                       (Action)ShowBlockingDownloadDialog,
                       new object[] { });
                return;
            }

            // Both checks run on the dispatcher thread, so a posted call after Dispose, or a
            // repeated show, does nothing.
            if (m_isDisposed) return;

            if (m_blockingDownloadDialog != null) return;

            // Blocking is re-evaluated here; if no service is still blocking when a posted call
            // runs, no dialog appears.
            var service = UpdatesServices.FirstOrDefault(s => s.IsBlocking);
            if (service != null)
            {
                m_blockingDownloadDialog = new BlockingDownloadDialog
                {
                    Owner = m_owner,
                    DataContext = service
                };

                // Show is modeless, so this returns at once, and the owner keeps the dialog above
                // the main window.
                m_blockingDownloadDialog.Show();
            }
        }

        private void CloseBlockingDownloadDialog()
        {
            if (!m_dispatcher.CheckAccess())
            {
                m_dispatcher.BeginInvoke(
                       (Action)CloseBlockingDownloadDialog,
                       new object[] { });
                return;
            }

            if (m_blockingDownloadDialog != null)
            {
                m_blockingDownloadDialog.Close();
                // Cleared so that IsBlocking reads false and a later show can create a new dialog.
                m_blockingDownloadDialog = null;
            }
        }

        private void OnShowAllowOrRevertBetaVersionsDialog()
        {
            // When betas are on, the revert dialog is shown and betas are turned off whatever it
            // returns. Otherwise betas are enabled only when the warning dialog returns true, so
            // closing it counts as declining.
            if(AllowBetaVersions)
            {
                new RevertToReleasedVersionsDialog
                {
                    Owner = m_owner
                }.ShowDialog();
                AllowBetaVersions = false;
            }
            else
            {
                AllowBetaVersions = new AllowBetaVersionsWarningDialog
                {
                    Owner = m_owner
                }.ShowDialog() == true;
            }            
        }

        private static readonly PropertyChangedEventArgs s_isBlockingChangedEventArgs = new PropertyChangedEventArgs(nameof(IsBlocking));

        private void OnPropertyChanged(PropertyChangedEventArgs arg)
        {
            PropertyChanged?.Invoke(this, arg);
        }

        internal void UpdateCommands()
        {
            // Checking needs editable settings and at least one service with checking enabled;
            // with no services Any is false, so the command stays disabled.
            this.m_allowCheckForUpdates = this.CanEditSettings && m_services.Any(s => s.Service.EnableUpdateChecking);
            CheckForUpdates.RaiseCanExecuteChanged();
            CloseWindow.RaiseCanExecuteChanged();
        }

        private void OnCloseWindow()
        {
            // null marks a close requested from the window rather than by a service.
            RequestCloseApplication?.Invoke(null);
        }
    }
}
