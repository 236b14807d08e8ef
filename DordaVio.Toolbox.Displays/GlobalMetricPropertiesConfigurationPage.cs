using DordaVio.Toolbox.Integration;

namespace DordaVio.Toolbox.Displays
{
    [ConfigurationPage("Global Metric Properties")]
    public class GlobalMetricPropertiesConfigurationPage : MetricPropertiesConfigurationPage
    {
        /// <summary>
        /// Passes isGlobal = true, giving the global page.
        /// </summary>
        public GlobalMetricPropertiesConfigurationPage()
            : base(true)
        {
        }
    }
}
