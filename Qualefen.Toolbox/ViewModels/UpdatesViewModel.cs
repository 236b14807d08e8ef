/*
 * Runs two separate update checks, one for the application and one for the official track library,
 * and lets the user download and install a newer track library. The check command starts both
 * downloads without waiting on them, and each download's callbacks set its own state property.
 * Each callback then raises CanExecuteChanged so bound buttons re-evaluate. The track library
 * update is enabled only after a check has found a newer compatible library. It downloads the
 * package with a WebClient and passes the bytes to the TrackManager. The shared cancellation
 * source and client fields let the cancel command stop either the download stage or the upgrade
 * stage.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Qualefen.Infrastructure;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Tracks;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Unity;
using DordaVio;

namespace Qualefen.Toolbox.ViewModels
{
    public class UpdatesViewModel : NotificationObject
    {
        /// <summary>
        /// Used only to resolve the URI provider each time a check starts.
        /// </summary>
        private readonly IUnityContainer m_container;

        private readonly string m_title;
        private readonly string m_copyright;
        private readonly string m_currentVersionDescription;
        private string m_latestVersionDescription;
        /// <summary>
        /// Download page from the last successful toolbox check; it is cleared on failure, which
        /// disables NavigateToUriCommand.
        /// </summary>
        private string m_url;
        private UpdateCheckState m_updateCheckState;
        /// <summary>
        /// Version of the entry assembly, compared against both the latest toolbox version and the
        /// library's minimum toolbox version.
        /// </summary>
        private readonly Version m_currentVersion;
        private string m_description;

        /// <summary>
        /// Construct a <see cref="UpdatesViewModel"/> passing in a reference to the Unity Container.
        /// </summary>
        public UpdatesViewModel(IUnityContainer container, TrackManager trackManager)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            if (trackManager == null)
            {
                throw new ArgumentNullException("trackManager");
            }

            m_container = container;

            CheckForUpdatesCommand = new DelegateCommand(ExecuteCheckForUpdatesCommand, CanExecuteCheckForUpdatesCommand);
            NavigateToUriCommand = new DelegateCommand(ExecuteNavigateToUriCommand, CanExecuteNavigateToUriCommand);

            // Tracks command handlers.
            UpdateTrackLibraryCommand = new DelegateCommand(ExecuteUpdateTrackLibraryCommand, CanExecuteUpdateTrackLibraryCommand);
            CancelUpdateTrackLibraryCommand = new DelegateCommand(ExecuteCancelUpdateTrackLibraryCommand, CanExecuteCancelUpdateTrackLibraryCommand);

            // The second value from GetAppVersionInfo is not needed here, so it goes into a
            // discarded local.
            string notused;
            VersionInfoHelper.GetAppVersionInfo(out m_title, out notused, out m_currentVersionDescription, out m_copyright);
            m_currentVersion = Assembly.GetEntryAssembly().GetName().Version;

            m_trackManager = trackManager;
            // Keeps the installed-library text current whenever the manager reports a new official
            // version.
            m_trackManager.OfficialTrackLibraryVersionChanged += m_trackManager_OfficialTrackLibraryVersionChanged;
        }

        #region Properties
        public string ApplicationTitle { get { return m_title; } }

        public string CurrentVersionDescription { get { return m_currentVersionDescription; } }

        public string LatestVersionDescription
        {
            get { return m_latestVersionDescription; }
            private set
            {
                // Notification is raised only on an actual change, so assigning the same text
                // twice produces one update, not two.
                if (m_latestVersionDescription != value)
                {
                    m_latestVersionDescription = value;
                    RaisePropertyChanged(() => LatestVersionDescription);
                }
            }
        }

        public string Description
        {
            get { return m_description; }
            private set
            {
                if (m_description != value)
                {
                    m_description = value;
                    RaisePropertyChanged(() => Description);
                }
            }
        }

        public UpdateCheckState State
        {
            get { return m_updateCheckState; }
            private set
            {
                if (m_updateCheckState != value)
                {
                    m_updateCheckState = value;
                    RaisePropertyChanged(() => State);
                }
            }
        }
        #endregion

        #region Commands
        #region Update check command
        public DelegateCommand CheckForUpdatesCommand { get; private set; }

        /// <summary>
        /// Only the toolbox check state gates this command; TrackLibraryState plays no part in it.
        /// </summary>
        private Boolean CanExecuteCheckForUpdatesCommand()
        {
            return State != UpdateCheckState.InProgress;
        }

        /// <summary>
        /// The two checks run independently, and their callbacks may arrive in either order.
        /// </summary>
        private void ExecuteCheckForUpdatesCommand()
        {
            CheckForToolboxUpdates();
            CheckForTrackLibraryUpdates();
        }

        #region Check for Toolbox updates
        private void CheckForToolboxUpdates()
        {
            // Acquire the latest VersionInfo asynchronously.
            var client = new LatestVersionInfoDownloader();
            // InProgress is set before the request starts, so a later callback always moves the
            // state on from it.
            State = UpdateCheckState.InProgress;
            var uriProvider = m_container.Resolve<IUriProvider>();
            client.DownloadAsync(uriProvider.UpdateInfoFileUri, OnLatestVersionAvailable, OnFailure);
        }
        #endregion

        #region Check for Track Library updates

        private void CheckForTrackLibraryUpdates()
        {
            // The previous result is cleared so the update command cannot use library info from an
            // earlier check.
            m_latestTrackLibraryVersion = null;

            // Acquire the latest Track Library version information asynchronously.
            var client = new LatestTrackLibraryVersionInfoDownloader();
            TrackLibraryState = TrackLibraryUpdateCheckState.InProgress;
            var uriProvider = m_container.Resolve<IUriProvider>();
            client.DownloadAsync(uriProvider.TracksUpdateInfoFileUri, OnLatestTrackLibraryVersionAvailable, OnTrackLibraryFailure);
        }

        #endregion
        #endregion

        #region Download command
        public DelegateCommand NavigateToUriCommand { get; private set; }

        private Boolean CanExecuteNavigateToUriCommand()
        {
            // Enabled only when the stored URL is an absolute http or https address, as decided by
            // TryGetWebUri.
            return TryGetWebUri(m_url) != null;
        }

        private void ExecuteNavigateToUriCommand()
        {
            Uri uri = TryGetWebUri(m_url);
            if (uri != null)
            {
                // The absolute URI is handed to the shell, which opens it in the default handler.
                Process.Start(uri.AbsoluteUri);
            }
        }

        /// <summary>
        /// Returns null for an empty string, a relative path, or an absolute URI with another
        /// scheme such as ftp or file; otherwise it returns the parsed URI.
        /// </summary>
        private static Uri TryGetWebUri(string url)
        {
            Uri uri;
            if (String.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return null;
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                return null;
            }
            return uri;
        }
        #endregion
        #endregion

        #region Tracks

        private readonly TrackManager m_trackManager;
        private TrackLibraryVersionInfo m_latestTrackLibraryVersion;
        private TrackLibraryUpdateCheckState m_trackLibraryState;
        /// <summary>
        /// Non-null exactly while an update is running; both the update and cancel commands test
        /// it.
        /// </summary>
        private CancellationTokenSource m_cancellationTokenSource;
        /// <summary>
        /// Set only for the duration of a download, so the cancel command can abort the transfer in
        /// progress.
        /// </summary>
        private WebClient m_webClient;
        private string m_updateTrackLibraryProgressMessage;
        private int m_updateTrackLibraryProgressPercentage;

        #region Tracks properties

        public string CurrentTrackLibraryVersionDescription
        {
            get
            {
                // When no official library is installed, resource text is shown instead of a
                // version number.
                if (!m_trackManager.OfficialTrackLibraryVersion.HasValue)
                {
                    return Properties.Resources.Message_NoOfficialTrackLibraryIsCurrentlyInstalled;
                }
                return String.Format(
                    CultureInfo.CurrentCulture, Properties.Resources.VersionX,
                    m_trackManager.OfficialTrackLibraryVersion.Value);
            }
        }

        public Boolean HideOfficialTracks
        {
            get { return m_trackManager.HideOfficialTracks; }
        }

        public TrackLibraryVersionInfo LatestTrackLibraryVersion
        {
            get { return m_latestTrackLibraryVersion; }
        }

        public TrackLibraryUpdateCheckState TrackLibraryState
        {
            get { return m_trackLibraryState; }
            private set
            {
                if (value != m_trackLibraryState)
                {
                    m_trackLibraryState = value;
                    RaisePropertyChanged(() => TrackLibraryState);
                }
            }
        }
        #endregion

        #region Update Track Library command

        public DelegateCommand UpdateTrackLibraryCommand { get; private set; }

        private Boolean CanExecuteUpdateTrackLibraryCommand()
        {
            // Requires a finished check that found a newer, compatible library, and no update
            // already running.
            return TrackLibraryState == TrackLibraryUpdateCheckState.UpdateIsAvailable && m_cancellationTokenSource == null;
        }

        /// <summary>
        /// Toolbox compatibility is checked before the version comparison. For example, with
        /// toolbox 2.0 and a library that needs 2.1, the state becomes
        /// LatestLibraryRequiresNewerToolbox even if the library is newer. With a compatible
        /// library, version 5 against an installed 4, or against none installed, gives
        /// UpdateIsAvailable.
        /// </summary>
        private void OnLatestTrackLibraryVersionAvailable(TrackLibraryVersionInfo latestLibrary)
        {
            m_latestTrackLibraryVersion = latestLibrary;

            // Is this Track Library newer than the currently installed one?
            if (m_currentVersion >= latestLibrary.MinimumToolboxVersion)
            {
                if (!m_trackManager.OfficialTrackLibraryVersion.HasValue ||
                    latestLibrary.Version > m_trackManager.OfficialTrackLibraryVersion)
                {
                    TrackLibraryState = TrackLibraryUpdateCheckState.UpdateIsAvailable;
                }
                else
                {
                    TrackLibraryState = TrackLibraryUpdateCheckState.CurrentIsLatest;
                }
            }
            else
            {
                TrackLibraryState = TrackLibraryUpdateCheckState.LatestLibraryRequiresNewerToolbox;
            }

            // The library info is announced after the state, so views read both the new state and
            // the new data.
            RaisePropertyChanged(() => LatestTrackLibraryVersion);

            UpdateTrackLibraryCommand.RaiseCanExecuteChanged();
            CheckForUpdatesCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The exception text is folded into the progress message. LatestTrackLibraryVersion stays
        /// null from the check's reset, so the update command stays disabled.
        /// </summary>
        private void OnTrackLibraryFailure(Exception exception)
        {
            UpdateTrackLibraryProgressMessage = String.Format(CultureInfo.CurrentCulture, Properties.Resources.UpdateTrackLibrary_FailedToDetermineLatestVersion, exception.Message);
            TrackLibraryState = TrackLibraryUpdateCheckState.Error;
            RaisePropertyChanged(() => LatestTrackLibraryVersion);

            UpdateTrackLibraryCommand.RaiseCanExecuteChanged();
            CheckForUpdatesCommand.RaiseCanExecuteChanged();
        }

        private void m_trackManager_OfficialTrackLibraryVersionChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => CurrentTrackLibraryVersionDescription);
        }

        /// <summary>
        /// Cancellation is checked after the download and again after the upgrade. The final block
        /// then overrides any message or state, so a cancelled run always returns to
        /// UpdateIsAvailable and can be retried. It relies on m_latestTrackLibraryVersion being
        /// set, which the can-execute rule ensures.
        /// </summary>
        private async void ExecuteUpdateTrackLibraryCommand()
        {
            UpdateTrackLibraryProgressMessage = Properties.Resources.UpdateTrackLibrary_Initiating;
            TrackLibraryState = TrackLibraryUpdateCheckState.InProgress;

            // Create a cancellation manager for this process.
            m_cancellationTokenSource = new CancellationTokenSource();                      

            // Raised right after the token source is created, so the update button disables and
            // the cancel button enables before the download begins.
            UpdateTrackLibraryCommand.RaiseCanExecuteChanged();
            CancelUpdateTrackLibraryCommand.RaiseCanExecuteChanged();

            // Download the library.
            DownloadResult result = await DownloadTrackLibrary(m_latestTrackLibraryVersion.DownloadUrl);

            // Null data means DownloadTrackLibrary caught a WebException. A transfer cancelled
            // through CancelAsync also arrives here, and its message is then cleared by the
            // cancellation block below.
            if (result.Data != null)
            {
                if (!m_cancellationTokenSource.IsCancellationRequested)
                {
                    // Process the library.
                    UpdateTrackLibraryProgressMessage = Properties.Resources.UpdateTrackLibrary_Updating;
                    string errorMessage = null;
                    // The downloaded bytes are wrapped in a stream that is disposed once Upgrade
                    // has finished reading it.
                    using (var stream = new MemoryStream(result.Data))
                    {
                        errorMessage = await m_trackManager.Upgrade(m_latestTrackLibraryVersion, stream, m_cancellationTokenSource.Token);
                    }

                    // A cancel during the upgrade skips the result message, leaving the
                    // cancellation block to reset the state.
                    if (!m_cancellationTokenSource.IsCancellationRequested)
                    {
                        if (String.IsNullOrEmpty(errorMessage))
                        {
                            UpdateTrackLibraryProgressMessage = Properties.Resources.UpdateTrackLibrary_Updated;
                            TrackLibraryState = TrackLibraryUpdateCheckState.CurrentIsLatest;
                        }
                        else
                        {
                            UpdateTrackLibraryProgressMessage = errorMessage;
                            TrackLibraryState = TrackLibraryUpdateCheckState.Error;
                        }
                    }
                }
            }
            else
            {
                UpdateTrackLibraryProgressMessage = result.ErrorMessage;
                TrackLibraryState = TrackLibraryUpdateCheckState.Error;
            }

            if (m_cancellationTokenSource.IsCancellationRequested)
            {
                UpdateTrackLibraryProgressMessage = String.Empty;
                TrackLibraryState = TrackLibraryUpdateCheckState.UpdateIsAvailable;
            }

            // Disposing and nulling the source re-enables UpdateTrackLibraryCommand and disables
            // the cancel command once their CanExecuteChanged is raised below.
            m_cancellationTokenSource.Dispose();
            m_cancellationTokenSource = null;

            UpdateTrackLibraryCommand.RaiseCanExecuteChanged();
            CancelUpdateTrackLibraryCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Carries either the downloaded bytes or a formatted error message. On success
        /// ErrorMessage is null, and after a WebException Data is null.
        /// </summary>
        private class DownloadResult
        {
            public readonly Byte[] Data;
            public readonly String ErrorMessage;

            public DownloadResult(Byte[] data, String errorMessage)
            {
                Data = data;
                ErrorMessage = errorMessage;
            }
        }

        /// <summary>
        /// Only WebException is turned into an error result; any other exception propagates to the
        /// awaiting caller.
        /// </summary>
        private async Task<DownloadResult> DownloadTrackLibrary(string uri)
        {
            Byte[] data = null;
            String errorMessage = null;
            // The client is stored in the field so ExecuteCancelUpdateTrackLibraryCommand can
            // reach it, then set back to null after disposal.
            using (m_webClient = new WebClient())
            {
                // Progress events feed the kilobyte message and the percentage shown during the
                // download.
                m_webClient.DownloadProgressChanged += OnProgressChanged;
                try
                {
                    data = await m_webClient.DownloadDataTaskAsync(uri);
                }
                catch (WebException exception)
                {
                    errorMessage = String.Format(CultureInfo.CurrentCulture, Properties.Resources.UpdateTrackLibrary_FailedToDownload, exception.Message);
                }
            }
            m_webClient = null;

            return new DownloadResult(data, errorMessage);
        }

        #endregion

        #region Cancel Update Track Library command



        public DelegateCommand CancelUpdateTrackLibraryCommand { get; private set; }

        private Boolean CanExecuteCancelUpdateTrackLibraryCommand()
        {
            return m_cancellationTokenSource != null;
        }

        /// <summary>
        /// Both are cancelled because the download is stopped through the client, while the upgrade
        /// stage observes the token.
        /// </summary>
        private void ExecuteCancelUpdateTrackLibraryCommand()
        {
            if (m_cancellationTokenSource != null)
            {
                m_cancellationTokenSource.Cancel();
            }
            if (m_webClient != null)
            {
                m_webClient.CancelAsync();
            }
        }

        public string UpdateTrackLibraryProgressMessage
        {
            get { return m_updateTrackLibraryProgressMessage; }
            private set
            {
                if (value != m_updateTrackLibraryProgressMessage)
                {
                    m_updateTrackLibraryProgressMessage = value;
                    RaisePropertyChanged(() => UpdateTrackLibraryProgressMessage);
                }
            }
        }

        private void OnProgressChanged(object s, DownloadProgressChangedEventArgs e)
        {
            // Byte counts are rounded up to whole kilobytes: 1500 bytes becomes 1500/1024 ≈ 1.46,
            // then 2. A total of -1, reported when the size is unknown, rounds to 0.
            long downloadBytes = (long)Math.Ceiling((double)e.BytesReceived / 1024);
            long totalBytes = (long)Math.Ceiling((double)e.TotalBytesToReceive / 1024);
            UpdateTrackLibraryProgressMessage = String.Format(CultureInfo.CurrentCulture, Properties.Resources.UpdateTrackLibrary_DownloadingXofYKB, downloadBytes, totalBytes);
            // The percentage comes straight from the event, so it stays consistent with the
            // WebClient's own calculation.
            UpdateTrackLibraryProgressPercentage = e.ProgressPercentage;
        }

        public int UpdateTrackLibraryProgressPercentage
        {
            get { return m_updateTrackLibraryProgressPercentage; }
            private set
            {
                if (value != m_updateTrackLibraryProgressPercentage)
                {
                    m_updateTrackLibraryProgressPercentage = value;
                    RaisePropertyChanged(() => UpdateTrackLibraryProgressPercentage);
                }
            }
        }
        #endregion
        #endregion

        private void OnLatestVersionAvailable(VersionInfo latest)
        {
            // Compare the versions.
            if (latest.Version > m_currentVersion)
            {
                State = UpdateCheckState.UpdateIsAvailable;
            }
            else
            {
                State = UpdateCheckState.CurrentIsLatest;
            }

            m_url = latest.DownloadUrl;
            Description = latest.Description;
            // All four version parts are passed separately to the helper that builds the displayed
            // number.
            LatestVersionDescription = VersionInfoHelper.FormatFullVersionNumber(latest.Version.Major, latest.Version.Minor, latest.Version.Build, latest.Version.Revision);

            NavigateToUriCommand.RaiseCanExecuteChanged();
            CheckForUpdatesCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Clearing m_url makes TryGetWebUri return null, which disables navigation once its
        /// CanExecuteChanged is raised.
        /// </summary>
        private void OnFailure(Exception exception)
        {
            State = UpdateCheckState.Error;
            m_url = string.Empty;
            Description = string.Empty;
            LatestVersionDescription = String.Empty;

            NavigateToUriCommand.RaiseCanExecuteChanged();
            CheckForUpdatesCommand.RaiseCanExecuteChanged();
        }

    }
}
