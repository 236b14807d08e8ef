using System;
namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// Exposes the base metric properties for a toolbox plot display.
    /// </summary>
    public interface IMetricDisplay
    {
        /// <summary>
        /// Gets the metric properties.
        /// </summary>
        MetricPropertyFactory MetricProperties { get; }

        /// <summary>
        /// Occurs when the plot display's metric properties object has been modified.
        /// </summary>
        event EventHandler MetricPropertiesChanged;
    }
}
