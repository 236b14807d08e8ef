using System;
using System.Collections.Generic;
using System.IO;

namespace DordaVio
{
    // Helper class to make working with paths easier.
    public static class PathHelper
    {
        // Gets list of files within given path matching file name prefix and extension.
        public static List<FileInfo> GetFiles(string path, string prefix, string extension)
        {
            List<FileInfo> fileList = new List<FileInfo>();

            // A missing directory gives an empty list, not an exception.
            if (Directory.Exists(path))
            {
                DirectoryInfo info = new DirectoryInfo(path);

                // Retrieve all files in current directory
                FileInfo[] fileInfo = info.GetFiles();

                // Loop through retrieved files
                foreach (FileInfo f in fileInfo)
                {
                    // Check to see if file extension matches
                    if (string.IsNullOrEmpty(extension) || f.Extension == extension)
                    {
                        // Check to see if the file name matches the prefix
                        if (string.IsNullOrEmpty(prefix) || f.Name.StartsWith(prefix))
                            fileList.Add(f);
                    }
                }
            }

            return fileList;
        }

        // Gets the next file name in sequence within the specified path.
        public static string GetNextFileName(string filePath, string filePrefix, string fileExtension, int maxFiles)
        {
            // Create new sequence #00
            int sequencenum = 0;

            // Get matching files
            List<FileInfo> fileList = GetFiles(filePath, filePrefix, fileExtension);

            // See if files were found
            if (fileList.Count > 0)
            {
                // Sort array by CreationTime
                fileList.Sort(new FileInfoCreationTimeComparer());

                // Get info for latest file
                FileInfo info = fileList[fileList.Count - 1];

                // Strip off filePrefix from fileName
                int prefixLength = (filePrefix ?? string.Empty).Length;
                int digitCount = maxFiles.ToString().Length;
                string strippedFileName = info.Name.Length >= prefixLength + digitCount ? info.Name.Substring(prefixLength, digitCount) : string.Empty;

                // Increment sequenceNum, check for overflow (hint:  two digits 99 + 1 = 00)
                if (int.TryParse(strippedFileName, out sequencenum))
                    sequencenum = (sequencenum + 1) % (maxFiles + 1);
                else
                    sequencenum = 0;
            }

            // Return next file name in sequence with extension
            string sequenceText = sequencenum.ToString().PadLeft(maxFiles.ToString().Length, '0');

            return Path.Combine(filePath, $"{filePrefix}{sequenceText}{fileExtension}");
        }

        // Deletes oldest file found within given path.
        public static void EraseOldestFile(string filePath, string filePrefix, string fileExtension, int filesToKeep)
        {
            // Get matching files
            List<FileInfo> fileList = GetFiles(filePath, filePrefix, fileExtension);

            if (fileList.Count > 0)
            {
                // Sort array by CreationTime
                fileList.Sort(new FileInfoCreationTimeComparer());

                // Files are deleted oldest first until no more than filesToKeep remain; a
                // filesToKeep of 0 or less removes them all.
                while (fileList.Count > filesToKeep)
                {
                    // Delete the first, oldest file in the sequence
                    try
                    {
                        // A failed delete is ignored, and the file still counts as removed, so the
                        // loop always ends.
                        File.Delete(fileList[0].FullName);
                    }
                    catch
                    {
                    }

                    // Removing from the list even after a failed delete keeps the loop from
                    // repeating on the same file.
                    fileList.RemoveAt(0);
                }
            }
        }

        public class FileInfoCreationTimeComparer : IComparer<FileInfo>
        {
            /// <summary>
            /// Orders files by creation time, oldest first; null arguments throw.
            /// </summary>
            public int Compare(FileInfo x, FileInfo y)
            {
                if (x == null)
                    throw new ArgumentException("Objects cannot be null", "x");

                if (y == null)
                    throw new ArgumentException("Objects cannot be null", "y");

                int compareResult = -1;

                if (x.CreationTime == y.CreationTime)
                    compareResult = 0;
                else if (x.CreationTime > y.CreationTime)
                    compareResult = 1;

                return compareResult;
            }
        }
    }
}
