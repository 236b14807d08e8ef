using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// A single configuration of metrics; the metric configuration pages find a display's
    /// metrics through it.
    /// </summary>
    public interface IMetricSingleConfiguration : ISingleConfiguration<QuantifiedName>
    {
    }
}
