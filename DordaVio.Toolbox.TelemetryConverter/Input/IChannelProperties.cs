/*
 * Read-only description of one telemetry channel: its name and description, data type, quantity
 * and units, decimal places for display, bit fields, colour, alarm limits, display limits with an
 * autoscale flag, and the groups it belongs to.
 */
using DordaVio.DataAccess;
using System.Collections.Generic;
using System.Windows.Media;

namespace DordaVio.Toolbox.TelemetryConverter.Input
{
    public interface IChannelProperties
    {
        string Name { get; }

        string Description { get; }

        DataType DataType { get; }

        Quantity Quantity { get; }

        Unit Unit { get; }

        Unit RawUnit { get; }

        string UserUnit { get; }

        int DecimalPlaces { get; }

        IEnumerable<BitField> BitFields { get; }

        Color Color { get; }

        double AlarmMin { get; }

        double AlarmMax { get; }

        bool Autoscale { get; }

        double DisplayMin { get; }

        double DisplayMax { get; }

        IEnumerable<string> Groups { get; }
    }
}
