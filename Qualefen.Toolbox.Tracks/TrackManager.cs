/*
 * Keeps an in-memory list of entries for the GPX files of two folders, plus the sorted list of
 * regions those entries belong to, and raises events whenever either list changes. Refresh reads
 * the version file and lists the folders on worker threads, swaps in the new list, announces it
 * and only then reads each track. AddTrack and DeleteTrack change one file and update the list
 * with a matching Replace, Add or Remove event. Upgrade unpacks an archive beside the official
 * folder, swaps the two folders, writes the version and ends by calling Refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Qualefen.Infrastructure;

namespace Qualefen.Toolbox.Tracks
{
    /// <summary>
    /// The track library on disk: the user's tracks, saved as GPX files in the User folder, and the
    /// official library, unpacked from its download into the Official folder with its version
    /// beside it. A file in a subfolder named by a three-letter region code belongs to that region.
    /// Collection and region events are raised on the calling thread; entries are read on a worker.
    /// </summary>
    public sealed class TrackManager
    {
        /// <summary>
        /// FindEntries matches this pattern in every subfolder; AddTrack appends the extension
        /// below to the name it is given.
        /// </summary>
        private const string s_trackFilePattern = "*.gpx";
        private const string s_trackFileExtension = ".gpx";

        private readonly string m_userLibraryPath;
        private readonly string m_officialLibraryPath;
        private readonly string m_officialVersionPath;
        /// <summary>
        /// Refresh replaces this list as a whole, while AddTrack and DeleteTrack edit it in place.
        /// </summary>
        private List<TrackManagerEntry> m_tracks = new List<TrackManagerEntry>();
        /// <summary>
        /// The distinct non-null regions of m_tracks, sorted by code and rebuilt only by
        /// UpdateRegions.
        /// </summary>
        private List<GeographicalInfo> m_regions = new List<GeographicalInfo>();
        private int? m_officialTrackLibraryVersion;

        /// <summary>
        /// The library lives in the roaming application data folder, under the program's company and
        /// product names, as the program's other settings do.
        /// </summary>
        public TrackManager()
            : this(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyCompanyAttribute>().Company,
                Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyProductAttribute>().Product,
                "Tracks"))
        {
        }

        /// <summary>
        /// Only the paths are worked out here; no folder is created until AddTrack saves. For
        /// example, the root "C:\Lib" gives "C:\Lib\User", "C:\Lib\Official" and
        /// "C:\Lib\OfficialVersion.txt".
        /// </summary>
        internal TrackManager(string libraryPath)
        {
            m_userLibraryPath = Path.Combine(libraryPath, "User");
            m_officialLibraryPath = Path.Combine(libraryPath, "Official");
            m_officialVersionPath = Path.Combine(libraryPath, "OfficialVersion.txt");
        }

        public IEnumerable<TrackManagerEntry> Tracks
        {
            // A copy, so a caller's enumeration is not disturbed by later edits to m_tracks.
            get { return m_tracks.ToList(); }
        }

        public IEnumerable<GeographicalInfo> Regions
        {
            get { return m_regions.ToList(); }
        }

        /// <summary>
        /// Refresh is the only reader, so changing this has no effect until the next Refresh.
        /// </summary>
        public bool HideOfficialTracks { get; set; }

        /// <summary>
        /// The version of the installed official library, or null when none is installed.
        /// </summary>
        public int? OfficialTrackLibraryVersion
        {
            get { return m_officialTrackLibraryVersion; }
            private set
            {
                // Raises the event only on a real change: 3 to 3 raises nothing, while null to 3
                // raises once.
                if (m_officialTrackLibraryVersion != value)
                {
                    m_officialTrackLibraryVersion = value;
                    var handler = OfficialTrackLibraryVersionChanged;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }
        }

        public event EventHandler OfficialTrackLibraryVersionChanged;

        public event EventHandler RegionsChanged;

        public event NotifyCollectionChangedEventHandler TracksCollectionChanged;

        /// <summary>
        /// Lists both libraries again (the official one only when HideOfficialTracks is off; a Reset,
        /// then one Add of every entry), then reads each track.
        /// Cancelling stops the reading; it never throws.
        /// </summary>
        public async Task Refresh(CancellationToken cancellationToken)
        {
            var version = await Task.Run(() => ReadOfficialVersion());
            // User entries come first, then official ones. ToList runs inside the worker, so the
            // disk is enumerated off the calling thread.
            var entries = await Task.Run(() => FindEntries(m_userLibraryPath, true).Concat(HideOfficialTracks ? Enumerable.Empty<TrackManagerEntry>() : FindEntries(m_officialLibraryPath, false)).ToList());
            // A cancel at this point leaves every field unchanged and raises no event.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            OfficialTrackLibraryVersion = version;
            // A Reset is sent only when there was something to clear. Going from an empty list to
            // three files therefore raises a single Add carrying all three at index 0.
            bool hadTracks = m_tracks.Any();
            m_tracks = entries;
            if (hadTracks)
            {
                OnTracksCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            if (entries.Any())
            {
                OnTracksCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, entries, 0));
            }
            // Runs after the swap because the regions are derived from m_tracks.
            UpdateRegions();

            // These are the same objects now held in m_tracks, so their StateChanged and
            // TrackChanged events fire from this worker. Entries skipped after a cancel keep their
            // default state, Loading.
            await Task.Run(() =>
            {
                foreach (var entry in entries)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    entry.Load();
                }
            });
        }

        /// <summary>
        /// Saves the track under this name in the root of the user library, replacing a track of the
        /// same name there (names compare without case).
        /// </summary>
        public bool AddTrack(string name, Track track, out string errorMessage)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (track == null) throw new ArgumentNullException("track");

            errorMessage = null;
            string filePath = Path.Combine(m_userLibraryPath, name + s_trackFileExtension);
            // Only entries in the root of the user library can be replaced, and names are matched
            // without case; a track in a region subfolder is never matched.
            var existing = m_tracks.FirstOrDefault(t => t.IsInRootOfUserLibrary && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));

            // The track is renamed before the save, so it keeps the new name even if saving fails.
            track.Name = name;
            try
            {
                Directory.CreateDirectory(m_userLibraryPath);
                // A match whose path differs only in case, such as "Brands.gpx" for the name
                // "brands", has its old file removed before the new one is written.
                if (existing != null && existing.FilePath != filePath)
                {
                    File.Delete(existing.FilePath);
                }
                using (var stream = File.Create(filePath))
                {
                    GpxTrack.Save(track, stream);
                }
            }
            catch (UnauthorizedAccessException)
            {
                // The message depends on whether a file already exists at the target path when the
                // error is caught.
                errorMessage = string.Format(CultureInfo.CurrentCulture,
                    File.Exists(filePath) ? TracksResources.Error_FailedToOverwrite : TracksResources.Error_InsufficientPermissionsToSave, filePath);
                return false;
            }
            catch (IOException ex)
            {
                errorMessage = string.Format(CultureInfo.CurrentCulture, TracksResources.Error_FailedToSave, filePath, ex.Message);
                return false;
            }

            // The saved track is attached and marked Available, so the entry is never loaded from
            // disk. A root entry has no region, so the regions need no update.
            var entry = new TrackManagerEntry(filePath, true, true, null) { Track = track, State = TrackManagerEntryState.Available };
            if (existing != null)
            {
                int index = m_tracks.IndexOf(existing);
                m_tracks[index] = entry;
                OnTracksCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, entry, existing, index));
            }
            else
            {
                m_tracks.Add(entry);
                OnTracksCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, entry, m_tracks.Count - 1));
            }
            return true;
        }

        /// <summary>
        /// Deletes the entry's file and removes the entry.
        /// </summary>
        public bool DeleteTrack(TrackManagerEntry entry, out string errorMessage)
        {
            if (entry == null) throw new ArgumentNullException("entry");

            errorMessage = null;
            try
            {
                // File.Delete does not throw for a file that is already gone, so such an entry is
                // still removed.
                File.Delete(entry.FilePath);
            }
            catch (UnauthorizedAccessException ex)
            {
                errorMessage = ex.Message;
                return false;
            }
            catch (IOException ex)
            {
                errorMessage = ex.Message;
                return false;
            }

            int index = m_tracks.IndexOf(entry);
            // An entry that is no longer in the list, for example after a Refresh, still has its
            // file deleted, but no event is raised.
            if (index >= 0)
            {
                m_tracks.RemoveAt(index);
                OnTracksCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, entry, index));
                UpdateRegions();
            }
            return true;
        }

        /// <summary>
        /// Replaces the official library with the tracks of the downloaded zip archive, records its
        /// version and lists the libraries again. Returns null on success (or when cancelled before
        /// the library is replaced), else the error.
        /// </summary>
        public async Task<string> Upgrade(TrackLibraryVersionInfo libraryVersionInfo, Stream stream, CancellationToken cancellationToken)
        {
            if (libraryVersionInfo == null) throw new ArgumentNullException("libraryVersionInfo");
            if (stream == null) throw new ArgumentNullException("stream");

            // Unpacks to a sibling folder, for example "...\Official.new", so the installed
            // library stays intact until extraction has finished.
            string unpackPath = m_officialLibraryPath + ".new";
            try
            {
                await Task.Run(() =>
                {
                    // Leftovers from an earlier attempt are removed first; otherwise
                    // ExtractToDirectory would fail on files that already exist.
                    if (Directory.Exists(unpackPath))
                    {
                        Directory.Delete(unpackPath, true);
                    }
                    // leaveOpen is true, so the caller's stream is not closed.
                    using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
                    {
                        archive.ExtractToDirectory(unpackPath);
                    }
                    // Cancellation is checked only after extraction, and it leaves the old library
                    // and its version untouched.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Directory.Delete(unpackPath, true);
                        return;
                    }
                    if (Directory.Exists(m_officialLibraryPath))
                    {
                        Directory.Delete(m_officialLibraryPath, true);
                    }
                    Directory.Move(unpackPath, m_officialLibraryPath);
                    // The version is written only after the new folder is in place.
                    File.WriteAllText(m_officialVersionPath, libraryVersionInfo.Version.ToString(CultureInfo.InvariantCulture));
                });
            }
            catch (InvalidDataException ex)
            {
                return ex.Message;
            }
            catch (UnauthorizedAccessException ex)
            {
                return ex.Message;
            }
            catch (IOException ex)
            {
                return ex.Message;
            }

            // A cancelled upgrade also returns null, without listing the libraries again.
            if (!cancellationToken.IsCancellationRequested)
            {
                await Refresh(cancellationToken);
            }
            return null;
        }

        private int? ReadOfficialVersion()
        {
            int version;
            // A missing file or text that is not an integer both give null; " 12\n" gives 12 after
            // Trim.
            if (File.Exists(m_officialVersionPath) &&
                int.TryParse(File.ReadAllText(m_officialVersionPath).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out version))
            {
                return version;
            }
            return null;
        }

        private static IEnumerable<TrackManagerEntry> FindEntries(string libraryPath, bool isUserLibrary)
        {
            if (!Directory.Exists(libraryPath))
            {
                return Enumerable.Empty<TrackManagerEntry>();
            }
            // A full root path makes it comparable with the folder names of the enumerated files,
            // which are built from it.
            string root = Path.GetFullPath(libraryPath);
            return Directory.EnumerateFiles(root, s_trackFilePattern, SearchOption.AllDirectories)
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .Select(f =>
                {
                    string folder = Path.GetDirectoryName(f);
                    bool inRoot = string.Equals(folder, root, StringComparison.OrdinalIgnoreCase);
                    // Only the file's immediate folder counts. "GBR\a.gpx" gets that region, while
                    // "GBR\Club\a.gpx" looks up "Club", which names no region and so gives null.
                    GeographicalInfo region = inRoot ? null : GeographicalInfo.FromAlpha3Code(Path.GetFileName(folder));
                    // Official entries are never root-of-user entries, even when they sit in the
                    // official root.
                    return new TrackManagerEntry(f, isUserLibrary, isUserLibrary && inRoot, region);
                })
                .ToList();
        }

        private void UpdateRegions()
        {
            // Distinct compares references; this works because FromAlpha3Code returns one instance
            // per code.
            var regions = m_tracks.Select(t => t.GeographicalInfo).Where(g => g != null).Distinct().OrderBy(g => g.Alpha3Code).ToList();
            // RegionsChanged is raised only when the set of regions or their order changes.
            if (!regions.SequenceEqual(m_regions))
            {
                m_regions = regions;
                var handler = RegionsChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        private void OnTracksCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var handler = TracksCollectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
