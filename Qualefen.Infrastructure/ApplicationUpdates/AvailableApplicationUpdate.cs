using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Qualefen.Infrastructure.ApplicationUpdates.XML;
using Qualefen.Infrastructure.Properties;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// A release of an application or component from the update downloads file. It downloads the
    /// release archive, extracts its installer and release note, and starts the installer.
    /// </summary>
    public class AvailableApplicationUpdate : AvailableVersionedUpdate
    {
        private const string s_logSource = "AvailableApplicationUpdate";

        public AvailableApplicationUpdate(string name, Release release, AvailableUpdateFlags flags, ILogWriter logWriter)
            : base(name, release.ToVersion(), release.IsBeta, release.Location, flags, logWriter)
        {
            Release = release;
        }

        /// <summary>
        /// Restores an update downloaded earlier, for example from a cache.
        /// </summary>
        public AvailableApplicationUpdate(string name, Release release, AvailableUpdateFlags flags, string filePath, string releaseNoteFilePath, ILogWriter logWriter)
            : base(name, release.ToVersion(), release.IsBeta, release.Location, flags, filePath, releaseNoteFilePath, logWriter)
        {
            Release = release;
        }

        public Release Release { get; }

        /// <summary>
        /// Gets or sets the extension of the installer inside the release archive.
        /// </summary>
        public string ExpectedFileExtension { get; set; } = ".exe";

        /// <summary>
        /// Takes over the files of an earlier download of the same release.
        /// </summary>
        internal void UpdateDownloadedInfo(string filePath, string releaseNoteFilePath)
        {
            FilePath = filePath;
            ReleaseNoteFilePath = releaseNoteFilePath;
        }

        protected override bool OnDownloadAndExtract(string defaultDestinationFolder, IWebOperations webOperations, IFileOperations fileOperations, ManualResetEvent cancel, out string errorMessage)
        {
            string archiveFilePath = Path.Combine(defaultDestinationFolder, Path.GetFileName(SourcePath));
            string filePath, releaseNoteFilePath;
            if (webOperations.DownloadFile(SourcePath, archiveFilePath, cancel, e => Progress = e.ProgressPercentage, LogWriter, out errorMessage) &&
                fileOperations.ExtractFile(archiveFilePath, defaultDestinationFolder, ExpectedFileExtension, out filePath, out releaseNoteFilePath, out errorMessage))
            {
                UpdateDownloadedInfo(filePath, releaseNoteFilePath);
                return true;
            }

            return false;
        }

        protected override bool OnInstall(out string errorMessage)
        {
            errorMessage = null;
            try
            {
                Process.Start(FilePath);
                return true;
            }
            catch (Win32Exception ex)
            {
                errorMessage = string.Format(CultureInfo.CurrentCulture, Resources.FailedToStartInstallerX, ex.Message);
                LogWriter?.AddLogEntry(Severity.Error, s_logSource, errorMessage);
                return false;
            }
        }
    }
}
