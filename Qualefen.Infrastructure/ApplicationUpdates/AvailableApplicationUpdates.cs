using Qualefen.Infrastructure.ApplicationUpdates.XML;
using Qualefen.Infrastructure.Logging;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Threading;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// List of updates applicable to a specific application
    /// </summary>
    public sealed class AvailableApplicationUpdates : FlatListAvailableUpdates
    {
        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="applicationName">Name of the application to check updates for. Case insensitive</param>
        /// <param name="currentApplicationVersion">Version of application for which to check for updates</param>
        /// <param name="allowSideBySideInstallation">Indicates whether full installations can install side-by-side</param>
        /// <param name="sourceUri">URI of the resource containing update information in XML format</param>
        /// <param name="localCacheFilePath">Path of a local file to copy the source to</param>
        /// <param name="webOperations">The web operations</param>
        /// <param name="fileOperations">The file operations</param>
        /// <param name="logWriter">Optional log writer</param>
        internal AvailableApplicationUpdates(
            string applicationName,
            Version currentApplicationVersion,
            bool allowSideBySideInstallation,
            string sourceUri,
            string localCacheFilePath,
            IWebOperations webOperations,
            IFileOperations fileOperations,
            ILogWriter logWriter)
            : base(s_logSource, logWriter)
        {
            // Store fields
            m_applicationName = applicationName;
            m_currentApplicationVersion = currentApplicationVersion;
            m_sourceUri = sourceUri;
            m_localCacheFilePath = localCacheFilePath;
            m_webOperations = webOperations;
            m_fileOperations = fileOperations;

            // Flags are recomputed from this value and the current version on every Load and
            // refresh; they are not cached. With a current version of 3.2, a 3.3 or 4.0 release
            // may install side by side when allowed, while 3.2.7 requires the application to
            // close.
            m_allowSideBySideInstallation = allowSideBySideInstallation;
        }

        #endregion

        #region AvailableApplicationUpdates Members

        /// <summary>
        /// True if new applications are available, false otherwise.
        /// </summary>
        public override bool AnyAvailable
        {
            get
            {
                // Betas stay in the list and are filtered here, so toggling AllowBetaVersions
                // changes the result without a new check. Only strictly newer versions count.
                return m_entries.Cast<IAvailableVersionedUpdate>().Any(u =>
                    // Include any future versions
                    (ApplicationUpdateSettings.Instance.AllowBetaVersions || !u.IsBeta) &&
                    u.Version > m_currentApplicationVersion);
            }
        }

        /// <summary>
        /// Loads available applications from local persistent store
        /// </summary>
        /// <remarks>If the file doesn't exist nothinng is loaded. If the file is corrupt or can't be read, then nothing
        /// is loaded and the error is logged</remarks>
        public override void Load()
        {
            // Load if it exists
            try
            {
                // A missing file loads nothing, but OnAvailableUpdatesChanged still fires below.
                if (m_fileOperations.Exists(m_localCacheFilePath))
                {
                    // The reader leaves the stream open; the outer using closes it.
                    using (Stream stream = m_fileOperations.OpenRead(m_localCacheFilePath))
                    using (BinaryReader reader = new BinaryReader(stream, Encoding.Default, true))
                    {
                        // Version 1 files have no release-note path. Any version outside 1 to
                        // s_currentVersion is skipped with a warning.
                        int version = reader.ReadInt32();
                        if (version > 0 && version <= s_currentVersion) // Verify version
                        {
                            // Must mirror the timestamp write in Save.
                            LastCheckTime = reader.ReadDateTime();

                            int count = reader.ReadInt32();
                            // Entries are added as they are read. A truncated file raises
                            // EndOfStreamException, an IOException, after the earlier entries are
                            // already in the list.
                            for (int i = 0; i < count; ++i)
                            {
                                string name = reader.ReadString();
                                string sourcePath = reader.ReadString();
                                int major = reader.ReadInt32();
                                int minor = reader.ReadInt32();
                                int build = reader.ReadInt32();
                                int patch = reader.ReadInt32();
                                bool isBeta = reader.ReadBoolean();
                                string filePath = reader.ReadString();
                                // A vanished file clears the path so the update is downloaded
                                // again. An empty string, as written by Save, also means not
                                // downloaded.
                                if (!string.IsNullOrEmpty(filePath))
                                {
                                    // Check whether the file still exists - it may have been deleted
                                    if (!m_fileOperations.Exists(filePath))
                                    {
                                        filePath = null; // Reset it
                                    }
                                }

                                // Read release note file path and check if it still exists. May have been
                                // deleted
                                string releaseNoteFilePath = null;
                                if (version > 1)
                                {
                                    releaseNoteFilePath = reader.ReadString();
                                    if (!String.IsNullOrEmpty(releaseNoteFilePath))
                                    {
                                        if (!m_fileOperations.Exists(releaseNoteFilePath))
                                        {
                                            releaseNoteFilePath = null; // Reset
                                        }
                                    }
                                }

                                // Add to the list
                                m_entries.Add(new AvailableApplicationUpdate(
                                    name,
                                    new Release
                                    {
                                        Location = sourcePath,
                                        Major = major,
                                        Minor = minor,
                                        Build = build,
                                        Patch = patch,
                                        IsBeta = isBeta
                                    },
                                    m_allowSideBySideInstallation &&
                                        (major != m_currentApplicationVersion.Major || minor != m_currentApplicationVersion.Minor)
                                            ? AvailableUpdateFlags.ShowReleaseNote | AvailableUpdateFlags.CanSideBySideInstall
                                            : AvailableUpdateFlags.ShowReleaseNote | AvailableUpdateFlags.RequiresApplicationClose,
                                    filePath,
                                    releaseNoteFilePath,
                                    m_logWriter));
                            }

                            AddLogEntry(Severity.Debug, "Loaded '" + m_localCacheFilePath + "'");
                        }
                        else
                        {
                            AddLogEntry(Severity.Warning, "'" + m_localCacheFilePath + "' was saved in a newer version of software, unable to read");
                        }
                    }
                }
            }
            catch (IOException ex)
            {
                // Also catches EndOfStreamException from a truncated or corrupt file.
                AddLogEntry(Severity.Error, "Failed to open '" + m_localCacheFilePath + "' (" + ex.Message + ")");
            }
            catch (UnauthorizedAccessException ex)
            {
                AddLogEntry(Severity.Error, "Failed to open '" + m_localCacheFilePath + "' (" + ex.Message + ")");
            }

            // Indicate we've loaded a new list
            OnAvailableUpdatesChanged();
        }

        /// <summary>
        /// Saves application to local persistent store
        /// </summary>
        /// <remarks>If the file doesn't exist it will be created. If the file is corrupt or can't be read, then the file
        /// will be overwritten and the error is logged</remarks>
        public override void Save()
        {
            // Save to disk
            try
            {
                // Field order and types must match Load exactly.
                using (Stream stream = m_fileOperations.Create(m_localCacheFilePath))
                using (BinaryWriter writer = new BinaryWriter(stream, Encoding.Default, true))
                {
                    // Write version
                    writer.Write(s_currentVersion);

                    // Write timestamp
                    writer.Write(LastCheckTime);

                    // Write applications
                    writer.Write(m_entries.Count);
                    foreach (AvailableApplicationUpdate update in m_entries)
                    {
                        writer.Write(update.Name);
                        // BinaryWriter throws ArgumentNullException on a null string, which these
                        // catch blocks do not handle, so Name and Location must be set.
                        writer.Write(update.Release.Location);
                        writer.Write(update.Release.Major);
                        writer.Write(update.Release.Minor);
                        writer.Write(update.Release.Build);
                        writer.Write(update.Release.Patch);
                        writer.Write(update.Release.IsBeta);
                        // Null paths are written as empty strings, which Load treats as not
                        // downloaded.
                        writer.Write(update.FilePath ?? string.Empty);
                        writer.Write(update.ReleaseNoteFilePath ?? string.Empty);
                    }

                    // Truncate to the current length just in case it was longer before
                    stream.SetLength(stream.Position);
                }

                AddLogEntry(Severity.Debug, "Saved '" + m_localCacheFilePath + "'");
            }
            catch (IOException ex)
            {
                AddLogEntry(Severity.Error, "Failed to save '" + m_localCacheFilePath + "' (" + ex.Message + ")");
            }
            catch (UnauthorizedAccessException ex)
            {
                AddLogEntry(Severity.Error, "Failed to save '" + m_localCacheFilePath + "' (" + ex.Message + ")");
            }
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Template method to refresh the list of available updates from the source
        /// </summary>
        protected override void OnRefresh()
        {
            // Attempt to read the data 3 times
            Updates data = null;
            // Makes up to three attempts (1, 2, 3) and stops early once cancelled. If cancel is
            // already set, nothing is fetched and the failure is logged.
            for (int attempt = 1; attempt < 4 && !m_cancel.WaitOne(0); attempt++)
            {
                AddLogEntry(Severity.Information, String.Format("Checking for updates using {0}, attempt {1}...", m_sourceUri, attempt));

                if (m_webOperations.DownloadXamlBlob(m_sourceUri, m_logWriter, out data))
                {
                    break;
                }
            }

            // When no data was fetched, the current list is left unchanged and no change event
            // fires.
            if (data != null)
            {
                // Filter the updates and marshal back onto UI thread to process
                s_dispatcher.BeginInvoke(new Action(() =>
                {
                    // The queued call can run after disposal, so it does nothing then.
                    if (!IsDisposed)
                    {
                        // Keep a copy of the old applications list so we can copy any already downloaded applications
                        var oldEntries = m_entries.Cast<AvailableApplicationUpdate>().ToList();

                        // Clear the current list of applications and repopulate it
                        m_entries.Clear();

                        // Get the node with contains our applications information
                        Application applicationToCheckFor = data.Applications.FirstOrDefault(a => a.Name.Equals(m_applicationName, StringComparison.OrdinalIgnoreCase));
                        // The application name is matched case-insensitively. When it is not
                        // found, the list stays empty.
                        if (applicationToCheckFor != default(Application))
                        {
                            // Enumerate each release to see if it's applicable to us
                            AddLogEntry(Severity.Information, string.Format("Detected {0} updates", applicationToCheckFor.Releases.Count));
                            // Only releases newer than the current version are kept, newest first.
                            foreach (Release release in applicationToCheckFor.Releases
                                    .Where(r => r.ToVersion() > m_currentApplicationVersion)
                                    .OrderByDescending(r => r.ToVersion()))
                            {
                                // There's a newer release, create the update info
                                AvailableApplicationUpdate update =
                                    new AvailableApplicationUpdate(
                                        applicationToCheckFor.Name,
                                        release,
                                        m_allowSideBySideInstallation &&
                                            (release.Major != m_currentApplicationVersion.Major || release.Minor != m_currentApplicationVersion.Minor)
                                                ? AvailableUpdateFlags.ShowReleaseNote | AvailableUpdateFlags.CanSideBySideInstall
                                                : AvailableUpdateFlags.ShowReleaseNote | AvailableUpdateFlags.RequiresApplicationClose,
                                        m_logWriter);

                                // Copy release extraction location if this application has been updated before
                                AvailableApplicationUpdate matchingOldUpdate =
                                    oldEntries.FirstOrDefault(u => u.Name == update.Name &&
                                                                    u.SourcePath == update.SourcePath &&
                                                                    u.Release.ToVersion() == update.Release.ToVersion());
                                // A release with the same name, source and version reuses the
                                // earlier extraction and release-note paths, so a re-check does
                                // not force a new download.
                                if (matchingOldUpdate != null)
                                {
                                    update.UpdateDownloadedInfo(matchingOldUpdate.FilePath, matchingOldUpdate.ReleaseNoteFilePath);
                                }

                                // Add to list
                                m_entries.Add(update);
                            }
                        }
                        else
                        {
                            AddLogEntry(Severity.Information, "No updates available");
                        }

                        // Fire event
                        OnAvailableUpdatesChanged();
                    }
                }));
            }
            else
            {
                AddLogEntry(Severity.Error, "Failed to check for updates");
            }
        }
        #endregion

        #region Fields
        // Dependencies
        private readonly string m_applicationName;
        private readonly Version m_currentApplicationVersion;
        private readonly string m_sourceUri;
        private readonly string m_localCacheFilePath;
        private readonly IFileOperations m_fileOperations;
        private readonly IWebOperations m_webOperations;

        // File version on save
        private const int s_currentVersion = 2;

        // Is an side-by-side installation permitted
        private bool m_allowSideBySideInstallation;

        // Log source
        private static readonly string s_logSource = "AvailableApplicationUpdates";
        #endregion
    }
}
