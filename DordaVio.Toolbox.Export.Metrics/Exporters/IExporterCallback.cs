/*
 * Contract through which an exporter asks whether to proceed despite unavailable metric names, and
 * reports whether its data loaded successfully.
 */
using System.Collections.Generic;

namespace DordaVio.Toolbox.Export.Metrics.Exporters
{
    internal interface IExporterCallback
    {
        bool ContinueWithMissingMetrics(Definitions.Configuration configuration, IEnumerable<DordaVio.DataAnalysis.QuantifiedName> unavailableNames, TriggerType triggerType);

        void OnDataLoaded(Exporter exporter, bool success);
    }
}
