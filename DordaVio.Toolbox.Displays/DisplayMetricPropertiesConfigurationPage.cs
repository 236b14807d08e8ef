/*
 * Metric properties page titled "Display Metric Properties" that passes false as the base page's
 * isGlobal flag.
 */
using DordaVio.Toolbox.Integration;

namespace DordaVio.Toolbox.Displays
{
    [ConfigurationPage("Display Metric Properties")]
    public sealed class DisplayMetricPropertiesConfigurationPage : MetricPropertiesConfigurationPage
    {
        public DisplayMetricPropertiesConfigurationPage()
            : base(false)
        {
        }
    }
}
