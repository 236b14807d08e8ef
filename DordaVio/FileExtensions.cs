using System;
using System.IO;

namespace DordaVio {
    public static class FileExtensions {
        /// <summary>
        /// Deletes a file at the specified path
        /// </summary>
        /// <param name="filePath">The file path of the file to delete</param>
        /// <returns>Returns false if it could not delete it due to an exception, true if it could.</returns>
        public static bool TryDelete(string filePath) {
            // File.Delete does not throw for a missing file, so that case returns true. Only the
            // exception types listed below give false; any other exception propagates.
            bool deleted = false;
            try {
                File.Delete(filePath);
                deleted = true;
            } catch(DirectoryNotFoundException) {
                // A missing directory means the file cannot exist, so it counts as deleted.
                deleted = true;
            } catch(Exception exp) when(exp is ArgumentException || exp is NotSupportedException || exp is IOException || exp is UnauthorizedAccessException) {
            }
            return deleted;
        }
        /// <summary>
        /// Attempts to delete a directory (the files in it need to be deleted first)
        /// </summary>
        /// <param name="folderPath">The path of the folder to be deleted</param>
        /// <returns>Returns true if the folder was deleted, otherwise returns false</returns>
        public static bool TryDeleteFolder(string folderPath) {
            bool deleted = false;
            try {
                // Non-recursive: a folder that still holds files or subfolders raises IOException,
                // so this returns false.
                Directory.Delete(folderPath);
                deleted = true;
            } catch(DirectoryNotFoundException) {
                deleted = true;
            } catch(Exception exp) when(exp is ArgumentException || exp is IOException || exp is UnauthorizedAccessException) {
            }
            return deleted;
        }
        /// <summary>
        /// Attempts to create a random folder in the Windows temporary folder
        /// </summary>
        /// <param name="tempFolder">The created temporary folder (input is overwritten by method)</param>
        /// <returns>Returns true if folder is created, otherwise returns false</returns>
        public static bool TryCreateTempFolder(out string tempFolder) {
            bool created = false;
            // The out value is set before any attempt, so on false it still holds the path that
            // could not be created.
            tempFolder = Path.Combine(Path.GetTempPath(),Path.GetRandomFileName());
            if(Directory.Exists(tempFolder)) {
                // On a name clash, retry with a fresh random name. Each call draws a new name.
                created = TryCreateTempFolder(out tempFolder);
            } else {
                try {
                    Directory.CreateDirectory(tempFolder);
                    created = true;
                } catch(Exception exp) when(exp is ArgumentException || exp is NotSupportedException || exp is IOException || exp is UnauthorizedAccessException) {
                }
            }
            return created;
        }
    }
}
