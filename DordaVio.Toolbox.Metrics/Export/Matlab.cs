/*
 * Builds a Matlab script that defines a cell array named Outings, with one struct per outing of a
 * metrics table, and then writes it to a file or copies it to the clipboard. BrowseToSave offers a
 * save dialog limited to the Matlab format. Export reads outings, cells, regions, metrics and
 * layout from the last table, cast to MetricsTable. When more than one table is passed, the table
 * at each outing's position is cast to OutingInfoTable to supply that outing's properties. Every
 * quoted Matlab string goes through EscapeQuotes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using DordaVio.Toolbox.Metrics.Properties;

namespace DordaVio.Toolbox.Metrics.Export
{
    /// <summary>
    /// Provides Matlab export logic.
    /// </summary>
    public static class Matlab
    {
        /// <summary>
        /// Browse to a save metrics file.
        /// </summary>
        /// <param name="filePath">The existing file path to initialise with. This file MUST exist
        /// otherwise it will be ignored and the specified file format will be used if it exists.</param>
        /// <param name="fileFormat">The format of file being saved.</param>
        /// <returns>A bool indicating whether a file was selected.</returns>
        public static bool BrowseToSave(ref string filePath, out FileFormat fileFormat)
        {
            // The caller's path goes in as the initial value and comes back through the same
            // variable, so a cancelled dialog leaves it as an empty string.
            return FileFormatExtensions.BrowseToSave(new[] { FileFormat.Matlab }, filePath, out filePath, out fileFormat);
        }


        /// <summary>
        /// Handles the Matlab export.
        /// </summary>
        /// <param name="tables">The tables to export.</param>
        /// <param name="toFile">if set to <c>true</c>, save this data to disk.</param>
        /// <param name="filePath">The file path, only used if <see cref="toFile"/> is <c>true</c> and must be a valid file path.</param>
        /// <param name="fileFormat">The file format, which must be Matlab.</param>
        /// <param name="progressFeedback"></param>
        /// <param name="errorMessage">Any error message, only valid if the returned value is false.</param>
        /// <returns></returns>
        public static bool Export(Table[] tables, bool toFile, string filePath, FileFormat fileFormat, 
            Action<double> progressFeedback, out string errorMessage)
        {
            var returnValue = false;
            errorMessage = string.Empty;
            // A path is only required for file output; a clipboard export accepts a null or empty
            // path.
            if (!toFile || !string.IsNullOrEmpty(filePath))
            {
                if (fileFormat == FileFormat.Matlab)
                {
                    var baseProgress = 20.0;
                    progressFeedback(baseProgress);
                    // Each outing adds this step, but the step is divided by the table count, not
                    // the outing count; for example, 3 tables give 20 per outing.
                    var tableProgressIncrement = 60.0 / tables.Length;
                    var sb = new StringBuilder();

                    var lastTable = (MetricsTable) tables.Last();
                    // Cells are fetched once with the true flag and then passed to every
                    // per-outing region and metric query.
                    var allCells = lastTable.GetCells(true);
                    var outingIndex = 0;
                    var columnIndex = lastTable.HeaderColumnCount;

                    // Outing n reads its properties from tables[n], so the earlier tables are
                    // expected to line up with the last table's outings.
                    var hasOutingInfo = tables.Length > 1;

                    sb.AppendLine("Outings = {");
                    foreach (var outing in lastTable.Outings)
                    {
                        string regionType;
                        var regionNames = lastTable.GetRegions(allCells, outingIndex, out regionType);
                        MetricNameCell[] metricNames;
                        var metricsData = lastTable.GetMetrics(allCells, outingIndex, out metricNames);
                        var metricCount = metricNames.Length;

                        var regionColumns = new string[regionNames.Length];
                        // The loop variable walks regions, not metrics: metricsData is indexed
                        // [region, metric], and each region becomes one column vector, such as
                        // values 1.2 and 3.4 giving "[1.2;3.4]".
                        for (var metricIndex = 0; metricIndex < regionNames.Length; metricIndex++)
                        {
                            var modelSubset = new string[metricCount];
                            for (var i = 0; i < metricCount; i++)
                            {
                                modelSubset[i] = metricsData[metricIndex, i];
                            }
                            regionColumns[metricIndex] = "[" + string.Join(";", modelSubset) + "]";
                        }

                        // Each outing is emitted as a struct(...) entry, with "..." continuations
                        // so Matlab reads it as a single statement inside the braces closed after
                        // the loop.
                        sb.AppendLine(" struct( ...");
                        sb.AppendLine("  'Caption', '" + EscapeQuotes(outing.Caption) + "', ...");
                        if (hasOutingInfo)
                        {
                            var outingProperties = ((OutingInfoTable)tables[outingIndex]).Properties;
                            // Properties become a two-column Matlab table: the keys as a
                            // categorical Property column and the values as a Value cell column,
                            // both quoted and escaped.
                            sb.AppendLine("  'Properties', table(categorical({" + String.Join(";", outingProperties.Keys.Select(k => "'" + EscapeQuotes(k) + "'")) + "})," +
                                @"{" + String.Join(";", outingProperties.Values.Select(v => "'" + EscapeQuotes(v) + "'")) + "}," +
                                            "'VariableNames',{'Property','Value'}), ...");
                        }
                        // The RegionType field is left out entirely when no region type is
                        // reported.
                        if (!String.IsNullOrEmpty(regionType))
                        {
                            sb.AppendLine("  'RegionType', '" + EscapeQuotes(regionType) + "', ...");
                        }
                        // The Metrics table has one variable per region, and its rows are named
                        // "name (unit)", so a metric Speed in km/h gives the row name 'Speed
                        // (km/h)'.
                        sb.AppendLine("  'Metrics', table(" +
                                      string.Join(",", regionColumns) +
                                      ", 'VariableNames',{" +
                                      // Region names come quoted; the text between the quotes is escaped.
                                      string.Join(";", regionNames.Select(name => "'" + EscapeQuotes(name.Substring(1, name.Length - 2)) + "'")) +
                                      "}, 'RowNames', {" + String.Join(";", metricNames.Select(name => "'" + EscapeQuotes(name.Name) + " (" + name.Unit + ")'")) + "})...");
                        sb.AppendLine(" ), ...");
                        outingIndex++;

                        // A layout outside the three handled values throws, ending the export
                        // before anything is written or copied.
                        switch (lastTable.OutingLayout)
                        {
                            case OutingLayout.GroupedColumns:
                                columnIndex += outing.Count;
                                break;
                            case OutingLayout.GroupedRows:
                                break;
                            case OutingLayout.SingleColumns:
                                columnIndex++;
                                break;

                            default:
                                throw new UnexpectedEnumValueException("metricsTable.OutingMode",
                                    (int)lastTable.OutingLayout, typeof(OutingLayout));
                        }
                        baseProgress += tableProgressIncrement;
                        progressFeedback(baseProgress);
                    }
                    sb.AppendLine("};");

                    var value = sb.ToString();
                    progressFeedback(90);

                    if (toFile)
                    {
                        try
                        {
                            var dir = Path.GetDirectoryName(filePath);
                            if (!Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }

                            // File.CreateText replaces any existing file at this path.
                            using (var sw = File.CreateText(filePath))
                            {
                                sw.Write(value);
                            }
                            returnValue = true;
                        }
                        catch (Exception error) when (error is IOException ||
                                                      error is DirectoryNotFoundException ||
                                                      error is UnauthorizedAccessException)
                        {
                            // Only these exception types are turned into a message with a false
                            // result; any other exception propagates to the caller.
                            errorMessage = error.Message;
                        }
                    }
                    else
                    {
                        // Without a file, the whole script text goes to the clipboard, and the
                        // export counts as successful.
                        Table.CopyToClipboard(value);
                        returnValue = true;
                    }
                    progressFeedback(100);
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

        /// <summary>
        /// Doubles single quotes so the text can sit inside a quoted Matlab string.
        /// </summary>
        private static string EscapeQuotes(string text)
        {
            // A null input yields null; otherwise each single quote is doubled, so O'Neil becomes
            // O''Neil.
            return text?.Replace("'", "''");
        }
    }
}
