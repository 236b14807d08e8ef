/*
 * Immutable pairing of a MetricEntry with the ScalarAsChannelRegionMode chosen for it; both values
 * are fixed at construction.
 */
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.AdvancedMath
{
    internal class ScalarAsChannelEntry
    {
        public ScalarAsChannelEntry(MetricEntry metricEntry, ScalarAsChannelRegionMode regionMode)
        {
            MetricEntry = metricEntry;
            RegionMode = regionMode;
        }

        public MetricEntry MetricEntry { get; }

        public ScalarAsChannelRegionMode RegionMode { get; }

    }
}
