using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Export.Metrics.Definitions;
using DordaVio.Toolbox.Integration;
using DordaVio.Toolbox.Metrics;
using DordaVio.Toolbox.Metrics.Export;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace DordaVio.Toolbox.Export.Metrics.Exporters
{
    #region internal abstract class Exporter : IDisposable

    /// <summary>
    /// Base class for all exporters for metric values.
    /// </summary>
    internal abstract class Exporter : IDisposable
    {
        #region Constructors

        /// <summary>
        /// Creates a new <see cref="Exporter"/> instance.
        /// </summary>
        /// <param name="configuration">The <see cref="Configuration"/> to apply when exporting.</param>
        /// <param name="source">The <see cref="ConfigurationDataSource"/> to export.</param>
        /// <param name="triggerType">The <see cref="TriggerType"/> causing the export.</param>
        /// <param name="callback">The <see cref="IExporterCallback"/> to use.</param>
        protected Exporter(Configuration configuration, ConfigurationDataSource source, TriggerType triggerType, IExporterCallback callback)
        {
            Configuration = configuration;
            Source = source;
            // Status is built from Configuration and Source, so those two must be assigned on the
            // lines above before GenerateOutputFilePath runs.
            Status = new ExportStatus(configuration.Name, triggerType, GenerateOutputFilePath(), configuration.FileFormat, source.DataSelection.Outing?.Caption ?? string.Empty, source.DataSelection.Task.Color, source.DataSelection.Color);
            m_metricTable = source.Table;
            m_callback = callback;
        }

        #endregion //Constructors

        #region Methods

        /// <summary>
        /// Checks if it is possible to export at present.
        /// </summary>
        /// <param name="errorMessage">Contains the last error encountered, or <see langword="null"/> if no error were encountered.</param>
        /// <returns><see langword="true"/> if the exporter can export, <see langword="false"/> otherwise.</returns>
        protected abstract bool CanExport(out string errorMessage);

        /// <summary>
        /// Performs the metric export. This method is called after the data to export has been loaded by <see cref="Prepare"/> was called.
        /// </summary>
        /// <param name="tables">The tables to export.</param>
        /// <param name="errorMessage">Contains the last error encountered, or <see langword="null"/> if no error were encountered.</param>
        /// <returns>The <see cref="ExportResult"/>.</returns>
        protected abstract ExportResult OnExport(Table[] tables, out string errorMessage);

        /// <summary>
        /// Prepare for the export.
        /// </summary>
        /// <remarks>
        /// If the file path to use has not been determined, this method may prompt the user for a file.
        /// </remarks>
        /// <returns><see langword="true"/> if <see cref="Export"/> will have to be called, <see langword="false"/> if the export file was already generated or if an error occurred.</returns>
        internal bool Prepare()
        {
            // If the exporter is disposed or the table has no data selection items, Status is left
            // untouched and false is returned.
            var status = ExportResult.Failed;
            if(!m_isDisposed && m_metricTable.DataSelectionItems.Any())
            {
                // check if exporter can export (in theory)
                string lastErrorMessage;
                if(CanExport(out lastErrorMessage))
                {
                    // Progress runs 5 on prepare, creeps up to 15 while data arrives, then 20 once
                    // active and 30 once the tables are built.
                    Status.Progress = 5;
                    m_metricTable.LoadData();
                    // Each data change restarts the timer, so loading is only treated as finished
                    // after the data has been quiet for a while.
                    m_metricTable.DataChanged += m_metricTable_DataChanged;
                    // Fires 5 seconds after the last restart, on the dispatcher of the thread
                    // calling Prepare, so OnFinishedWaitingForData runs on that thread.
                    m_timer = new DispatcherTimer(TimeSpan.FromSeconds(5), DispatcherPriority.Normal, OnFinishedWaitingForData, Dispatcher.CurrentDispatcher);
                    m_timer.Start();
                    status = ExportResult.Loading;
                }
                // Written even on success, so a null message from CanExport clears any earlier
                // error.
                Status.ErrorMessage = lastErrorMessage;
                Status.Result = status;
            }
            return status == ExportResult.Loading;
        }

        /// <summary>
        /// Keeps loading while the data keeps changing and pushes back the end of the wait, unless
        /// the selection is real time.
        /// </summary>
        private void m_metricTable_DataChanged(object sender, EventArgs e)
        {
            // always load data unless we are recording when using automatic export
            if(Status.Result == ExportResult.Loading && !Source.DataSelection.RealTime)
            {
                // The path and outing caption are recomputed because the outing properties used to
                // expand the path can change as data loads.
                Status.FilePath = GenerateOutputFilePath();
                Status.Outing = Source.DataSelection.Outing?.Caption ?? string.Empty;
                m_metricTable.LoadData();

                // Progress is capped at 15, e.g. 5 plus ten changes reaches 15 and stays there
                // however many more changes arrive.
                if(Status.Progress < 15)
                {
                    Status.Progress++;
                }

                // Stop then Start resets the 5 second interval.
                m_timer.Stop();
                m_timer.Start();
            }
        }

        private void OnFinishedWaitingForData(object sender, EventArgs e)
        {
            // Stopped first so the export is attempted only once per wait.
            m_timer.Stop();
            Status.Progress = 15;
            Status.FilePath = GenerateOutputFilePath();
            Status.Outing = Source.DataSelection.Outing?.Caption ?? string.Empty;

            // The callback is asked only when some metric is missing, and is given only the
            // metrics whose state is not Available.
            if(m_metricTable.AreAllMetricsAvailable(out var missingMetrics) || m_callback.ContinueWithMissingMetrics(Configuration, missingMetrics.Where(a => a.Value != DataState.Available).Select(a => a.Key).ToList(), Status.TriggerType))
            {
                // check if we want to export now...
                if(DetermineFilePath())
                {
                    Status.Result = ExportResult.Active;
                    Status.Progress = 20;

                    // convert to outputs
                    var outputTables = new List<Table>();
                    // Building the tables runs inside this scope, which is disposed even if the
                    // conversion throws.
                    using (var prevent = new PreventReentrancy())
                    {
                        if (Configuration.IncludeOutingProperties)
                        {
                            // Outing info tables go before the metric table in the array passed to
                            // OnExport.
                            outputTables.AddRange(m_metricTable.ToOutingInfoTables());
                        }
                        outputTables.Add(m_metricTable.ToExportTable());
                    }

                    // m_tables is set only here, so Export throws until a wait has ended with a
                    // file path.
                    m_tables = outputTables.ToArray();
                    Status.Progress = 30;

                    m_callback.OnDataLoaded(this, true);
                }
                else
                {
                    // A false result from DetermineFilePath is reported as a user cancel.
                    Status.ErrorMessage = "User cancelled.";
                    Status.Result = ExportResult.Cancelled;
                    m_callback.OnDataLoaded(this, false);
                }
            }
            else
            {
                // Names are sorted so the message lists missing metrics in a stable order.
                var names = missingMetrics.Where(a => a.Value != DataState.Available).Select(a => a.Key.Name).OrderBy(name => name);
                Status.ErrorMessage = "The following metrics were unavailable:\r\n" + string.Join("\r\n", names);
                Status.Result = ExportResult.Cancelled;
                m_callback.OnDataLoaded(this, false);
            }
        }
        /// <summary>
        /// Determines the file path to use.
        /// </summary>
        /// <returns><see langword="true"/> if the file path was determined, <see langword="false"/> if the file path could not be determined (due to the user cancelling).</returns>
        private bool DetermineFilePath()
        {
            // if we're manually exporting, prompt for the file and settings and stuff...
            if(Status.TriggerType == TriggerType.Manual)
            {
                // Decided before the fallbacks below fill in the path, so an empty generated path
                // still prompts in automatic mode.
                var prompt = string.IsNullOrEmpty(Status.FilePath) || Configuration.ManualExportFilePathMode == ManualExportFilePathMode.Prompt;

                // set initial path to the lastExportFolderProperty if Prompt mode
                if(Configuration.ManualExportFilePathMode == ManualExportFilePathMode.Prompt && !string.IsNullOrEmpty(Configuration.LastUsedManualExportPath))
                {
                    // In Prompt mode the last used path replaces the generated one as the dialog's
                    // starting path.
                    Status.FilePath = Configuration.LastUsedManualExportPath;
                }

                // if we still don't have a path, use configuration name
                if(string.IsNullOrEmpty(Status.FilePath))
                {
                    // The configuration name becomes the last fallback so the dialog always has a
                    // starting name.
                    Status.FilePath = Configuration.Name;
                }

                var initialPath = Status.FilePath;
                var lastPath = initialPath;

                // prompt to save and get results
                var initialFormat = Configuration.FileFormat;
                // Without a prompt the current path is kept as is; the format chosen in the dialog
                // is not written back to Status or Configuration.
                if(!prompt || BrowseFile(ref initialPath, ref initialFormat))
                {
                    Status.FilePath = initialPath;

                    // Remembered only when the user picked a path different from the starting one.
                    if(Configuration.ManualExportFilePathMode == ManualExportFilePathMode.Prompt && initialPath != lastPath)
                    {
                        Configuration.LastUsedManualExportPath = Status.FilePath;
                    }
                }
                else
                {
                    return false;
                }
            }
            // For non-manual triggers this is true only when the generated path is non-empty.
            return !string.IsNullOrEmpty(Status.FilePath);
        }

        /// <summary>
        /// Exports the data loaded by <see cref="Prepare"/>.
        /// </summary>
        /// <remarks>
        /// This must only be called if <see cref="Prepare"/> returned <see langword="true"/>.
        /// </remarks>
        /// <returns>The <see cref="ExportResult"/>.</returns>
        /// <exception cref="InvalidOperationException"><see cref="Prepare"/> was not first called.</exception>
        internal ExportResult Export()
        {
            // Set only by OnFinishedWaitingForData after the data loaded and a path was
            // determined.
            if(m_tables == null)
            {
                throw new InvalidOperationException("Prepare must be called first");
            }

            var status = OnExport(m_tables, out var lastErrorMessage);
            Status.ErrorMessage = lastErrorMessage;
            Status.Result = status;
            return status;
        }

        #endregion //Methods

        #region Overrides

        /// <summary>
        /// Frees any uses resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees any used resources.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> if disposing, <see langword="false"/> if finalizing.</param>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(m_timer != null)
                {
                    m_timer.Stop();
                    m_timer = null;
                }

                m_metricTable.DataChanged -= m_metricTable_DataChanged;

                // Any result that is not final, such as Loading or Active, is turned into a cancel
                // so the status does not stay in progress.
                if(Status.Result != ExportResult.Succeeded && Status.Result != ExportResult.Failed && Status.Result != ExportResult.Cancelled)
                {
                    Status.ErrorMessage = "Outing deleted.";
                    Status.Result = ExportResult.Cancelled;
                }

                // After this, Prepare always returns false.
                m_isDisposed = true;
            }
        }

        #endregion //Overrides

        #region Properties

        /// <summary>
        /// Gets the configuration to apply when exporting.
        /// </summary>
        public Configuration Configuration { get; }

        /// <summary>
        /// Gets the <see cref="ConfigurationDataSource"/> to export.
        /// </summary>
        public ConfigurationDataSource Source { get; }

        /// <summary>
        /// Gets the output file path.
        /// </summary>
        /// <remarks>
        /// This will be <see langword="null"/> before <see cref="Prepare"/> is called for <see cref="TriggerType.Manual"/> or if <see cref="ManualExportFilePathMode.Prompt"/> is used.
        /// </remarks>
        public string FilePath => Status.FilePath;

        /// <summary>
        /// Gets the file format.
        /// </summary>
        public FileFormat FileFormat => Status.FileFormat;

        /// <summary>
        /// Gets the <see cref="ExportStatus"/>.
        /// </summary>
        public ExportStatus Status { get; }

        #endregion //Properties

        #region Private members
        #region Methods

        private string GenerateOutputFilePath()
        {
            // A non-empty override always wins; otherwise the result stays empty unless both root
            // and relative paths are set.
            var filePath = Configuration.OutputFilePathOverride;
            if(string.IsNullOrEmpty(filePath))
            {
                var rootPath = Configuration.Configurations.RootPath;
                var relativePath = Configuration.Configurations.RelativePath;

                // if we have a valid root path, add the relative path (if any)
                if(!string.IsNullOrEmpty(rootPath) && !string.IsNullOrEmpty(relativePath))
                {
                    relativePath = OutingPropertyResolver.ExpandPath(relativePath, Source.DataSelection.OutingProperties, Configuration.Name, Configuration.FileFormat.Extension());
                    // Path.Combine returns the expanded relative path unchanged if it is rooted.
                    filePath = Path.Combine(rootPath, relativePath);
                }
            }
            return filePath;
        }

        /// <summary>
        /// Browses the user for the file to save.
        /// </summary>
        /// <param name="filePath">Contains the default file name to use, and will receive the file name to save.</param>
        /// <param name="fileFormat">The default format to use, and will receive the format to save.</param>
        /// <returns><see langword="true"/> if the user chose a file, <see langword="false"/> if the prompt was cancelled.</returns>
        private static bool BrowseFile(ref string filePath, ref FileFormat fileFormat)
        {
            // Formats without a case give false, which callers treat as a cancelled prompt.
            switch(fileFormat)
            {
                case FileFormat.Excel:
                case FileFormat.ExcelXls:
                    return Excel.BrowseToSave(ref filePath, out fileFormat);

                case FileFormat.Matlab:
                    return Matlab.BrowseToSave(ref filePath, out fileFormat);

                case FileFormat.TabDelimitedAscii:
                    return TabDelimitedAscii.BrowseToSave(ref filePath, out fileFormat);

                case FileFormat.Xml:
                    return DordaVio.Toolbox.Metrics.Export.Xml.BrowseToSave(ref filePath, out fileFormat);

                default:
                    return false;
            }
        }

        #endregion //Methods
        #region Properties

        /// <summary>
        /// Gets the timer performing the export when the full dataset has been loaded in.
        /// </summary>
        private DispatcherTimer m_timer;

        #endregion //Properties
        #region Fields

        /// <summary>
        /// Indicates if the exporter has been disposed.
        /// </summary>
        private bool m_isDisposed;

        /// <summary>
        /// Backing field for the callback reference.
        /// </summary>
        private readonly IExporterCallback m_callback;

        /// <summary>
        /// Backing field for the metric table reference.
        /// </summary>
        private readonly MetricTable m_metricTable;

        /// <summary>
        /// Contains the tables to export.
        /// </summary>
        private Table[] m_tables;
        #endregion //Fields

        #endregion //Private members
    }

    #endregion //Exporter
}
