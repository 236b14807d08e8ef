using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using DordaVio.Toolbox.Metrics.Properties;

namespace DordaVio.Toolbox.Metrics.Export
{
    /// <summary>
    /// Contains utility behaviour to export to Excel formats, and how to check the environment 
    /// supports that.
    /// </summary>
    public class Excel
    {

        #region Members ************************************************************************

        private const string s_excelInteropAssemblyName = "Microsoft.Office.Interop.Excel";
        private static bool? s_excelInteropAssemblyAvailable = null;


        #endregion Members


        #region Members ************************************************************************

        /// <summary>
        /// Get a new Excel workbook.
        /// </summary>
        /// <param name="makeVisible">If <c>true</c>, the Excel window will be visible.</param>
        /// <param name="errorMessage"></param>
        /// <returns>The workbook instance, or <c>null</c> if the workbook couldn't be created.</returns>
        public static Workbook NewWorkbook(bool makeVisible, out string errorMessage)
        {
            // Creates a hidden or visible Excel instance with one blank worksheet. Returns null
            // with a message when Excel cannot be started; COMException is what surfaces when no
            // usable Excel is installed.
            Workbook returnValue = null;
            errorMessage = null;
            try
            {
                Application excel = new ApplicationClass();
                if (excel != null)
                {
                    if (makeVisible)
                    {
                        excel.Visible = true;
                    }
                    else
                    {
                        // A hidden instance has no user to answer prompts, so alerts are turned
                        // off to keep save calls from blocking.
                        excel.DisplayAlerts = false;
                    }
                    Workbooks workbooks = excel.Workbooks;
                    if (workbooks != null)
                    {
                        returnValue = workbooks.Add(XlWBATemplate.xlWBATWorksheet);
                        // Each COM wrapper is released explicitly so the Excel process is not kept
                        // alive by outstanding references. The workbook returned is still held by
                        // the caller.
                        ReleaseComObject(workbooks);
                        workbooks = null;
                    }
                    else
                    {
                        errorMessage = "Failed to create a workbook.";
                    }
                    ReleaseComObject(excel);
                    excel = null;
                }
                else
                {
                    errorMessage = "Failed to open Excel.";
                }
            }
            catch (COMException)
            {
                errorMessage = "A supported version of Excel is required to use this functionality.";
            }
            return returnValue;
        }


        /// <summary>
        /// Releases a COM wrapper. Objects that are not COM wrappers (an interop stand-in's) are
        /// left to the garbage collector.
        /// </summary>
        internal static void ReleaseComObject(object comObject)
        {
            if (Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
            }
        }


        private static readonly FileFormat[] s_fileFormats = { FileFormat.Excel, FileFormat.ExcelXls };

        /// <summary>
        /// Browse to a save metrics file.
        /// </summary>
        /// <param name="filePath">The existing file path to initialise with. This file MUST exist
        /// otherwise it will be ignored and the specified file format will be used if it exists.</param>
        /// <param name="fileFormat">The format of file being saved.</param>
        /// <returns>A bool indicating whether a file was selected.</returns>
        public static bool BrowseToSave(ref string filePath, out FileFormat fileFormat)
        {
            return FileFormatExtensions.BrowseToSave(s_fileFormats, filePath, out filePath, out fileFormat);
        }

        public static bool IsExcelInteropAssemblyInstalled(out string errorMessage)
        {
            errorMessage = null;
            // The result is cached in a static field, so the assembly probe runs once per process,
            // including when it fails.
            if (!s_excelInteropAssemblyAvailable.HasValue)
            {
                var assemblyLoaded = false;
                var interopName = Assembly.GetExecutingAssembly().GetReferencedAssemblies().
                    FirstOrDefault(a => a.Name == s_excelInteropAssemblyName);

                if (interopName != null)
                {
                    try
                    {
                        // Load failures are swallowed so that a missing interop assembly simply
                        // reports false rather than throwing.
                        Assembly.Load(interopName);
                        assemblyLoaded = true;
                    }
                    catch (FileNotFoundException)
                    {
                        // ignored
                    }
                    catch (FileLoadException)
                    {
                        // ignore
                    }
                }

                s_excelInteropAssemblyAvailable = assemblyLoaded;
            }
            if (!s_excelInteropAssemblyAvailable.Value)
            {
                errorMessage = "A supported version of Excel and the Excel Interop is required to use this functionality.";
            }
            return s_excelInteropAssemblyAvailable.Value;
        }

        /// <summary>
        /// Export to Excel or excel file.
        /// </summary>
        /// <param name="tables">The tables.</param>
        /// <param name="toFile">if set to <c>true</c>, create an excel file, otherwise open excel with the data.</param>
        /// <param name="filePath">The file path, only used if parameter <see cref="toFile"/> is <c>true</c>.</param>
        /// <param name="fileFormat">The file format, only used if parameter <see cref="toFile"/> is <c>true</c>.</param>
        /// <param name="progressFeedback"></param>
        /// <param name="errorMessage">Any error message, only valid if the function returns <c>false</c>.</param>
        /// <returns></returns>
        public static bool Export(IEnumerable<Table> tables, bool toFile, string filePath, FileFormat fileFormat,
            Action<double> progressFeedback, out string errorMessage)
        {
            var returnValue = false;
            if (IsExcelInteropAssemblyInstalled(out errorMessage))
            {
                returnValue = DoExport(tables, toFile, filePath, fileFormat, progressFeedback, out errorMessage);
            }
            return returnValue;
        }

        /// <summary>
        /// Export to Excel or excel file.
        /// </summary>
        /// <param name="tables">The tables.</param>
        /// <param name="toFile">if set to <c>true</c>, create an excel file, otherwise open excel with the data.</param>
        /// <param name="filePath">The file path, only used if parameter <see cref="toFile"/> is <c>true</c>.</param>
        /// <param name="fileFormat">The file format, only used if parameter <see cref="toFile"/> is <c>true</c>.</param>
        /// <param name="progressFeedback"></param>
        /// <param name="errorMessage">Any error message, only valid if the function returns <c>false</c>.</param>
        /// <returns></returns>
        private static bool DoExport(IEnumerable<Table> tables, bool toFile, string filePath, FileFormat fileFormat, Action<double> progressFeedback, out string errorMessage)
        {
            var returnValue = false;
            errorMessage = string.Empty;
            // This reports 10 and then 5 a few lines later, so the reported progress steps
            // backwards at the start.
            progressFeedback(10);
            if (!toFile || !string.IsNullOrEmpty(filePath))
            {
                if (fileFormat == FileFormat.Excel || fileFormat == FileFormat.ExcelXls)
                {
                    var workbook = NewWorkbook(!toFile, out errorMessage);
                    if (workbook != null)
                    {
                        var app = workbook.Application;
                        var worksheets = workbook.Worksheets;
                        var baseProgress = 5.0;
                        progressFeedback(baseProgress);
                        // Spreads 90 percent across the tables after the base of 5. For example, 3
                        // tables get 30 each, and a table's own 0-100 progress is scaled by 0.3.
                        // With no tables the division by zero yields infinity, but the loop never
                        // runs.
                        var tableProgressIncrement = 90.0 / tables.Count();
                        var scale = tableProgressIncrement / 100.0;
                        Worksheet lastWorksheet = null;
                        foreach (var table in tables)
                        {
                            Worksheet worksheet;
                            if (lastWorksheet == null)
                            {
                                // A new workbook already holds one sheet, so the first table uses
                                // sheet 1 (COM collections are 1-based) and later tables are added
                                // after the previous sheet.
                                worksheet = (Worksheet)worksheets[1];
                            }
                            else
                            {
                                worksheet = (Worksheet)worksheets.Add(Missing.Value, lastWorksheet, Missing.Value,
                                    Missing.Value);
                                // The previous sheet is released once the new one has been added
                                // after it; it was still needed as the After argument.
                                ReleaseComObject(lastWorksheet);
                                lastWorksheet = null;
                            }

                            // Progress jiggery-pokery
                            table.ExportToExcel(worksheet, 
                                progress => progressFeedback(baseProgress + progress * scale));
                            baseProgress += tableProgressIncrement;
                            progressFeedback(baseProgress);

                            lastWorksheet = worksheet;
                        }
                        if (toFile)
                        {
                            try
                            {
                                var dir = Path.GetDirectoryName(filePath);
                                if (!Directory.Exists(dir))
                                {
                                    Directory.CreateDirectory(dir);
                                }

                                if (fileFormat == FileFormat.Excel)
                                {
                                    workbook.SaveAs(filePath, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                        Missing.Value, XlSaveAsAccessMode.xlShared, XlSaveConflictResolution.xlLocalSessionChanges, Missing.Value,
                                        Missing.Value, Missing.Value, Missing.Value);
                                }
                                else
                                {
                                    workbook.SaveAs(filePath, XlFileFormat.xlExcel8, Missing.Value, Missing.Value, Missing.Value,
                                        Missing.Value, XlSaveAsAccessMode.xlShared, XlSaveConflictResolution.xlLocalSessionChanges, Missing.Value,
                                        Missing.Value, Missing.Value, Missing.Value);

                                }





                                returnValue = true;
                            }
                            catch (Exception error) when (error is COMException ||
                                                         error is IOException ||
                                                         error is DirectoryNotFoundException ||
                                                         error is UnauthorizedAccessException)
                            {
                                errorMessage = "Failed to save workbook (" + error.Message + ")";
                            }


                            // Only the file path closes the workbook and quits Excel, and it does
                            // so even when saving failed. When not saving to a file, Excel stays
                            // open and visible for the user.
                            workbook.Close(0, Missing.Value, Missing.Value);
                            app.Quit();
                        }
                        else
                        {
                            returnValue = true;
                        }
                        progressFeedback(99);

                        if (lastWorksheet != null)
                        {
                            ReleaseComObject(lastWorksheet);
                            lastWorksheet = null;
                        }
                        ReleaseComObject(worksheets);
                        worksheets = null;
                        ReleaseComObject(workbook);
                        workbook = null;
                        ReleaseComObject(app);
                        app = null;

                        // Collecting and waiting for finalizers frees any remaining runtime
                        // callable wrappers, so the Excel process can exit.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        progressFeedback(100);
                    }
                }
                else
                {
                    errorMessage = "Invalid file format";
                }
            }
            else
            {
                errorMessage = "Invalid file path";
            }
            return returnValue;
        }


        #endregion Members
    }
}
