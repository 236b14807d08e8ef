/*
 * Holds the editable settings of one channel metric: name, enabled state, display range or
 * autoscaling, units, decimal places, input channel key, output enabled state, region mode and
 * color.
 */
using System.Drawing;

namespace DordaVio.DataAnalysis
{
    public class ChannelMetricProperties
    {
        public string Name { get; set; }

        public bool Enabled { get; set; }

        public bool Autoscale { get; set; }

        public double DisplayMinimum { get; set; }

        public double DisplayMaximum { get; set; }

        public Unit Units { get; set; }

        public int DecimalPlaces { get; set; }

        public string InputChannelKey { get; set; }

        public bool OutputChannelEnabled { get; set; }

        public ChannelMetricRegionMode RegionMode { get; set; }

        /// <summary>
        /// A full Color, unlike the KnownColor stored by the display attribute.
        /// </summary>
        public Color Color { get; set; }
    }
}
