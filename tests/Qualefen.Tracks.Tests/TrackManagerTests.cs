/*
 * Tests TrackManager over a library folder in the temp path, unique to each test and deleted on
 * Dispose. Tracks are added to and removed from the User folder, read back from disk by a second
 * manager through Refresh, and installed from an official library zip through Upgrade. The tests
 * check the collection, version and region events, each entry's state, and that an unreadable file
 * or archive is reported without stopping the rest.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Qualefen.Toolbox.Tracks;
using Xunit;

namespace Qualefen.Tracks.Tests
{
    public class TrackManagerTests : IDisposable
    {
        /// <summary>
        /// A new GUID in "N" form gives each test instance its own folder, so tests never see each
        /// other's files.
        /// </summary>
        private readonly string m_libraryPath = Path.Combine(Path.GetTempPath(), "TrackManagerTests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_libraryPath)) Directory.Delete(m_libraryPath, true);
        }

        [Fact]
        public async Task AddedTracksAreSavedListedAgainReplacedAndDeleted()
        {
            var manager = new TrackManager(m_libraryPath);
            var changes = new List<NotifyCollectionChangedAction>();
            manager.TracksCollectionChanged += (s, e) => changes.Add(e.Action);
            string error;

            // The parsed track is named "Loop", but it is stored under the name given here.
            Assert.True(manager.AddTrack("My Loop", GpxTrackTests.Parse(GpxTrackTests.LoopGpx), out error), error);

            // A second manager on the same path knows only what is on disk, so finding the track
            // proves AddTrack saved it.
            var reopened = new TrackManager(m_libraryPath);
            await reopened.Refresh(CancellationToken.None);
            var entry = reopened.Tracks.Single();
            Assert.Equal("My Loop", entry.Name);
            Assert.Equal(TrackManagerEntryState.Available, entry.State);
            Assert.True(entry.IsUserTrack && entry.IsInRootOfUserLibrary);
            Assert.Equal("My Loop", entry.Track.Name);
            Assert.Equal(2, entry.Track.Segments.Count());

            // A name that differs only in case replaces the saved track, so the manager still
            // lists a single entry for the delete below.
            Assert.True(manager.AddTrack("my loop", entry.Track.Clone(), out error), error);
            Assert.True(manager.DeleteTrack(manager.Tracks.Single(), out error), error);

            // One event per call, in call order: add, replace, remove.
            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Replace, NotifyCollectionChangedAction.Remove }, changes.ToArray());
            // The delete removes the file but leaves the User folder in place.
            Assert.Empty(Directory.GetFiles(Path.Combine(m_libraryPath, "User")));
        }

        [Fact]
        public async Task AnUpgradeInstallsTheOfficialLibraryWithItsVersionAndRegions()
        {
            var manager = new TrackManager(m_libraryPath);
            int versionChanges = 0, regionChanges = 0;
            manager.OfficialTrackLibraryVersionChanged += (s, e) => versionChanges++;
            manager.RegionsChanged += (s, e) => regionChanges++;
            var zip = new MemoryStream();
            // leaveOpen keeps the memory stream usable after the archive writes its directory on
            // dispose; Position is reset before Upgrade reads it.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("GBR/Loop.gpx").Open(), Encoding.UTF8)) writer.Write(GpxTrackTests.LoopGpx);
                // "<gpx/>" is rejected as Error_NoGpxData, so this entry is listed as unavailable
                // while the upgrade still succeeds.
                using (var writer = new StreamWriter(archive.CreateEntry("GBR/Broken.gpx").Open(), Encoding.UTF8)) writer.Write("<gpx/>");
            }
            zip.Position = 0;

            string error = await manager.Upgrade(new TrackLibraryVersionInfo { Version = 3 }, zip, CancellationToken.None);

            Assert.Null(error);
            Assert.Equal(3, manager.OfficialTrackLibraryVersion);
            Assert.Equal(1, versionChanges);
            Assert.Equal(1, regionChanges);
            // The region is taken from the archive's top folder name GBR.
            Assert.Equal("GBR", manager.Regions.Single().Alpha3Code);
            var entries = manager.Tracks.ToDictionary(t => t.Name);
            Assert.False(entries["Loop"].IsUserTrack);
            Assert.Equal("GBR", entries["Loop"].GeographicalInfo.Alpha3Code);
            Assert.Equal(TrackManagerEntryState.Available, entries["Loop"].State);
            Assert.Equal(TrackManagerEntryState.Unavailable, entries["Broken"].State);
            Assert.Null(entries["Broken"].Track);
        }

        [Fact]
        public async Task ATrackFileWithABadNumberIsUnavailableAndTheOthersStillLoad()
        {
            Directory.CreateDirectory(Path.Combine(m_libraryPath, "User"));
            // One of the loop's latitudes becomes "abc", so only Bad.gpx fails to parse.
            File.WriteAllText(Path.Combine(m_libraryPath, "User", "Bad.gpx"), GpxTrackTests.LoopGpx.Replace("lat='51.0010'", "lat='abc'"));
            File.WriteAllText(Path.Combine(m_libraryPath, "User", "Good.gpx"), GpxTrackTests.LoopGpx);
            var manager = new TrackManager(m_libraryPath);

            await manager.Refresh(CancellationToken.None);

            var entries = manager.Tracks.ToDictionary(t => t.Name);
            Assert.Equal(TrackManagerEntryState.Unavailable, entries["Bad"].State);
            Assert.Equal(TrackManagerEntryState.Available, entries["Good"].State);
        }

        [Fact]
        public async Task HiddenOfficialTracksAreNotListed()
        {
            Directory.CreateDirectory(Path.Combine(m_libraryPath, "User"));
            Directory.CreateDirectory(Path.Combine(m_libraryPath, "Official", "GBR"));
            File.WriteAllText(Path.Combine(m_libraryPath, "User", "Mine.gpx"), GpxTrackTests.LoopGpx);
            File.WriteAllText(Path.Combine(m_libraryPath, "Official", "GBR", "Loop.gpx"), GpxTrackTests.LoopGpx);
            // HideOfficialTracks is set before Refresh reads the folders.
            var manager = new TrackManager(m_libraryPath) { HideOfficialTracks = true };

            await manager.Refresh(CancellationToken.None);

            Assert.Equal("Mine", manager.Tracks.Single().Name);
            // The GBR region from the hidden official folder is not listed either.
            Assert.Empty(manager.Regions);
        }

        [Fact]
        public async Task ADownloadThatIsNotAnArchiveIsReportedAndChangesNothing()
        {
            var manager = new TrackManager(m_libraryPath);

            // Bytes that are not a zip make Upgrade return an error, with no version set and no
            // tracks added.
            string error = await manager.Upgrade(new TrackLibraryVersionInfo { Version = 4 }, new MemoryStream(Encoding.UTF8.GetBytes("not a zip")), CancellationToken.None);

            Assert.False(string.IsNullOrEmpty(error));
            Assert.Null(manager.OfficialTrackLibraryVersion);
            Assert.Empty(manager.Tracks);
        }
    }
}
