namespace Qualefen.Infrastructure.ApplicationUpdates
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using Qualefen.Infrastructure.ApplicationUpdates.XML;
    using Qualefen.Infrastructure.Properties;

    /// <summary>
    /// Represents an application release. Should only be created by ApplicationUpdateService and others
    /// </summary>
    [DebuggerDisplay("{Name} {Version}")]
    public class ApplicationRelease : INotifyPropertyChanged
    {
        private string m_version;
        private string m_installerFilePath;
        private string m_releaseNotePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationRelease"/> class.
        /// </summary>
        /// <param name="name">The application name</param>
        /// <param name="release">The <see cref="Release"/></param>
        internal ApplicationRelease(string name, Release release)
        {
            this.Name = name;
            this.Release = release;
        }

        /// <summary>
        /// Raised when property values change
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the application name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the version number
        /// </summary>
        public string Version
        {
            get
            {
                if (this.m_version == null)
                {
                    this.m_version = VersionHelper.FormatFullVersionNumber(
                        this.Release.Major, 
                        this.Release.Minor, 
                        this.Release.Build, 
                        this.Release.Patch, 
                        this.Release.IsBeta ? Resources.Beta : string.Empty);
                }

                return this.m_version;
            }
        }

        /// <summary>
        /// Gets the <see cref="Release"/>
        /// </summary>
        public Release Release { get; }

        /// <summary>
        /// Gets or sets the path to the installer file
        /// </summary>
        public string InstallerFilePath
        {
            get
            {
                return this.m_installerFilePath;
            }

            set
            {
                if (value != this.m_installerFilePath)
                {
                    this.m_installerFilePath = value;
                    this.OnPropertyChanged("InstallerFilePath");
                }
            }
        }

        /// <summary>
        /// Gets or sets the release notes path
        /// </summary>
        public string ReleaseNotePath
        {
            get
            {
                return this.m_releaseNotePath;
            }

            set
            {
                if (this.m_releaseNotePath != value)
                {
                    this.m_releaseNotePath = value;
                    this.OnPropertyChanged("ReleaseNotePath");
                }
            }
        }

        private void OnPropertyChanged(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
