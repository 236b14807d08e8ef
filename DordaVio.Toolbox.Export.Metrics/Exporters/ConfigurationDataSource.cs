using System;

namespace DordaVio.Toolbox.Export.Metrics.Exporters
{
    /// <summary>
    /// A data source for exporting metrics tables.
    /// </summary>
    internal class ConfigurationDataSource
        : DordaVio.Toolbox.Displays.ISingleDataSelectionSource
        , IDisposable
    {
        public ConfigurationDataSource(
            Definitions.Configuration configuration,
            DordaVio.DataAnalysis.DataSelection dataSelection)
        {
            DataSelection = dataSelection;
            Table = new DordaVio.Toolbox.Metrics.TimeRegionsMetricTable()
            {
                LayoutMode = configuration.LayoutMode,
                IncludeInLaps = configuration.IncludeInLaps,
                IncludeOutLaps = configuration.IncludeOutLaps,
                SingleDataSelectionMode = true,
                TaskSource = this,
            };
            foreach (var name in configuration.Metrics)
            {
                Table.Names.Add(name);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                Table.Dispose();
            }
        }

        public DordaVio.Toolbox.Metrics.TimeRegionsMetricTable Table { get; }

        #region ISingleDataSelectionSource

        public DataAnalysis.ADM Source => DataSelection.ADM;

        public event EventHandler SourceChanged
        {
            add
            {
                // We never change the data selection or
                // any of the things above it so don't bother
                // providing this event.
            }
            remove
            {
            }
        }

        public DataAnalysis.Task Task => DataSelection.Task;

        public event EventHandler TaskChanged
        {
            add
            {
                // We never change the task so don't bother
                // providing this event.
            }
            remove
            {
            }
        }

        public DataAnalysis.DataSelection DataSelection { get; }

        public event EventHandler DataSelectionChanged
        {
            add
            {
                // We never change the data selection so don't
                // bother providing this event.
            }
            remove
            {
            }
        }

        #endregion
    }
}
