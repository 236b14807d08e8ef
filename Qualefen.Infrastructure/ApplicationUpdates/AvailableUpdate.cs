/*
 * Holds the state of one downloadable, installable update and reports every change through
 * PropertyChanged and a matching plain event. Subclasses supply the actual work in
 * OnDownloadAndExtract and OnInstall. The public DownloadAndExtract and Install wrap those methods
 * and copy any error message into LastError on failure. IsDownloaded is derived from FilePath, so
 * a FilePath change also announces IsDownloaded. Each setter compares against the stored value
 * first and raises nothing when the value is unchanged.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    [DebuggerDisplay("{Name}")]
    public abstract class AvailableUpdate : IAvailableUpdate, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared argument instances, reused for every notification of the same property.
        /// </summary>
        private static readonly PropertyChangedEventArgs s_filePathChangedEventArgs = new PropertyChangedEventArgs("FilePath");
        private static readonly PropertyChangedEventArgs s_isDownloadedChangedEventArgs = new PropertyChangedEventArgs("IsDownloaded");
        private static readonly PropertyChangedEventArgs s_lastErrorChangedEventArgs = new PropertyChangedEventArgs("LastError");
        private static readonly PropertyChangedEventArgs s_progressChangedEventArgs = new PropertyChangedEventArgs("Progress");
        private static readonly PropertyChangedEventArgs s_releaseNoteFilePathChangedEventArgs = new PropertyChangedEventArgs("ReleaseNoteFilePath");
        private string m_filePath;
        private string m_releaseNoteFilePath;
        private int m_progress;
        private string m_lastError;

        protected AvailableUpdate(string name, string sourcePath, AvailableUpdateFlags flags, ILogWriter logWriter)
        {
            this.Name = name;
            this.Flags = flags;
            this.SourcePath = sourcePath;
            this.LogWriter = logWriter;
        }

        /// <summary>
        /// Used when restoring an update with known file paths. Assigning through the setters means
        /// a null path changes nothing and raises no event.
        /// </summary>
        protected AvailableUpdate(string name, string sourcePath, AvailableUpdateFlags flags, string filePath, string releaseNoteFilePath, ILogWriter logWriter)
            : this(name, sourcePath, flags, logWriter)
        {
            this.FilePath = filePath;
            this.ReleaseNoteFilePath = releaseNoteFilePath;
        }

        public string Name { get; }
        public string SourcePath { get; }
        public AvailableUpdateFlags Flags { get; }

        public string FilePath
        {
            get { return this.m_filePath; }
            protected set
            {
                if (value != this.m_filePath)
                {
                    this.m_filePath = value;
                    this.OnFilePathChanged();
                } // if ()
            }
        }

        public event EventHandler FilePathChanged;
        /// <summary>
        /// Both property notifications are raised before the plain events, and IsDownloaded is
        /// included because its value follows FilePath.
        /// </summary>
        private void OnFilePathChanged()
        {
            this.OnPropertyChanged(AvailableUpdate.s_filePathChangedEventArgs);
            this.OnPropertyChanged(AvailableUpdate.s_isDownloadedChangedEventArgs);
            this.FilePathChanged?.Invoke(this, EventArgs.Empty);
            this.IsDownloadedChanged?.Invoke(this, EventArgs.Empty);
        }


        public bool IsDownloaded
        {
            // An empty string counts as not downloaded, the same as null.
            get { return !string.IsNullOrEmpty(this.FilePath); }
        }

        public event EventHandler IsDownloadedChanged;

        public string ReleaseNoteFilePath
        {
            get { return m_releaseNoteFilePath; }
            protected set
            {
                if (m_releaseNoteFilePath != value)
                {
                    this.m_releaseNoteFilePath = value;
                    this.OnReleaseNoteFilePathChanged();
                } // if ()
            }
        }
        public event EventHandler ReleaseNoteFilePathChanged;
        private void OnReleaseNoteFilePathChanged()
        {
            this.OnPropertyChanged(AvailableUpdate.s_releaseNoteFilePathChangedEventArgs);
            this.ReleaseNoteFilePathChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// No range is enforced here. SetDownloaded sets 100 and ResetProgress sets 0.
        /// </summary>
        public int Progress
        {
            get { return this.m_progress; }
            protected set
            {
                if (value != this.m_progress)
                {
                    this.m_progress = value;
                    this.OnProgressChanged();
                } // if()
            }
        }

        public event EventHandler ProgressChanged;
        protected virtual void OnProgressChanged()
        {
            this.OnPropertyChanged(AvailableUpdate.s_progressChangedEventArgs);
            this.ProgressChanged?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Written only by DownloadAndExtract, SetDownloaded and Install. A reset stores
        /// string.Empty, not null.
        /// </summary>
        public string LastError
        {
            get { return this.m_lastError; }
            private set
            {
                if (value != this.m_lastError)
                {
                    this.m_lastError = value;
                    this.OnLastErrorChanged();
                } // if()
            }
        }

        public event EventHandler LastErrorChanged;
        protected virtual void OnLastErrorChanged()
        {
            this.OnPropertyChanged(AvailableUpdate.s_lastErrorChangedEventArgs);
            this.LastErrorChanged?.Invoke(this, EventArgs.Empty);
        }

        protected ILogWriter LogWriter { get; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Clears the previous paths, progress and error before calling the subclass, so a failed
        /// download cannot leave a stale FilePath behind.
        /// </summary>
        public bool DownloadAndExtract(string defaultDestinationFolder, IWebOperations webOperations, IFileOperations fileOperations, ManualResetEvent cancel, out string errorMessage)
        {
            this.FilePath = null;
            this.ReleaseNoteFilePath = null;
            this.Progress = 0;
            this.LastError = string.Empty;

            bool result = this.OnDownloadAndExtract(defaultDestinationFolder, webOperations, fileOperations, cancel, out errorMessage);
            if (!result)
            {
                this.LastError = errorMessage;
            } // if()

            return result;
        }

        protected abstract bool OnDownloadAndExtract(string defaultDestinationFolder, IWebOperations webOperations, IFileOperations fileOperations, ManualResetEvent cancel, out string errorMessage);

        /// <summary>
        /// Marks completion in Progress and LastError only. FilePath, and with it IsDownloaded, is
        /// left to the subclass.
        /// </summary>
        public void SetDownloaded()
        {
            this.Progress = 100;
            this.LastError = string.Empty;
        }

        public void ResetProgress()
        {
            this.Progress = 0;
        }

        /// <summary>
        /// LastError is written only on failure, so a successful install keeps whatever value it
        /// already held.
        /// </summary>
        public bool Install(out string errorMessage)
        {
            bool result = this.OnInstall(out errorMessage);
            if (!result)
            {
                this.LastError = errorMessage;
            } // if()
            return result;
        }

        protected abstract bool OnInstall(out string errorMessage);
    }
}
