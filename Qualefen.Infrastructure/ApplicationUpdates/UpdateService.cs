namespace Qualefen.Infrastructure.ApplicationUpdates
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using Qualefen.Infrastructure.Properties;

    /// <summary>
    /// Base class for update services
    /// </summary>
    public abstract class UpdateService : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The base path to be used when retrieving application updates from the cloud.
        /// </summary>
        protected const string s_updatesPathBase = "downloads/Updates/";
        private const string s_rootPath = @"Northwind Telemetry";
        private const string s_releaseNote = "Release Note";
        private const string s_pdfFileExtension = ".pdf";
        private const string s_openVerb = "Open";

        private static readonly PropertyChangedEventArgs s_lastCheckTimePropertyChangedEventArgs =
            new PropertyChangedEventArgs("LastCheckTime");
        private static readonly PropertyChangedEventArgs s_progressPercentageChangedEventArgs =
            new PropertyChangedEventArgs("Progress");
        private readonly bool m_allowBeta;
        private readonly Version m_currentApplicationVersion;
        private readonly bool m_currentApplicationIsBeta;
        private readonly string m_source;
        private DateTime m_lastCheckTime;
        private int m_progress;
        private string m_lastError;
        private bool m_disposed = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateService"/> class.
        /// </summary>
        /// <param name="source">A string to be used as the source when logging messages.</param>
        /// <param name="currentApplicationVersion">The current version of the application.</param>
        /// <param name="isBeta">Indicates whether the service is running beta software</param>
        protected UpdateService(string source, Version currentApplicationVersion, bool isBeta)
        {
            this.m_source = source;
            this.m_currentApplicationVersion = currentApplicationVersion;
            this.m_currentApplicationIsBeta = isBeta;
            this.m_allowBeta = this.m_currentApplicationIsBeta || QualefenDomain.IsOnQualefenDomain;
        }

        /// <summary>
        /// Occurs when a property value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the downloads folder
        /// </summary>
        public static string DownloadDirectory { get; } = Path.Combine(GetDownloadsFolderPath(), "Downloads");

        /// <summary>
        /// Gets the current application version
        /// </summary>
        public Version CurrentApplicationVersion
        {
            get
            {
                return this.m_currentApplicationVersion;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current application is a beta version.
        /// </summary>
        public bool CurrentApplicationIsBeta
        {
            get
            {
                return this.m_currentApplicationIsBeta;
            }
        }

        /// <summary>
        /// Gets a value indicating whether checking for updates and downloading updates signified as beta releases is permitted.
        /// </summary>
        public bool AllowBeta
        {
            get
            {
                return this.m_allowBeta;
            }
        }

        /// <summary>
        /// Gets the progress indicator (in percent) when a file download is running.
        /// </summary>
        public int Progress
        {
            get
            {
                return this.m_progress;
            }

            protected set
            {
                if (value != this.m_progress)
                {
                    this.m_progress = value;
                    this.OnPropertyChanged(s_progressPercentageChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets the text for (and whether) the <see cref="LastError"/> should be displayed.
        /// </summary>
        public string LastError
        {
            get
            {
                return this.m_lastError;
            }

            protected set
            {
                if (value != this.m_lastError)
                {
                    this.m_lastError = value;
                    this.OnPropertyChanged("LastError");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        protected bool IsDisposed
        {
            get { return this.m_disposed; }
        }

        /// <summary>
        /// Adds a message to the log
        /// </summary>
        /// <param name="severity">The severity level</param>
        /// <param name="source">The source of the log message</param>
        /// <param name="description">A description of the log message</param>
        /// <param name="parameterValues">The parameters of the log message</param>
        protected abstract void AddLogMessage(Severity severity, string source, string description, params object[] parameterValues);

        /// <summary>
        /// Gets or sets the last time that an update was checked for.
        /// </summary>
        public DateTime LastCheckTime
        {
            get
            {
                return this.m_lastCheckTime;
            }

            protected set
            {
                if (value != this.m_lastCheckTime)
                {
                    this.m_lastCheckTime = value;
                    this.OnPropertyChanged(s_lastCheckTimePropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Dispose of the instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Dispose of the instance
        /// </summary>
        /// <param name="disposing">True if called by the Dispose method; otherwise false</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!this.m_disposed)
                {
                    this.m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Extracts an .exe, .bin or .msi file from an archive file
        /// </summary>
        /// <param name="downloadedFilePath">The full path to a downloaded archive file</param>
        /// <param name="destinationDirectory">The directory to contain the extracted file</param>
        /// <param name="overwrite">Set to true if the destination directory can be overwritten; otherwise, set to false.</param>
        /// <param name="requiredExtension">The required file extension of the extracted file.</param>
        /// <param name="findReleaseNote">Whether to search for a release note in the extracted files.</param>
        /// <param name="extractedFilePath">The full path to the extracted file</param>
        /// <param name="releaseNotePath">The full path to the extracted release note file</param>
        /// <param name="errorMessage">A message describing the failure, if the extraction did not complete successfully.</param>
        /// <returns>True on success; otherwise, false</returns>
        protected bool ExtractFile(string downloadedFilePath, string destinationDirectory, bool overwrite, string requiredExtension, bool findReleaseNote, out string extractedFilePath, out string releaseNotePath, out string errorMessage)
        {
            var result = false;
            extractedFilePath = null;
            releaseNotePath = null;
            errorMessage = null;
            var filename = Path.GetFileName(downloadedFilePath);

            try
            {
                var exists = Directory.Exists(destinationDirectory);
                if (!exists)
                {
                    Directory.CreateDirectory(destinationDirectory);
                }

                if (!Path.GetExtension(downloadedFilePath).Equals(requiredExtension, StringComparison.OrdinalIgnoreCase))
                {
                    this.AddLogMessage(
                        Severity.Information, m_source, "Extracting {0}...", filename);

                    if (overwrite || !exists)
                    {
                        // Overwrite any existing files
                        using (var archive = ZipFile.OpenRead(downloadedFilePath))
                        {
                            var releaseNotePathSet = false;
                            var foundMultipleReleaseNotePaths = false;
                            foreach (var entry in archive.Entries)
                            {
                                // Note, assumes that the extracted path is the same as the archived path
                                var extractedPath = CombineWithinDirectory(destinationDirectory, entry.FullName);

                                // Just in case the sub directories within the archive do not exist
                                var extractedDirectory = Path.GetDirectoryName(extractedPath);
                                if (!Directory.Exists(extractedDirectory))
                                {
                                    Directory.CreateDirectory(extractedDirectory);
                                }

                                var extractedFilename = Path.GetFileName(extractedPath);
                                if (!string.IsNullOrEmpty(extractedFilename))
                                {
                                    entry.ExtractToFile(extractedPath, true);

                                    if (Path.GetExtension(extractedFilename) == requiredExtension)
                                    {
                                        if (string.IsNullOrEmpty(extractedFilePath))
                                        {
                                            extractedFilePath = extractedPath;
                                        }
                                    }
                                    else if (findReleaseNote && extractedFilename.Contains(s_releaseNote) && Path.GetExtension(extractedFilename) == s_pdfFileExtension)
                                    {
                                        if (!releaseNotePathSet)
                                        {
                                            releaseNotePath = extractedPath;
                                            releaseNotePathSet = true;
                                        }
                                        else
                                        {
                                            foundMultipleReleaseNotePaths = true;
                                        }
                                    }
                                }
                            }

                            if (foundMultipleReleaseNotePaths)
                            {
                                // Emergency don't open any release notes
                                releaseNotePath = null;
                            }
                        }

                        if (!string.IsNullOrEmpty(extractedFilePath))
                        {
                            this.AddLogMessage(
                                Severity.Information, m_source, "{0} extracted, expected {1} content found", filename, requiredExtension);
                            result = true;
                        }
                        else
                        {
                            errorMessage = string.Format(
                                CultureInfo.CurrentCulture,
                                Resources.XExtractedButDidNotContainExpectedYFile,
                                filename,
                                requiredExtension);
                            this.AddLogMessage(Severity.Error, m_source, errorMessage);
                        }
                    }
                    else
                    {
                        errorMessage = string.Format(
                            CultureInfo.CurrentCulture,
                            Resources.FailedToExtractXTargetDirectoryYAlreadyExists,
                            filename,
                            destinationDirectory);
                        this.AddLogMessage(Severity.Error, m_source, errorMessage);
                    }
                }
                else
                {
                    this.AddLogMessage(
                        Severity.Information,
                        m_source, 
                        "{0} is already a {1} file and does not need extracting",
                        filename,
                        requiredExtension);

                    if (destinationDirectory != Path.GetDirectoryName(downloadedFilePath))
                    {
                        extractedFilePath = Path.Combine(destinationDirectory, filename);
                        File.Copy(downloadedFilePath, extractedFilePath, true);
                    }
                    else
                    {
                        extractedFilePath = downloadedFilePath;
                    }
                    
                    result = true;
                }
            }
            catch (IOException ex)
            {
                errorMessage = string.Format(CultureInfo.CurrentCulture, Resources.FailedToExtractXY, filename, ex.Message);
                this.AddLogMessage(Severity.Error, m_source, errorMessage);
            }
            catch (System.UnauthorizedAccessException ex)
            {
                errorMessage = string.Format(CultureInfo.CurrentCulture, Resources.FailedToExtractXY, filename, ex.Message);
                this.AddLogMessage(Severity.Error, m_source, errorMessage);
            }
            catch (InvalidDataException ex)
            {
                errorMessage = string.Format(CultureInfo.CurrentCulture, Resources.FailedToExtractXY, filename, ex.Message);
                this.AddLogMessage(Severity.Error, m_source, errorMessage);
            }

            return result;
        }

        /// <summary>
        /// Extracts a release note file from an archive file
        /// </summary>
        /// <param name="downloadedFilePath">The full path to a downloaded archive file</param>
        /// <param name="destinationDirectory">The directory to contain the extracted file</param>
        /// <param name="overwrite">Set to true if the destination directory can be overwritten; otherwise, set to false.</param>
        /// <param name="releaseNotePath">The full path to the extracted release note file</param>
        /// <param name="errorMessage">A message describing the failure, if the extraction did not complete successfully.</param>
        /// <returns>True on success; otherwise, false</returns>
        protected bool ExtractReleaseNoteFile(string downloadedFilePath, string destinationDirectory, bool overwrite, out string releaseNotePath, out string errorMessage)
        {
            var result = false;
            releaseNotePath = null;
            errorMessage = null;
            var filename = Path.GetFileName(downloadedFilePath);

            try
            {
                var exists = Directory.Exists(destinationDirectory);
                if (!exists)
                {
                    Directory.CreateDirectory(destinationDirectory);
                }

                this.AddLogMessage(
                    Severity.Information, m_source, "Extracting {0}...", filename);

                if (overwrite || !exists)
                {
                    // Overwrite any existing files
                    using (var archive = ZipFile.OpenRead(downloadedFilePath))
                    {
                        var releaseNotePathSet = false;
                        var foundMultipleReleaseNotePaths = false;
                        foreach (var entry in archive.Entries)
                        {
                            // Note, assumes that the extracted path is the same as the archived path
                            var extractedPath = CombineWithinDirectory(destinationDirectory, entry.FullName);

                            // Just in case the sub directories within the archive do not exist
                            var extractedDirectory = Path.GetDirectoryName(extractedPath);
                            if (!Directory.Exists(extractedDirectory))
                            {
                                Directory.CreateDirectory(extractedDirectory);
                            }

                            var extractedFilename = Path.GetFileName(extractedPath);
                            if (!string.IsNullOrEmpty(extractedFilename))
                            {
                                entry.ExtractToFile(extractedPath, true);

                                if (extractedFilename.Contains(s_releaseNote) && Path.GetExtension(extractedFilename) == s_pdfFileExtension)
                                {
                                    if (!releaseNotePathSet)
                                    {
                                        releaseNotePath = extractedPath;
                                        releaseNotePathSet = true;
                                    }
                                    else
                                    {
                                        foundMultipleReleaseNotePaths = true;
                                    }
                                }
                            }
                        }

                        if (foundMultipleReleaseNotePaths)
                        {
                            // Emergency don't open any release notes
                            releaseNotePath = null;
                        }
                    }

                    if (!string.IsNullOrEmpty(releaseNotePath))
                    {
                        this.AddLogMessage(
                            Severity.Information, m_source, "{0} extracted, release note found", filename);
                        result = true;
                    }
                    else
                    {
                        errorMessage = string.Format(
                            CultureInfo.CurrentCulture,
                            "{0} extracted, multiple or no release notes found",
                            filename);
                        this.AddLogMessage(Severity.Information, m_source, errorMessage);
                    }
                }
                else
                {
                    errorMessage = string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.FailedToExtractXTargetDirectoryYAlreadyExists,
                        filename,
                        destinationDirectory);
                    this.AddLogMessage(Severity.Error, m_source, errorMessage);
                }
            }
            catch (IOException ex)
            {
                errorMessage = string.Format(CultureInfo.CurrentCulture, Resources.FailedToExtractXY, filename, ex.Message);
                this.AddLogMessage(Severity.Error, m_source, errorMessage);
            }
            catch (System.UnauthorizedAccessException ex)
            {
                errorMessage = string.Format(CultureInfo.CurrentCulture, Resources.FailedToExtractXY, filename, ex.Message);
                this.AddLogMessage(Severity.Error, m_source, errorMessage);
            }
            catch (InvalidDataException ex)
            {
                errorMessage = string.Format(CultureInfo.CurrentCulture, Resources.FailedToExtractXY, filename, ex.Message);
                this.AddLogMessage(Severity.Error, m_source, errorMessage);
            }

            return result;
        }

        /// <summary>
        /// Open a release note file
        /// </summary>
        /// <param name="releaseNotePath">The full path to the file</param>
        protected void OpenReleaseNoteFile(string releaseNotePath)
        {
            if (!string.IsNullOrEmpty(releaseNotePath))
            {
                var startInfo = new System.Diagnostics.ProcessStartInfo(releaseNotePath) { Verb = s_openVerb, UseShellExecute = true };
                try
                {
                    var process = new System.Diagnostics.Process
                    {
                        StartInfo = startInfo
                    };

                    using (process)
                    {
                        process.Start();
                    }
                }
                catch (System.IO.IOException)
                {
                    // Ignore
                }
                catch (System.UnauthorizedAccessException)
                {
                    // Ignore
                }
                catch (System.InvalidOperationException)
                {
                    // Ignore
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Raise a property changed event
        /// </summary>
        /// <param name="name">The property name</param>
        protected void OnPropertyChanged(string name)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Raise a property changed event
        /// </summary>
        /// <param name="args">The event args</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            this.PropertyChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Combines a directory with an archive entry name, requiring the result to lie within the directory
        /// </summary>
        /// <param name="directory">The destination directory</param>
        /// <param name="entryName">The archive entry name</param>
        /// <returns>The combined path</returns>
        private static string CombineWithinDirectory(string directory, string entryName)
        {
            var combined = Path.Combine(directory, entryName);
            var root = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(combined).StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(string.Format(CultureInfo.InvariantCulture, "Archive entry {0} lies outside the destination directory", entryName));
            }

            return combined;
        }

        /// <summary>
        /// Gets the Windows downloads folder path
        /// </summary>
        /// <returns>The Windows downloads folder path</returns>
        private static string GetDownloadsFolderPath()
        {
            var systemDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
            if (string.IsNullOrEmpty(systemDir))
            {
                throw new InvalidOperationException("Could not determine Windows system folder");
            }

            return Path.Combine(Path.GetPathRoot(systemDir), s_rootPath);
        }
    }
}
