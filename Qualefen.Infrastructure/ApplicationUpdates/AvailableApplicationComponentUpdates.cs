/*
 * Keeps the list of available updates for application components, one group per component name,
 * and moves it between three places. Load rebuilds the groups from a local binary cache, and Save
 * writes the same fields in the same order. OnRefresh downloads the update description with up to
 * three attempts, then rebuilds the groups on the shared dispatcher. During that rebuild it
 * carries over each group's IgnoreUpdates choice and any downloaded file paths from the groups it
 * replaces. AnyAvailable checks the current groups against m_currentVersions. Load and Save must
 * change together, because Load reads the fields back purely by position.
 */
using Qualefen.Infrastructure.ApplicationUpdates.XML;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    public sealed class AvailableApplicationComponentUpdates : GroupedAvailableUpdates
    {
        private static readonly string s_logSource = "AvailableApplicationComponentUpdates";
        /// <summary>
        /// Installed version for each component name. A missing key means the component is not
        /// installed: such a component is accepted only when m_allowNewComponents is set, and
        /// AnyAvailable then counts its group as available. The dictionary instance passed in is
        /// kept, not copied, so the caller's later changes are seen here.
        /// </summary>
        private readonly Dictionary<string, Version> m_currentVersions;
        /// <summary>
        /// When false, components with no entry in m_currentVersions are skipped by both Load and
        /// OnRefresh.
        /// </summary>
        private readonly bool m_allowNewComponents;
        private readonly string m_sourceUri;
        private readonly string m_expectedFileExtension;
        private readonly string m_localCacheFilePath;

        private readonly IFileOperations m_fileOperations;
        private readonly IWebOperations m_webOperations;
        /// <summary>
        /// Format number that Save writes first. Load accepts only values from 1 up to this value,
        /// so raise it whenever the cache layout changes.
        /// </summary>
        private const int s_currentVersion = 1;
        /// <summary>
        /// Upper bound on download tries in OnRefresh. Attempts run back to back with no delay.
        /// </summary>
        private const int s_maxDownloadAttempts = 3;
        private readonly string m_applicationName;
        private readonly Version m_applicationVersion;

        /// <summary>
        /// Only stores its arguments. No groups exist until Load or OnRefresh runs.
        /// </summary>
        internal AvailableApplicationComponentUpdates(string applicationName, Version applicationVersion, Dictionary<string, Version> currentVersions, bool allowNewComponents, string sourceUri, string expectedFileExtension, string localCacheFilePath, IWebOperations webOperations, IFileOperations fileOperations, ILogWriter logWriter)
            : base(AvailableApplicationComponentUpdates.s_logSource, logWriter)
        {
            this.m_applicationName = applicationName;
            this.m_applicationVersion = applicationVersion;
            this.m_currentVersions = currentVersions;
            this.m_allowNewComponents = allowNewComponents;
            this.m_sourceUri = sourceUri;
            this.m_expectedFileExtension = expectedFileExtension;
            this.m_localCacheFilePath = localCacheFilePath;
            this.m_webOperations = webOperations;
            this.m_fileOperations = fileOperations;
        }

        public override bool AnyAvailable
        {
            get
            {
                // A group counts when it is not ignored and either its component is not installed
                // or it holds an update newer than the installed version. Betas count only when
                // AllowBetaVersions is set. Example: installed 2.1 with a single 2.2 beta update
                // counts only when betas are allowed. The indexer runs only after ContainsKey has
                // returned true.
                return this.m_groups.Any(g => !g.IgnoreUpdates && (!this.m_currentVersions.ContainsKey(g.Name) || g.Updates.Cast<IAvailableVersionedUpdate>().Any(u => (ApplicationUpdateSettings.Instance.AllowBetaVersions || !u.IsBeta) && u.Version > this.m_currentVersions[g.Name])));
            }
        }

        /// <summary>
        /// Appends groups to m_groups without clearing it first. A missing cache file just leaves
        /// the groups unchanged.
        /// </summary>
        public override void Load()
        {
            try
            {
                if (this.m_fileOperations.Exists(this.m_localCacheFilePath))
                {
                    using (Stream stream = this.m_fileOperations.OpenRead(this.m_localCacheFilePath))
                    using (BinaryReader reader = new BinaryReader(stream, Encoding.Default, true))
                    {
                        int version = reader.ReadInt32();
                        // Zero, negative or too-high format numbers are rejected as a whole and
                        // only logged, so nothing from the file is used.
                        if (version > 0 && version <= s_currentVersion)
                        {
                            this.LastCheckTime = reader.ReadDateTime();
                            int groupsCount = reader.ReadInt32();
                            for (int groupIndex = 0; groupIndex < groupsCount; groupIndex++)
                            {
                                string componentName = reader.ReadString();
                                bool allowSideBySideInstallation = reader.ReadBoolean();
                                bool requiresApplicationRestart = reader.ReadBoolean();
                                bool ignoreUpdates = reader.ReadBoolean();

                                Version currentVersion;
                                this.m_currentVersions.TryGetValue(componentName, out currentVersion);

                                // Even when the component is skipped (group stays null), every
                                // field of its record is still read below. This keeps the reader
                                // positioned on the next record.
                                bool allowNewComponents = this.m_allowNewComponents || currentVersion != null;
                                AvailableUpdateGroup group = allowNewComponents ? new AvailableUpdateGroup(this, componentName, allowSideBySideInstallation, requiresApplicationRestart) { IgnoreUpdates = ignoreUpdates } : null;

                                int updatesCount = reader.ReadInt32();
                                for (int updateIndex = 0; updateIndex < updatesCount; updateIndex++)
                                {
                                    string name = reader.ReadString();
                                    string location = reader.ReadString();
                                    int major = reader.ReadInt32();
                                    int minor = reader.ReadInt32();
                                    int build = reader.ReadInt32();
                                    int patch = reader.ReadInt32();
                                    bool isBeta = reader.ReadBoolean();
                                    string filePath = reader.ReadString();
                                    // Cached paths whose files no longer exist are dropped, so the
                                    // update reports itself as not downloaded. The empty string
                                    // that Save writes for "no file" passes through unchanged.
                                    if (!string.IsNullOrEmpty(filePath) && !this.m_fileOperations.Exists(filePath))
                                    {
                                        filePath = null;
                                    } // if ()
                                    string releaseNoteFilePath = reader.ReadString();
                                    if (!string.IsNullOrEmpty(releaseNoteFilePath) && !this.m_fileOperations.Exists(releaseNoteFilePath))
                                    {
                                        releaseNoteFilePath = null;
                                    } // if ()

                                    // Always read in full, even for skipped components, so the
                                    // stream stays aligned.
                                    Collection<MinimumApplicationVersion> minimumApplicationVersions = new Collection<MinimumApplicationVersion>();
                                    int minimumApplicationVersionsCount = reader.ReadInt32();
                                    for (int minimumApplicationVersionIndex = 0; minimumApplicationVersionIndex < minimumApplicationVersionsCount; minimumApplicationVersionIndex++)
                                    {
                                        MinimumApplicationVersion minimumApplicationVersion = new MinimumApplicationVersion();
                                        minimumApplicationVersion.Name = reader.ReadString();
                                        minimumApplicationVersion.Major = reader.ReadInt32();
                                        minimumApplicationVersion.Minor = reader.ReadInt32();
                                        minimumApplicationVersion.Build = reader.ReadInt32();
                                        minimumApplicationVersion.Patch = reader.ReadInt32();
                                        minimumApplicationVersions.Add(minimumApplicationVersion);
                                    }

                                    if (allowNewComponents)
                                    {
                                        // The update needs an application restart if the group
                                        // requires one, or if side-by-side installation is off and
                                        // the update has the installed major.minor. Example:
                                        // installed 3.2.5 without side-by-side; an update to 3.2.7
                                        // needs a restart, while 3.3.0 is marked side-by-side.
                                        // OnRefresh applies the same rule.
                                        AvailableApplicationUpdate update = new AvailableApplicationUpdate(name, new Release { Location = location, Major = major, Minor = minor, Build = build, Patch = patch, IsBeta = isBeta, MinimumApplicationVersions = minimumApplicationVersions }, (requiresApplicationRestart || (!allowSideBySideInstallation && currentVersion != null && major == currentVersion.Major && minor == currentVersion.Minor)) ? (AvailableUpdateFlags.Installable | AvailableUpdateFlags.RequiresApplicationRestart) : (AvailableUpdateFlags.Installable | AvailableUpdateFlags.AllowSideBySideInstallation), filePath, releaseNoteFilePath, this.m_logWriter);
                                        update.ExpectedFileExtension = this.m_expectedFileExtension;
                                        group.Add(update);
                                    }
                                }
                                // Groups left empty are not kept.
                                if (allowNewComponents && group.Updates.Any())
                                {
                                    this.m_groups.Add(group);
                                }
                            }
                            this.AddLogEntry(Severity.Debug, "Loaded '" + this.m_localCacheFilePath + "'");
                        }
                        else
                        {
                            this.AddLogEntry(Severity.Warning, "'" + this.m_localCacheFilePath + "' was saved in a newer version of software, unable to read");
                        } // else
                    } // using
                } // if ()
            } // try
            catch (IOException ex)
            {
                this.AddLogEntry(Severity.Error, "Failed to open '" + this.m_localCacheFilePath + "' (" + ex.Message + ")");
            } // catch
            catch (UnauthorizedAccessException ex)
            {
                this.AddLogEntry(Severity.Error, "Failed to open '" + this.m_localCacheFilePath + "' (" + ex.Message + ")");
            } // catch
            // Raised in every case, including a missing file, an unreadable format or an IO
            // failure.
            this.OnAvailableUpdatesChanged();
        }

        /// <summary>
        /// Writes fields in exactly the order Load reads them. Null paths are written as empty
        /// strings, because BinaryWriter.Write(string) throws on null.
        /// </summary>
        public override void Save()
        {
            try
            {
                using (Stream stream = this.m_fileOperations.Create(this.m_localCacheFilePath))
                using (BinaryWriter writer = new BinaryWriter(stream, Encoding.Default, true))
                {
                    writer.Write(s_currentVersion);
                    writer.Write(this.LastCheckTime);
                    writer.Write(this.m_groups.Count);
                    foreach (AvailableUpdateGroup group in this.m_groups)
                    {
                        writer.Write(group.Name);
                        writer.Write(group.AllowSideBySideInstallation);
                        writer.Write(group.RequiresApplicationRestart);
                        writer.Write(group.IgnoreUpdates);
                        writer.Write(group.Updates.Count());
                        // The loop casts each entry, so a group saved here must hold only
                        // AvailableApplicationUpdate instances, or an InvalidCastException is
                        // thrown.
                        foreach (AvailableApplicationUpdate update in group.Updates)
                        {
                            writer.Write(update.Name);
                            writer.Write(update.Release.Location);
                            writer.Write(update.Release.Major);
                            writer.Write(update.Release.Minor);
                            writer.Write(update.Release.Build);
                            writer.Write(update.Release.Patch);
                            writer.Write(update.Release.IsBeta);
                            writer.Write(update.FilePath ?? string.Empty);
                            writer.Write(update.ReleaseNoteFilePath ?? string.Empty);
                            writer.Write(update.Release.MinimumApplicationVersions.Count);
                            foreach (MinimumApplicationVersion value in update.Release.MinimumApplicationVersions)
                            {
                                writer.Write(value.Name);
                                writer.Write(value.Major);
                                writer.Write(value.Minor);
                                writer.Write(value.Build);
                                writer.Write(value.Patch);
                            } // foreach ()
                        } // foreach ()
                    } // foreach ()
                    // Trims any bytes past what was just written, in case the stream from Create
                    // still holds a longer earlier cache.
                    stream.SetLength(stream.Position);
                } // using
                this.AddLogEntry(Severity.Debug, "Saved '" + this.m_localCacheFilePath + "'");
            } // try
            catch (IOException ex)
            {
                this.AddLogEntry(Severity.Error, "Failed to save '" + this.m_localCacheFilePath + "' (" + ex.Message + ")");
            } // catch
            catch (UnauthorizedAccessException ex)
            {
                this.AddLogEntry(Severity.Error, "Failed to save '" + this.m_localCacheFilePath + "' (" + ex.Message + ")");
            } // catch
        }

        /// <summary>
        /// The download loop ends on success, when m_cancel is signalled (polled with a zero
        /// timeout, so it never blocks), or after s_maxDownloadAttempts tries.
        /// </summary>
        protected override void OnRefresh()
        {
            ApplicationComponentUpdates updates = null;
            for (int attempt = 1; attempt <= s_maxDownloadAttempts && !this.m_cancel.WaitOne(0); attempt++)
            {
                this.AddLogEntry(Severity.Information, string.Format("Checking for updates using {0}, attempt {1}...", this.m_sourceUri, attempt));
                if (this.m_webOperations.DownloadXamlBlob<ApplicationComponentUpdates>(this.m_sourceUri, this.m_logWriter, out updates))
                {
                    break;
                } // if ()
            } // for ()
            // A null result is treated as failure, and the current groups are left untouched.
            if (updates != null)
            {
                // The rebuild runs asynchronously on the shared dispatcher, so m_groups is
                // replaced only there. The IsDisposed check skips the work if disposal happened
                // before the callback ran.
                AvailableUpdates.s_dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (!this.IsDisposed)
                        {
                            // The old groups are copied before Clear so IgnoreUpdates and
                            // downloaded files can be carried into the new groups.
                            List<AvailableUpdateGroup> oldGroups = this.m_groups.Cast<AvailableUpdateGroup>().ToList();
                            this.m_groups.Clear();
                            if (updates.Components.Any())
                            {
                                foreach (var component in updates.Components)
                                {
                                    this.AddLogEntry(Severity.Information, string.Format("Detected {0} updates for {1}", component.Releases.Count, component.Name));

                                    Version currentVersion = null;
                                    this.m_currentVersions.TryGetValue(component.Name, out currentVersion);

                                    bool allowNewComponents = this.m_allowNewComponents || currentVersion != null;
                                    if (allowNewComponents)
                                    {
                                        AvailableUpdateGroup oldGroup = oldGroups.FirstOrDefault(g => g.Name == component.Name);
                                        // A group new to this refresh starts not ignored.
                                        AvailableUpdateGroup group = new AvailableUpdateGroup(this, component.Name, component.AllowSideBySideInstallation, component.RequiresApplicationRestart) { IgnoreUpdates = (oldGroup == null ? false : oldGroup.IgnoreUpdates) };
                                        List<Version> updateVersions = new List<Version>();
                                        // Keeps releases newer than the installed version, or all
                                        // releases when the component is not installed, sorted
                                        // newest first.
                                        foreach (Release release in component.Releases.Where(r => currentVersion == null || r.ToVersion() > currentVersion).OrderByDescending(r => r.ToVersion()))
                                        {
                                            // Only the newest eligible release per major.minor is
                                            // kept. Example: releases 4.1.3, 4.1.2 and 4.0.9 yield
                                            // 4.1.3 and 4.0.9. If 4.1.3 requires a newer
                                            // application, it is not recorded, so 4.1.2 takes its
                                            // place.
                                            if (!updateVersions.Any(v => v.Major == release.Major && v.Minor == release.Minor))
                                            {
                                                // The requirement is matched by application name. A
                                                // missing list or a missing entry means the release
                                                // has no minimum.
                                                MinimumApplicationVersion minimumApplicationVersion = release.MinimumApplicationVersions?.FirstOrDefault(min => min.Name == this.m_applicationName);
                                                if (minimumApplicationVersion == null || minimumApplicationVersion.ToVersion() <= this.m_applicationVersion)
                                                {
                                                    AvailableApplicationUpdate update = new AvailableApplicationUpdate(component.Name, release, (component.RequiresApplicationRestart || (!component.AllowSideBySideInstallation && currentVersion != null && release.Major == currentVersion.Major && release.Minor == currentVersion.Minor)) ? (AvailableUpdateFlags.Installable | AvailableUpdateFlags.RequiresApplicationRestart) : (AvailableUpdateFlags.Installable | AvailableUpdateFlags.AllowSideBySideInstallation), this.m_logWriter) { ExpectedFileExtension = this.m_expectedFileExtension };
                                                    // A previous update with the same name, source path
                                                    // and version passes its downloaded file paths to
                                                    // the new one, so completed downloads survive a
                                                    // refresh.
                                                    AvailableApplicationUpdate oldUpdate = oldGroup == null ? null : oldGroup.Updates.Cast<AvailableApplicationUpdate>().FirstOrDefault(u => u.Name == update.Name && u.SourcePath == update.SourcePath && u.Release.ToVersion() == update.Release.ToVersion());
                                                    if (oldUpdate != null)
                                                    {
                                                        update.UpdateDownloadedInfo(oldUpdate.FilePath, oldUpdate.ReleaseNoteFilePath);
                                                    } // if ()
                                                    group.Add(update);
                                                    updateVersions.Add(release.ToVersion());
                                                }
                                            }
                                        } // foreach()
                                        // Components with no eligible releases get no group.
                                        if (group.Updates.Any())
                                        {
                                            this.m_groups.Add(group);
                                        }
                                    }
                                    else
                                    {
                                        this.AddLogEntry(Severity.Information, "No current version found for " + component.Name + " and new items aren't permitted");
                                    } // else
                                } // foreach ()
                            }
                            else
                            {
                                this.AddLogEntry(Severity.Information, "No updates available");
                            }
                            // Also raised when the download listed no components; in that case the
                            // groups have just been cleared.
                            this.OnAvailableUpdatesChanged();
                        } // if ()
                    }));
            }
            else
            {
                // Nothing is posted to the dispatcher, so the existing groups stay as they were.
                this.AddLogEntry(Severity.Error, "Failed to check for updates");
            }
        }
    }
}
