using System.IO;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// The file access of the update services.
    /// </summary>
    public interface IFileOperations
    {
        bool Exists(string path);

        Stream OpenRead(string path);

        /// <summary>
        /// Creates or overwrites a file.
        /// </summary>
        Stream Create(string path);

        /// <summary>
        /// Opens a document with the program the system associates with it.
        /// </summary>
        bool Open(string path, out string errorMessage);

        /// <summary>
        /// Extracts a downloaded archive into a folder and finds the file with the expected
        /// extension and the release note in it. A download that already has the expected
        /// extension is itself the file.
        /// </summary>
        bool ExtractFile(string archiveFilePath, string destinationFolder, string expectedFileExtension, out string filePath, out string releaseNoteFilePath, out string errorMessage);
    }
}
