namespace Qualefen.Infrastructure.ApplicationUpdates
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Qualefen.Infrastructure.Properties;

    /// <summary>
    /// A service for automating the checking, acquisition and installation of application updates.
    /// </summary>
    public class AutomaticUpdatesManager : ApplicationUpdatesService
    {
        private const string s_source = "AutomaticUpdatesManager";
        /// <summary>
        /// The cache file lives under the local cache folder, in a subfolder that mirrors the Azure
        /// storage folder with '/' turned into '\'. For example "apps/beta" gives
        /// localCacheFolder\apps\beta\ApplicationUpdate.bin.
        /// </summary>
        private const string s_cacheFileName = "ApplicationUpdate.bin";
        private bool m_areUpdatesAvailable;

        /// <summary>
        /// Initialises a new instance of the <see cref="AutomaticUpdatesManager"/> class.
        /// </summary>
        /// <param name="applicationName">The name of the application.</param>
        /// <param name="currentVersion">The current version of the application.</param>
        /// <param name="isBeta">Indicates whether the service is running beta software</param>
        /// <param name="localCacheFolder">The local folder where the application update service may store persistent information.</param>
        /// <param name="azureStorageFolder">The Azure storage folder.</param>
        /// <param name="logAction">The delegate used to log messages.</param>
        public AutomaticUpdatesManager(
            string applicationName, Version currentVersion, bool isBeta, string localCacheFolder, string azureStorageFolder, Action<Severity, string, string, object[]> logAction) : 
            base(
                applicationName, 
                currentVersion, 
                isBeta,
                Path.Combine(localCacheFolder, azureStorageFolder.Replace('/', '\\'), s_cacheFileName), 
                azureStorageFolder, 
                logAction)
        {
        }

        /// <summary>
        /// Occurs when <see cref="AreUpdatesAvailable"/> changes.
        /// </summary>
        public event EventHandler AreUpdatesAvailableChanged;

        /// <summary>
        /// Gets a value indicating whether application updates are available.
        /// </summary>
        public bool AreUpdatesAvailable
        {
            get
            {
                return this.m_areUpdatesAvailable;
            }

            private set
            {
                // The event is raised only on a real change, so repeated state changes with the
                // same outcome stay silent.
                if (this.m_areUpdatesAvailable != value)
                {
                    this.m_areUpdatesAvailable = value;
                    this.AreUpdatesAvailableChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Installs downloaded updates.
        /// </summary>
        protected override void InstallApplication()
        {
            // Not allowed
        }

        /// <inheritdoc/>
        protected override void OnStateChanged()
        {
            this.AreUpdatesAvailable = this.Updates.Any(u =>
            {
                if (u.Release.Major > CurrentApplicationVersion.Major)
                {
                    return true;
                }
                else if (u.Release.Major == CurrentApplicationVersion.Major)
                {
                    if (u.Release.Minor > CurrentApplicationVersion.Minor)
                    {
                        return true;
                    }
                    else if (u.Release.Minor == CurrentApplicationVersion.Minor)
                    {
                        if (u.Release.Build > CurrentApplicationVersion.Build)
                        {
                            return true;
                        }
                        else if (u.Release.Build == CurrentApplicationVersion.Build)
                        {
                            if (u.Release.Patch > CurrentApplicationVersion.Revision)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            });

            // The flag is updated before the base notification runs.
            base.OnStateChanged();
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The installer is started only while disposing, and only when an update was
                // downloaded and InstallApp is set. The download is cleared only after the process
                // starts. A start failure is logged, keeps the download and still lets base
                // disposal run.
                if ((this.DownloadedApplication != null) && this.InstallApp)
                {
                    try
                    {
                        // Start the installer of the new application
                        Process.Start(this.DownloadedApplication.InstallerFilePath);
                        this.ClearDownloadedApplication();
                    }
                    catch (System.ComponentModel.Win32Exception ex)
                    {
                        var description = string.Format(
                            CultureInfo.CurrentCulture, Resources.FailedToStartInstallerX, ex.Message);
                        this.AddLogMessage(Severity.Error, s_source, description);
                    }
                }
            }

            base.Dispose(disposing);
        }
    }
}
