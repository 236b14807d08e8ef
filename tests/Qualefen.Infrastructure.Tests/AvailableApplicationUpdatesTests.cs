/*
 * Tests that AvailableApplicationUpdates reads a binary cache file written by hand, writes it back
 * with Save, and that a second instance loads the same list. The cache is written as two ints
 * around the last check time, then for each entry the product name, location URL, four version
 * ints, beta flag, file path and one more string. Each test gets a new temporary folder, deleted
 * on Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DordaVio;
using Qualefen.Infrastructure.ApplicationUpdates;
using Xunit;

namespace Qualefen.Infrastructure.Tests
{
    public class AvailableApplicationUpdatesTests : IDisposable
    {
        private readonly string m_folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// The running version is 2.0.5; the update URL is never contacted because only Load and
        /// Save are called.
        /// </summary>
        private AvailableApplicationUpdates Updates(string cacheFilePath)
            => new AvailableApplicationUpdates("Converter", new Version(2, 0, 5, 0), true, "http://127.0.0.1/unused", cacheFilePath, new WebOperations(), new FileOperations(), null);

        [Fact]
        public void TheCachedListSurvivesARestartAndForgetsVanishedDownloads()
        {
            string cacheFilePath = Path.Combine(m_folder, "ApplicationUpdate.bin");
            string installer = Path.Combine(m_folder, "Setup.exe");
            File.WriteAllText(installer, "");
            var checkTime = new DateTime(2024, 5, 1, 8, 30, 0);
            using (var writer = new BinaryWriter(File.Create(cacheFilePath), Encoding.Default))
            {
                writer.Write(2);
                writer.Write(checkTime);
                // The count of the two entries written in the loop below.
                writer.Write(2);
                // Build 7 points at a real installer file; build 9 points at a file never created,
                // so after loading it is not downloaded.
                foreach (var (build, isBeta, filePath) in new[] { (7, false, installer), (9, true, Path.Combine(m_folder, "Gone.exe")) })
                {
                    writer.Write("Converter");
                    writer.Write("http://127.0.0.1/Converter_2.0." + build + ".zip");
                    writer.Write(2); writer.Write(0); writer.Write(build); writer.Write(0);
                    writer.Write(isBeta);
                    writer.Write(filePath);
                    writer.Write("");
                }
            }

            var updates = Updates(cacheFilePath);
            updates.Load();
            // Saving and loading into a new instance tests the round trip through Save, not just
            // the hand-written bytes.
            updates.Save();
            var reloaded = Updates(cacheFilePath);
            reloaded.Load();

            Assert.Equal(checkTime, reloaded.LastCheckTime);
            var entries = reloaded.Entries.Cast<AvailableApplicationUpdate>().ToList();
            Assert.Equal(new[] { "2.0.7.0", "2.0.9.0" }, entries.Select(u => u.Version.ToString()));
            Assert.Equal(new[] { false, true }, entries.Select(u => u.IsBeta));
            Assert.Equal(installer, entries[0].FilePath);
            // The vanished installer path leaves the entry listed but not downloaded.
            Assert.False(entries[1].IsDownloaded);
            // Same major.minor as the running 2.0: the application must close to install it.
            Assert.Equal(AvailableUpdateFlags.ShowReleaseNote | AvailableUpdateFlags.RequiresApplicationClose, entries[0].Flags);
            // At least one entry is still offered after the reload.
            Assert.True(reloaded.AnyAvailable);
        }
    }
}
