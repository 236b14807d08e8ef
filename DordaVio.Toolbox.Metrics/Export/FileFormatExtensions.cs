using System;
using System.Linq;
using Microsoft.Win32;
using DordaVio.Toolbox.Metrics.Properties;

namespace DordaVio.Toolbox.Metrics.Export
{
    /// <summary>
    /// Useful behaviour for the <see cref="FileFormat"/> enum
    /// </summary>
    public static class FileFormatExtensions
    {
        /// <summary>
        /// Gets the file extension of the specified <see cref="fileFormat"/>.
        /// </summary>
        /// <param name="fileFormat">The file format to check.</param>
        /// <returns>The associated file extension.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if the <see cref="fileFormat"/> is an invalid file format value.
        /// </exception>
        public static string Extension(this FileFormat fileFormat)
        {
            string returnValue;
            switch (fileFormat)
            {
                case FileFormat.Excel:
                    returnValue = ".xlsx";
                    break;
                case FileFormat.ExcelXls:
                    returnValue = ".xls";
                    break;
                case FileFormat.Matlab:
                    returnValue = ".m";
                    break;
                case FileFormat.TabDelimitedAscii:
                    returnValue = ".txt";
                    break;
                case FileFormat.Xml:
                    returnValue = ".xml";
                    break;

                default:
                    // Any value outside the five known formats throws here, which FromFilePath
                    // relies on covering every enum value.
                    throw new ArgumentOutOfRangeException("fileFormat");
            }
            return returnValue;
        }


        /// <summary>
        /// Gets an open/save file dialog <c>Filter</c> for the specified <see cref="fileFormat"/>.
        /// </summary>
        /// <param name="fileFormat">The reference file format.</param>
        /// <returns>The open/save file dialog filter.</returns>
        public static string Filter(this FileFormat fileFormat)
        {
            var name = fileFormat.Name();
            var extension = fileFormat.Extension();
            // Builds one dialog filter entry, for example "Excel (*.xlsx)|*.xlsx".
            return name + " (*" + extension + ")|*" + extension;
        }


        /// <summary>
        /// Gets the name of the specified file format. This is most commonly used for building filter
        /// strings for a save dialog file filter.
        /// </summary>
        /// <param name="fileFormat">The file format to check.</param>
        /// <returns>The name of the specified file format.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if the <see cref="fileFormat"/> is an invalid file format value.
        /// </exception>
        public static string Name(this FileFormat fileFormat)
        {
            string returnValue;
            switch (fileFormat)
            {
                case FileFormat.Excel:
                    returnValue = Resources.FileFormat_Excel;
                    break;
                case FileFormat.ExcelXls:
                    returnValue = Resources.FileFormat_ExcelXls;
                    break;
                case FileFormat.Matlab:
                    returnValue = Resources.FileFormat_Matlab;
                    break;
                case FileFormat.TabDelimitedAscii:
                    returnValue = Resources.FileFormat_TabDelimitedAscii;
                    break;
                case FileFormat.Xml:
                    returnValue = Resources.FileFormat_Xml;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("fileFormat");
            }
            return returnValue;
        }

        /// <summary>
        /// Show a save <see cref="FileDialog"/> to the user to select a save file path.
        /// </summary>
        /// <param name="fileFormat">The file format to save the file as.</param>
        /// <param name="initialFilePath">The initial file path.</param>
        /// <param name="filePath">The file path.</param>
        /// <returns>A bool indicating whether a file was selected.</returns>
        public static bool BrowseToSave(this FileFormat fileFormat, string initialFilePath, out string filePath)
        {
            // The chosen format is discarded because only one format is offered.
            FileFormat _;
            return BrowseToSave(new[] { fileFormat }, initialFilePath, out filePath, out _);
        }

        /// <summary>
        /// Show a save <see cref="FileDialog"/> to the user to select a save file path.
        /// </summary>
        /// <param name="fileFormats">The array of possible file formats to use to save the file.</param>
        /// <param name="initialFilePath">The initial file path.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="fileFormat">The file format that will be used to save the file.</param>
        /// <returns>A bool indicating whether a file was selected.</returns>
        public static bool BrowseToSave(this FileFormat[] fileFormats, string initialFilePath, out string filePath, out FileFormat fileFormat)
        {
            var returnValue = false;
            filePath = string.Empty;
            
            // The initial path's extension picks the default format when it matches a known one;
            // otherwise the first offered format is used. The file does not need to exist.
            if (string.IsNullOrEmpty(initialFilePath) || !FromFilePath(initialFilePath, out fileFormat))
            {
                fileFormat = fileFormats.First();
            }

            var ofd = new SaveFileDialog
            {
                FileName = initialFilePath,
                CheckFileExists = false,
                AddExtension = true,
                CheckPathExists = true,
                DefaultExt = fileFormat.Extension(),
                Filter = string.Join("|", fileFormats.Select(ff => ff.Filter()))
            };
            if (ofd.ShowDialog().GetValueOrDefault())
            {
                returnValue = true;
                filePath = ofd.FileName;
                // FilterIndex is 1-based, so it is shifted to index the same array that built the
                // filter string. The format therefore follows the chosen filter, not the typed
                // extension.
                fileFormat = fileFormats[ofd.FilterIndex - 1];
            }
            return returnValue;
        }


        /// <summary>
        /// Gets a <see cref="FileFormat"/> from the file extension in the specified file path.
        /// </summary>
        /// <param name="filePath">The initial file path.</param>
        /// <param name="fileFormat">The resulting <see cref="FileFormat"/> corresponding to the <see cref="filePath"/>.</param>
        /// <returns>A bool indicating whether a valid <see cref="fileFormat"/> was found in the specified file path.</returns>
        public static bool FromFilePath(string filePath, out FileFormat fileFormat)
        {
            var returnValue = false;
            fileFormat = FileFormat.Excel;
            var extension = System.IO.Path.GetExtension(filePath);
            // The loop checks every value without stopping early, so the last matching value wins.
            // An empty or missing extension matches none and leaves Excel with a false result.
            foreach (var format in Enum.GetValues(typeof(FileFormat)))
            {
                if (Extension((FileFormat)format).Equals(extension, StringComparison.OrdinalIgnoreCase))
                {
                    returnValue = true;
                    fileFormat = (FileFormat) format;
                }
            }
            return returnValue;
        }


    }
}
