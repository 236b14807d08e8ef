/*
 * Tests that an AvailableApplicationUpdate downloads a release zip from an in-process HTTP server
 * into a temporary folder, finds the installer and release note inside it, and reports failures
 * through its error text, LastError and the log. Each test serves a zip built in memory by Zip,
 * builds the update with Update and runs DownloadAndExtract with real web and file operations.
 * Dispose stops the server and removes whatever folder the download left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using Qualefen.Infrastructure.ApplicationUpdates;
using Qualefen.Infrastructure.ApplicationUpdates.XML;
using Qualefen.Infrastructure.Logging;
using Xunit;

namespace Qualefen.Infrastructure.Tests
{
    public class AvailableApplicationUpdateTests : IDisposable
    {
        private readonly LocalWebServer m_server = new LocalWebServer();
        /// <summary>
        /// Only a path: nothing here creates the folder, so Dispose deletes it only if it exists.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Filled by the log callback in Update under a lock, so severities logged from any thread
        /// are added one at a time.
        /// </summary>
        private readonly List<Severity> m_logged = new List<Severity>();

        public void Dispose()
        {
            m_server.Dispose();
            if (Directory.Exists(m_folder))
                Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// Each entry holds its own name as text, so a test can tell which entry was extracted to a
        /// path; names keep their folder parts, as in "Setup/Converter Setup.exe".
        /// </summary>
        private static byte[] Zip(params string[] entryNames)
        {
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    foreach (string name in entryNames)
                    {
                        using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                            writer.Write(name);
                    }
                }
                // Read only after the ZipArchive is disposed, because the archive writes its
                // central directory on dispose; bytes taken earlier would be an incomplete zip.
                return stream.ToArray();
            }
        }

        private AvailableApplicationUpdate Update(string fileName)
        {
            var release = new Release { Location = m_server.RootUrl + fileName, Major = 2, Minor = 1, Build = 40 };
            return new AvailableApplicationUpdate("Converter", release, AvailableUpdateFlags.ShowReleaseNote | AvailableUpdateFlags.RequiresApplicationClose,
                new ActionLogWriter((severity, source, description, parameterValues) => { lock (m_logged) m_logged.Add(severity); }));
        }

        /// <summary>
        /// The cancel event is never set in these tests, so each download runs to completion.
        /// </summary>
        private bool DownloadAndExtract(IAvailableUpdate update, ManualResetEvent cancel, out string errorMessage)
            => update.DownloadAndExtract(m_folder, new WebOperations(), new FileOperations(), cancel, out errorMessage);

        [Fact]
        public void DownloadsTheServedReleaseAndExtractsItsInstallerAndReleaseNote()
        {
            m_server.Add("Converter_2.1.zip", Zip("Setup/Converter Setup.exe", "Release Note 2.1.pdf", "Readme.txt"));
            var update = Update("Converter_2.1.zip");

            Assert.True(DownloadAndExtract(update, new ManualResetEvent(false), out string errorMessage), errorMessage);

            // The installer is found inside the Setup subfolder, and Readme.txt is neither the
            // installer nor the release note.
            Assert.Equal(Path.Combine(m_folder, "Setup", "Converter Setup.exe"), update.FilePath);
            Assert.Equal(Path.Combine(m_folder, "Release Note 2.1.pdf"), update.ReleaseNoteFilePath);
            Assert.True(update.IsDownloaded);
            // The file holds its entry name, which proves it is the extracted Setup entry.
            Assert.Equal("Setup/Converter Setup.exe", File.ReadAllText(update.FilePath));
            Assert.Equal("2.1.40.0", ((IAvailableVersionedUpdate)update).Version.ToString());
        }

        [Fact]
        public void AMissingReleaseFailsAndIsLoggedAsAnError()
        {
            var update = Update("Converter_2.2.zip");

            Assert.False(DownloadAndExtract(update, new ManualResetEvent(false), out string errorMessage));

            // Only the start of the message is fixed by this test.
            Assert.StartsWith("Failed to download Converter_2.2.zip", errorMessage);
            Assert.Equal(errorMessage, update.LastError);
            Assert.False(update.IsDownloaded);
            Assert.Contains(Severity.Error, m_logged);
        }

        [Fact]
        public void AnArchiveWithoutTheInstallerFails()
        {
            m_server.Add("Converter_2.1.zip", Zip("Readme.txt"));
            var update = Update("Converter_2.1.zip");

            Assert.False(DownloadAndExtract(update, new ManualResetEvent(false), out string errorMessage));

            // The archive holds no .exe, so the download and extraction succeed but the search for
            // the installer fails.
            Assert.Equal("Converter_2.1.zip was extracted but did not contain the expected .exe file.", errorMessage);
            Assert.False(update.IsDownloaded);
        }
    }
}
