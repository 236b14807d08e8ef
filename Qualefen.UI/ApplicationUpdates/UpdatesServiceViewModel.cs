/*
 * Abstract base view model that binds one IUpdatesService to the updates UI. It listens to the
 * service's state and available-updates events and exposes the download, install, cancel and
 * folder commands. It enables those commands from the service state and from which UpdateViewModel
 * items are selected. Subclasses supply Items, AllUpdates and OnRefresh. The default collection
 * view over Items filters what is shown, and Refresh runs OnRefresh, refilters, sets AnyUpdates
 * and recalculates the commands. Selection changes call UpdateCommands, and Dispose detaches the
 * service handlers and clears Service.
 */
using Qualefen.Infrastructure.ApplicationUpdates;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Data;

namespace Qualefen.UI.ApplicationUpdates
{
    public abstract class UpdatesServiceViewModel : IDisposable, INotifyPropertyChanged
    {
        #region Fields

        private bool m_allowCancel;
        private bool m_anyUpdates;
        private readonly ListCollectionView m_view;
        private bool m_allowInstall;
        private bool m_allowDownload;
        /// <summary>
        /// Changed only by SetState; it starts at Idle, the default value, until the service raises
        /// StateChanged.
        /// </summary>
        private ApplicationUpdateState m_state;

        #endregion

        /// <summary>
        /// Read by the base constructor before any derived constructor body runs, so it must
        /// already be usable at that point.
        /// </summary>
        public abstract IEnumerable Items { get; }
        protected abstract IEnumerable<UpdateViewModel> AllUpdates { get; }
        protected abstract void OnRefresh();

        #region constructor

        /// <summary>
        /// The filter decides which Items are shown, and AnyUpdates is based on the filtered view,
        /// not on the raw item count.
        /// </summary>
        protected UpdatesServiceViewModel(IUpdatesService service, Predicate<object> filter)
        {
            Service = service;
            Service.StateChanged += Service_StateChanged;
            Service.Updates.AvailableUpdatesChanged += Service_Updates_AvailableUpdatesChanged;

            // The CanExecute delegates read cached flags, so they change only when UpdateCommands
            // runs and raises CanExecuteChanged.
            Download = new SimpleCommand(OnDownload, () => m_allowDownload);
            InstallNow = new SimpleCommand(OnInstallNow, () => m_allowInstall);
            InstallOnClose = new SimpleCommand(OnInstallOnClose, () => m_allowInstall);
            OpenReleaseNote = new SimpleCommand<IAvailableUpdate>(OnOpenReleaseNote);
            OpenDownloadFolder = new SimpleCommand<IAvailableUpdate>(OnOpenDownloadFolder);
            Cancel = new SimpleCommand(OnCancel, () => m_allowCancel);

            // GetDefaultView returns the view shared by every binding to the same collection, so
            // this filter applies to all of them. The cast holds when Items is an IList source,
            // for which WPF creates a ListCollectionView.
            m_view = (ListCollectionView)CollectionViewSource.GetDefaultView(Items);
            m_view.Filter = filter;

            // This calls the derived OnRefresh from the base constructor, before the derived
            // constructor body has run.
            Refresh();
        }

        #endregion

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A second Dispose does nothing because Service is null afterwards, and
                // UpdateCommands then disables every command.
                if (Service != null)
                {
                    Service.StateChanged -= Service_StateChanged;
                    Service.Updates.AvailableUpdatesChanged -= Service_Updates_AvailableUpdatesChanged;
                    Service = null;
                }
            }
        }
        #endregion

        #region bindable properties

        public IUpdatesService Service { get; private set; }

        public bool AnyUpdates
        {
            get { return m_anyUpdates; }
            private set
            {
                if (m_anyUpdates != value)
                {
                    m_anyUpdates = value;
                    OnAnyUpdatesChanged();
                }
            }
        }

        private void OnAnyUpdatesChanged()
        {
            OnPropertyChanged("AnyUpdates");
            AnyUpdatesChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler AnyUpdatesChanged;

        public SimpleCommand Download { get; }
        public SimpleCommand InstallNow { get; }
        public SimpleCommand InstallOnClose { get; }
        public SimpleCommand<IAvailableUpdate> OpenReleaseNote { get; }
        public SimpleCommand<IAvailableUpdate> OpenDownloadFolder { get; }
        public SimpleCommand Cancel { get; }

        public bool AllowCancel
        {
            get { return m_allowCancel; }
            set
            {
                if (value != m_allowCancel)
                {
                    m_allowCancel = value;
                    OnPropertyChanged(nameof(AllowCancel));
                }
            }
        }

        /// <summary>
        /// This is not the raw service state: DownloadCancelled and DownloadError keep the previous
        /// value.
        /// </summary>
        public ApplicationUpdateState State => m_state;

        /// <summary>
        /// True only while the service is Idle, Checked or ReadyToInstall; an UpdateState value not
        /// listed here throws when this is read.
        /// </summary>
        public bool CanEditSettings
        {
            get
            {
                var result = false;
                switch (Service.State)
                {
                    case UpdateState.Idle:
                    case UpdateState.Checked:
                    case UpdateState.ReadyToInstall:
                        result = true;
                        return result;

                    case UpdateState.Checking:
                    case UpdateState.StartingDownload:
                    case UpdateState.Downloading:
                    case UpdateState.Downloaded:
                    case UpdateState.DownloadCancelled:
                    case UpdateState.DownloadError:
                    case UpdateState.Installing:
                        return result;

                    default:
                        throw new ArgumentException("Unknown value for Application Update State");
                }
            }
        }

        /// <summary>
        /// Blocking is possible only in the download and install states. It also requires automatic
        /// downloads and a current download flagged BlockUI. For example, Downloading in Auto mode
        /// with BlockUI gives true, the same in any other mode gives false, and a null
        /// CurrentDownload gives false.
        /// </summary>
        public bool IsBlocking
        {
            get
            {
                var result = false;
                switch (Service.State)
                {
                    case UpdateState.Idle:
                    case UpdateState.Checking:
                    case UpdateState.Checked:
                        break;

                    case UpdateState.StartingDownload:
                    case UpdateState.Downloading:
                    case UpdateState.Downloaded:
                    case UpdateState.DownloadCancelled:
                    case UpdateState.DownloadError:
                    case UpdateState.ReadyToInstall:
                    case UpdateState.Installing:
                        result = ((Service.DownloadMode == DownloadMode.Auto) && (Service.CurrentDownload?.Flags.HasFlag(AvailableUpdateFlags.BlockUI) == true));
                        break;
                    default:
                        throw new ArgumentException("Unknown value for Application Update State");
                }

                return result;
            }
        }

        /// <summary>
        /// With nothing selected this is false, and so is the property below.
        /// </summary>
        public bool AnySelectedUpdatesRequireDownloading => SelectedUpdates.Any(u => !u.IsDownloaded);

        /// <summary>
        /// The Any check is needed because All is true on an empty sequence, so without it an empty
        /// selection would count as fully downloaded.
        /// </summary>
        public bool AllSelectedUpdatesAlreadyDownloaded => SelectedUpdates.Any() && SelectedUpdates.All(u => u.IsDownloaded);

        /// <summary>
        /// Re-evaluated on each access by walking AllUpdates, so it always reflects the current
        /// selection.
        /// </summary>
        protected IEnumerable<IAvailableUpdate> SelectedUpdates
            => AllUpdates.Where(u => u.IsSelected).Select(u => u.Update);

        #endregion

        #region public methods

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        internal void Refresh()
        {
            OnRefresh();
            m_view.Refresh();
            // Items hidden by the filter do not count, so a collection whose items are all
            // filtered out gives false.
            AnyUpdates = !m_view.IsEmpty;
            UpdateCommands();
        }

        private void Service_StateChanged(object sender, EventArgs e)
        {
            SetState(Service.State);
        }

        /// <summary>
        /// Derives the download, install and cancel flags from the service state and the selection.
        /// For example, Checked with two updates selected allows both download and install.
        /// ReadyToInstall with only one selected update, whose FilePath is empty, allows cancel but
        /// not install. It then raises the notifications for the derived properties, which have
        /// none of their own.
        /// </summary>
        internal void UpdateCommands()
        {
            bool allowInstall = false, allowDownload = false, allowCancel = false;

            // After Dispose, Service is null, so every command ends up disabled instead of this
            // throwing.
            if (Service != null)
            {
                switch (Service.State)
                {
                    case UpdateState.Idle:
                    case UpdateState.Checking:
                    case UpdateState.Installing:
                        allowCancel = false;
                        allowInstall = false;
                        allowDownload = false;
                        break;
                    case UpdateState.Checked:
                        allowCancel = false;
                        allowInstall = allowDownload = SelectedUpdates.Any();
                        break;
                    case UpdateState.StartingDownload:
                    case UpdateState.Downloading:
                    case UpdateState.Downloaded:
                    case UpdateState.DownloadCancelled:
                    case UpdateState.DownloadError:
                        allowCancel = true;
                        allowInstall = false;
                        allowDownload = false;
                        break;
                    case UpdateState.ReadyToInstall:
                        allowCancel = true;
                        allowDownload = false;
                        allowInstall = SelectedUpdates.Any(u => !string.IsNullOrEmpty(u.FilePath));
                        break;
                    default:
                        throw new ArgumentException("Invalid Service.State argument.");
                }
            }

            // Download and install are only seen through the commands, so their flags are set
            // directly; cancel goes through AllowCancel so that bindings are notified.
            m_allowDownload = allowDownload;
            m_allowInstall = allowInstall;
            AllowCancel = allowCancel;

            Download.RaiseCanExecuteChanged();
            InstallNow.RaiseCanExecuteChanged();
            InstallOnClose.RaiseCanExecuteChanged();
            Cancel.RaiseCanExecuteChanged();
            // These strings must match the property names exactly, because they bypass
            // CallerMemberName.
            OnPropertyChanged("AnySelectedUpdatesRequireDownloading");
            OnPropertyChanged("AllSelectedUpdatesAlreadyDownloaded");
            OnPropertyChanged("CanEditSettings");
        }

        private void OnDownload()
        {
            Service.Download(SelectedUpdates);
            // The commands are recalculated right after the request, in addition to the
            // recalculation that follows the service's StateChanged.
            UpdateCommands();
        }

        private void OnInstallNow()
        {
            Service.InstallNow(SelectedUpdates);
        }

        private void OnInstallOnClose()
        {
            Service.InstallOnClose(SelectedUpdates);
        }

        private void OnOpenReleaseNote(IAvailableUpdate update)
        {
            Service.OpenReleaseNote(update);
        }

        private void OnOpenDownloadFolder(IAvailableUpdate app)
        {
            try
            {
                // Opens the directory that holds the update file; IO and access errors are
                // swallowed so the command then does nothing, while any other exception still
                // propagates.
                Process.Start(Path.GetDirectoryName(app.FilePath));
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private void OnCancel()
        {
            Service.CancelUpdate();
        }

        /// <summary>
        /// Maps the service state to the view state, then raises State and recalculates the
        /// commands even when the mapped value did not change.
        /// </summary>
        private void SetState(UpdateState state)
        {
            ApplicationUpdateState applicationUpdateState;

            switch (state)
            {
                case UpdateState.Idle: applicationUpdateState = ApplicationUpdateState.Idle; break;
                case UpdateState.Checking: applicationUpdateState = ApplicationUpdateState.Checking; break;
                case UpdateState.Checked: applicationUpdateState = ApplicationUpdateState.Checked; break;
                case UpdateState.Downloading: applicationUpdateState = ApplicationUpdateState.Downloading; break;
                case UpdateState.Downloaded: applicationUpdateState = ApplicationUpdateState.Downloaded; break;
                case UpdateState.StartingDownload: applicationUpdateState = ApplicationUpdateState.StartingDownload; break;
                case UpdateState.ReadyToInstall: applicationUpdateState = ApplicationUpdateState.ReadyToInstall; break;
                case UpdateState.Installing: applicationUpdateState = ApplicationUpdateState.Installing; break;
                case UpdateState.DownloadCancelled:
                case UpdateState.DownloadError:
                    // The cancelled and error states have no view state of their own, so the
                    // current one is kept while the commands are still recalculated.
                    applicationUpdateState = m_state; break;
                default:
                    throw new NotImplementedException(String.Format("State '{0}' is not supported in this view.", Service.State));
            }

            m_state = applicationUpdateState;
            OnPropertyChanged("State");
            UpdateCommands();
        }

        private void Service_Updates_AvailableUpdatesChanged(object sender, EventArgs e)
        {
            // A change to the available updates runs the same full Refresh sequence as
            // construction.
            Refresh();
        }

        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
