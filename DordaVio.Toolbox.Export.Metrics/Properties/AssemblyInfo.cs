// The host finds the export engine and the display of this assembly from these attributes; without
// them nothing here is found.
using DordaVio.Toolbox.Displays;
using DordaVio.Toolbox.Export;
using DordaVio.Toolbox.Export.Metrics;
using DordaVio.Toolbox.Export.Metrics.Displays;

[assembly: ContainsExportEngines(new[] { typeof(MetricExportEngine) })]
[assembly: ContainsDisplays(new[] { typeof(MetricExportStatusDisplay) })]
