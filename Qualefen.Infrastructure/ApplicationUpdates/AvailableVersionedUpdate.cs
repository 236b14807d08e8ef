/*
 * Adds an immutable version and beta flag to AvailableUpdate. FormattedVersion is built on first
 * use and cached. The cache never goes stale, because Version and IsBeta are set only in the
 * constructors.
 */
using System;
using System.Diagnostics;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    [DebuggerDisplay("{Name} v{Version.Major}.{Version.Minor}.{Version.Build}.{Version.Revision}{IsBeta ? \" Beta\" : \"\"}")]
    public abstract class AvailableVersionedUpdate : AvailableUpdate, IAvailableVersionedUpdate
    {
        private string m_formattedVersion;

        protected AvailableVersionedUpdate(string name, Version version, bool isBeta, string sourcePath, AvailableUpdateFlags flags, ILogWriter logWriter)
            : base(name, sourcePath, flags, logWriter)
        {
            this.Version = version;
            this.IsBeta = isBeta;
        }

        protected AvailableVersionedUpdate(string name, Version version, bool isBeta, string sourcePath, AvailableUpdateFlags flags, string filePath, string releaseNoteFilePath, ILogWriter logWriter)
            : base(name, sourcePath, flags, filePath, releaseNoteFilePath, logWriter)
        {
            this.Version = version;
            this.IsBeta = isBeta;
        }

        public Version Version { get; }
        public bool IsBeta { get; }

        public string FormattedVersion
        {
            get
            {
                if (this.m_formattedVersion == null)
                {
                    // Uses Revision as the fourth number, with the localized beta label as the
                    // suffix when IsBeta is set.
                    this.m_formattedVersion = VersionHelper.FormatFullVersionNumber(this.Version.Major, this.Version.Minor, this.Version.Build, this.Version.Revision, this.IsBeta ? Qualefen.Infrastructure.Properties.Resources.Beta : string.Empty);
                } // if ()
                return this.m_formattedVersion;
            }
        }
    }
}
