/*
 * Gives the update services their file system access. Exists, OpenRead and Create pass straight on
 * to System.IO.File and let its exceptions through, while Open and ExtractFile catch the failures
 * they expect and return false with a message instead. ExtractFile is the step after a download. A
 * file that already has the expected extension is used as it is. Otherwise the file is opened as a
 * zip, every file entry is written under the destination folder, and the first entry with the
 * expected extension and the first release-note PDF are reported back.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using Qualefen.Infrastructure.Properties;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// The file access of the update services, on the local file system.
    /// </summary>
    public class FileOperations : IFileOperations
    {
        private const string s_releaseNote = "Release Note";
        private const string s_pdfFileExtension = ".pdf";

        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public Stream OpenRead(string path)
        {
            return File.OpenRead(path);
        }

        public Stream Create(string path)
        {
            return File.Create(path);
        }

        public bool Open(string path, out string errorMessage)
        {
            errorMessage = null;
            try
            {
                // Shell execution opens the document with the program the system associates with
                // it. The returned Process, which may be null, is disposed at once, and the
                // started program keeps running.
                using (Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }))
                {
                }
                return true;
            }
            catch (Win32Exception ex)
            {
                // Only these two exception types become an error message; any other exception
                // propagates to the caller.
                errorMessage = ex.Message;
            }
            catch (InvalidOperationException ex)
            {
                errorMessage = ex.Message;
            }
            return false;
        }

        public bool ExtractFile(string archiveFilePath, string destinationFolder, string expectedFileExtension, out string filePath, out string releaseNoteFilePath, out string errorMessage)
        {
            filePath = null;
            releaseNoteFilePath = null;
            errorMessage = null;
            string fileName = Path.GetFileName(archiveFilePath);

            // E.g. a download "Setup.MSI" with expected extension ".msi" is returned as filePath
            // without being opened as an archive, and releaseNoteFilePath stays null.
            if (string.Equals(Path.GetExtension(archiveFilePath), expectedFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                filePath = archiveFilePath;
                return true;
            }

            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(archiveFilePath))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Folder entries have no name
                        if (entry.Name.Length > 0)
                        {
                            // FullName keeps the entry's folders, so "docs/a.pdf" lands in
                            // destinationFolder\docs\a.pdf, whose folder is created first;
                            // existing files are overwritten.
                            string path = Path.Combine(destinationFolder, entry.FullName);
                            Directory.CreateDirectory(Path.GetDirectoryName(path));
                            entry.ExtractToFile(path, true);

                            // The first match of each kind wins, and the entry taken as filePath
                            // is not also tested as the release note. The release-note test is
                            // case-sensitive in both name and extension: "Release Note.pdf"
                            // matches, "release note.PDF" does not.
                            if (filePath == null && string.Equals(Path.GetExtension(path), expectedFileExtension, StringComparison.OrdinalIgnoreCase))
                            {
                                filePath = path;
                            }
                            else if (releaseNoteFilePath == null && entry.Name.Contains(s_releaseNote) && Path.GetExtension(path) == s_pdfFileExtension)
                            {
                                releaseNoteFilePath = path;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidDataException)
            {
                // Files extracted before the failure stay on disk; the message names the archive
                // and the cause.
                errorMessage = string.Format(CultureInfo.CurrentCulture, Resources.FailedToExtractXY, fileName, ex.Message);
                return false;
            }

            // An archive that was read but had no file with the expected extension still fails,
            // even if a release note was found.
            if (filePath == null)
            {
                errorMessage = string.Format(CultureInfo.CurrentCulture, Resources.XExtractedButDidNotContainExpectedYFile, fileName, expectedFileExtension);
                return false;
            }

            return true;
        }
    }
}
