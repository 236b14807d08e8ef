using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// Exposes the basic ordering properties for metrics.
    /// </summary>
    public interface IMetricOrderingProperties
    {
        /// <summary>
        /// Gets the metric ordering.
        /// </summary>
        IOrdering<QuantifiedName> MetricOrdering { get; }
    }
}
