/*
 * Exporter variant that passes the metric tables to the Excel export routine and turns its boolean
 * outcome into Succeeded or Failed. It can export only when the Excel interop assembly is
 * installed.
 */
using System;

namespace DordaVio.Toolbox.Export.Metrics.Exporters
{
    internal class ExcelExporter
        : Exporter
    {
        internal ExcelExporter(Definitions.Configuration configuration, ConfigurationDataSource source, TriggerType triggerType, IExporterCallback callback)
            : base(configuration, source, triggerType, callback)
        {
        }

        protected override bool CanExport(out string errorMessage)
        {
            // The interop assembly check is the only condition, and its message is passed through
            // as the error message.
            return
                Toolbox.Metrics.Export.Excel.IsExcelInteropAssemblyInstalled(
                    out errorMessage);
        }

        protected override ExportResult OnExport(Toolbox.Metrics.Export.Table[] tables, out string errorMessage)
        {
            // Later progress is scaled into the span above the current value. With 20 already
            // reached, the scale is 0.8, so a reported 50 becomes 60 and 100 becomes 100.
            var baseProgress = Status.Progress;
            var progressScale = (100 - baseProgress) / 100;

            return
                Toolbox.Metrics.Export.Excel.Export(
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
