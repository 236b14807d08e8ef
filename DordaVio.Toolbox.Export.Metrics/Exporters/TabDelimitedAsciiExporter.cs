/*
 * Exporter variant that writes the metric tables through the tab delimited ASCII export routine
 * and converts its boolean result to Succeeded or Failed.
 */
using System;

namespace DordaVio.Toolbox.Export.Metrics.Exporters
{
    /// <summary>
    /// Exports metrics as a tab delimited ascii file.
    /// </summary>
    internal sealed class TabDelimitedAsciiExporter
        : Exporter
    {
        internal TabDelimitedAsciiExporter(Definitions.Configuration configuration, ConfigurationDataSource source, TriggerType triggerType, IExporterCallback callback)
            : base(configuration, source, triggerType, callback)
        {
        }

        /// <summary>
        /// Nothing is checked beforehand: the result is always true and the error message is empty.
        /// </summary>
        protected override bool CanExport(out string errorMessage)
        {
            errorMessage = string.Empty;
            return true;
        }

        protected override ExportResult OnExport(Toolbox.Metrics.Export.Table[] tables, out string errorMessage)
        {
            // The routine's progress is squeezed into the remaining span. When 50 is already
            // reached, the scale is 0.5, so a reported 30 shows as 65 and 100 shows as 100.
            var baseProgress = Status.Progress;
            var progressScale = (100 - baseProgress) / 100;

            return
                Toolbox.Metrics.Export.TabDelimitedAscii.Export(
                    tables,
                    true,
                    FilePath,
                    FileFormat,
                    progress => Status.Progress = baseProgress + (progress * progressScale),
                    out errorMessage) ?
                    ExportResult.Succeeded :
                    ExportResult.Failed;
        }
    }
}
