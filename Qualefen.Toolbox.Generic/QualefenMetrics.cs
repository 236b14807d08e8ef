/*
 * Metric definitions and stats-page groupings used by QualefenModule. ConfigureAliases adds every
 * Metrics entry to the MetricAliasResolver under its Alias. Initialize clears each of the four
 * alias collections of StatsPageViewModel and refills it, in order, from the matching string
 * array. The string arrays carry no definitions, only names, and a name links to a metric only by
 * being the same text as an alias in Metrics. Renaming a metric therefore means changing its alias
 * in Metrics and in every group array that lists it. All five arrays are static readonly fields,
 * so the array references are fixed but their elements are not.
 */
using Qualefen.Toolbox.Assets;
using DordaVio;
using DordaVio.DataAnalysis;

using Qualefen.UI.Comparers;

namespace Qualefen.Toolbox.Generic
{
    /// <summary>
    /// Static tables for this module: the metric definitions registered by
    /// QualefenModule.ConfigureAliases, and the default names shown in each group of the statistics
    /// page.
    /// </summary>
    internal static class QualefenMetrics
    {
        /// <summary>
        /// Every entry passes the same string as its first two arguments, and no alias repeats, so
        /// adding them by Alias in QualefenModule.ConfigureAliases never repeats a key. Entries
        /// whose quantity is Time pass 0 for the three unit arguments and take
        /// ToolboxAssets.TimeSecondsPrecision instead of a literal precision. Lap times set
        /// customTimeFormat to LapTime, while the eight performance runs pass true, a
        /// SupportedUnitScheme and TimeFormat.Fractional positionally. The mph and ¼ mile runs name
        /// US and UK together, and the kph and 400 m runs name Metric. Gear Change Count uses a
        /// shorter overload, with an empty string and 0 in place of a quantity and units.
        /// </summary>
        internal static readonly MetricDisplayProperties[] Metrics = new[]
        {
            new MetricDisplayProperties("Average Speed", "Average Speed",
                Quantity.Speed, Unit.Mile, Unit.Hour, Unit.Hour, 2, DoubleComparers.HigherIsBetter),

            new MetricDisplayProperties("Distance Travelled", "Distance Travelled",
                Quantity.Distance, Unit.Yard, Unit.Mile, Unit.Mile, 1, DoubleComparers.None),

            new MetricDisplayProperties("Fastest Lap Time", "Fastest Lap Time",
                Quantity.Time, 0, 0, 0, ToolboxAssets.TimeSecondsPrecision, DoubleComparers.LowerIsBetter,
                customTimeFormat: TimeFormat.LapTime),

		    new MetricDisplayProperties("Gear Change Count", "Gear Change Count", string.Empty,
                0, DoubleComparers.None),

		    new MetricDisplayProperties("Lap Time", "Lap Time",
                Quantity.Time, 0, 0, 0, ToolboxAssets.TimeSecondsPrecision, DoubleComparers.LowerIsBetter,
                customTimeFormat: TimeFormat.LapTime),

		    new MetricDisplayProperties("Max Engine Oil Pressure", "Max Engine Oil Pressure",
                Quantity.Pressure, Unit.Millimetre, Unit.Inch, Unit.Inch, 1, DoubleComparers.HigherIsBetter),

		    new MetricDisplayProperties("Max Engine Oil Temperature", "Max Engine Oil Temperature",
                Quantity.Temperature, Unit.Centigrade, Unit.Fahrenheit, Unit.Centigrade, 0, DoubleComparers.LowerIsBetter, 
                highlightBest: false),

		    new MetricDisplayProperties("Max Lateral G", "Max Lateral G",
                Quantity.Acceleration, Unit.Mps, Unit.Mps, Unit.Mps, 2, DoubleComparers.HigherAbsIsBetter, 
                highlightBest: false),

		    new MetricDisplayProperties("Max Latitude", "Max Latitude",
                Quantity.Altitude, Unit.Metre, Unit.Metre, Unit.Metre, 3, DoubleComparers.HigherIsBetter),

		    new MetricDisplayProperties("Max LF Tire Pressure", "Max LF Tire Pressure",
                Quantity.Pressure, Unit.Millimetre, Unit.Inch, Unit.Inch, 1, DoubleComparers.HigherIsBetter),

		    new MetricDisplayProperties("Max LF Tire Air Temperature", "Max LF Tire Air Temperature",
                Quantity.Temperature, Unit.Centigrade, Unit.Fahrenheit, Unit.Centigrade, 0, DoubleComparers.LowerIsBetter, 
                highlightBest: false),

		    new MetricDisplayProperties("Max Longitude", "Max Longitude",
                Quantity.Altitude, Unit.Metre, Unit.Metre, Unit.Metre, 3, DoubleComparers.HigherIsBetter),

		    new MetricDisplayProperties("Max LR Tire Pressure", "Max LR Tire Pressure",
                Quantity.Pressure, Unit.Millimetre, Unit.Inch, Unit.Inch, 1, DoubleComparers.HigherIsBetter),

		    new MetricDisplayProperties("Max LR Tire Air Temperature", "Max LR Tire Air Temperature",
                Quantity.Temperature, Unit.Centigrade, Unit.Fahrenheit, Unit.Centigrade, 0, DoubleComparers.LowerIsBetter, 
                highlightBest: false),

		    new MetricDisplayProperties("Max RF Tire Pressure", "Max RF Tire Pressure",
                Quantity.Pressure, Unit.Millimetre, Unit.Inch, Unit.Inch, 1, DoubleComparers.HigherIsBetter),

		    new MetricDisplayProperties("Max RF Tire Air Temperature", "Max RF Tire Air Temperature",
                Quantity.Temperature, Unit.Centigrade, Unit.Fahrenheit, Unit.Centigrade, 0, DoubleComparers.LowerIsBetter, 
                highlightBest: false),

		    new MetricDisplayProperties("Max RR Tire Pressure", "Max RR Tire Pressure",
                Quantity.Pressure, Unit.Millimetre, Unit.Inch, Unit.Inch, 1, DoubleComparers.HigherIsBetter),

		    new MetricDisplayProperties("Max RR Tire Air Temperature", "Max RR Tire Air Temperature",
                Quantity.Temperature, Unit.Centigrade, Unit.Fahrenheit, Unit.Centigrade, 0, DoubleComparers.LowerIsBetter, 
                highlightBest: false),

		    new MetricDisplayProperties("Max Speed", "Max Speed",
                Quantity.Speed, Unit.Mile, Unit.Hour, Unit.Hour, 1, DoubleComparers.HigherIsBetter),

		    new MetricDisplayProperties("Max Transmission Oil Temperature", "Max Transmission Oil Temperature",
                Quantity.Temperature, Unit.Centigrade, Unit.Fahrenheit, Unit.Centigrade, 0, DoubleComparers.LowerIsBetter, 
                highlightBest: false),

		    new MetricDisplayProperties("Max Water Temperature", "Max Water Temperature",
                Quantity.Temperature, Unit.Centigrade, Unit.Fahrenheit, Unit.Centigrade, 0, DoubleComparers.LowerIsBetter, 
                highlightBest: false),

		    new MetricDisplayProperties("Min Engine Oil Pressure", "Min Engine Oil Pressure",
                Quantity.Pressure, Unit.Millimetre, Unit.Inch, Unit.Inch, 1, DoubleComparers.HigherIsBetter, 
                highlightBest: false),

		    new MetricDisplayProperties("Min Engine Oil Temperature", "Min Engine Oil Temperature",
                Quantity.Temperature, Unit.Centigrade, Unit.Fahrenheit, Unit.Centigrade, 0, DoubleComparers.LowerIsBetter),

		    new MetricDisplayProperties("Min Latitude", "Min Latitude",
                Quantity.Altitude, Unit.Metre, Unit.Metre, Unit.Metre, 3, DoubleComparers.LowerIsBetter),

		    new MetricDisplayProperties("Min LF Tire Pressure", "Min LF Tire Pressure",
                Quantity.Pressure, Unit.Millimetre, Unit.Inch, Unit.Inch, 1, DoubleComparers.HigherIsBetter, 
                highlightBest: false),

		    new MetricDisplayProperties("Min LF Tire Air Temperature", "Min LF Tire Air Temperature",
                Quantity.Temperature, Unit.Centigrade, Unit.Fahrenheit, Unit.Centigrade, 0, DoubleComparers.LowerIsBetter),

		    new MetricDisplayProperties("Min Longitude", "Min Longitude",
                Quantity.Altitude, Unit.Metre, Unit.Metre, Unit.Metre, 3, DoubleComparers.LowerIsBetter),

		    new MetricDisplayProperties("Min LR Tire Pressure", "Min LR Tire Pressure",
                Quantity.Pressure, Unit.Millimetre, Unit.Inch, Unit.Inch, 1, DoubleComparers.HigherIsBetter, 
                highlightBest: false),

		    new MetricDisplayProperties("Min LR Tire Air Temperature", "Min LR Tire Air Temperature",
                Quantity.Temperature, Unit.Centigrade, Unit.Fahrenheit, Unit.Centigrade, 0, DoubleComparers.LowerIsBetter),

		    new MetricDisplayProperties("Min RF Tire Pressure", "Min RF Tire Pressure",
                Quantity.Pressure, Unit.Millimetre, Unit.Inch, Unit.Inch, 1, DoubleComparers.HigherIsBetter, 
                highlightBest: false),

		    new MetricDisplayProperties("Min RF Tire Air Temperature", "Min RF Tire Air Temperature",
                Quantity.Temperature, Unit.Centigrade, Unit.Fahrenheit, Unit.Centigrade, 0, DoubleComparers.LowerIsBetter),

		    new MetricDisplayProperties("Min RR Tire Pressure", "Min RR Tire Pressure",
                Quantity.Pressure, Unit.Millimetre, Unit.Inch, Unit.Inch, 1, DoubleComparers.HigherIsBetter, 
                highlightBest: false),

		    new MetricDisplayProperties("Min RR Tire Air Temperature", "Min RR Tire Air Temperature",
                Quantity.Temperature, Unit.Centigrade, Unit.Fahrenheit, Unit.Centigrade, 0, DoubleComparers.LowerIsBetter),

		    new MetricDisplayProperties("Min Speed", "Min Speed",
                Quantity.Speed, Unit.Mile, Unit.Hour, Unit.Hour, 1, DoubleComparers.HigherIsBetter),

		    new MetricDisplayProperties("Min Transmission Oil Temperature", "Min Transmission Oil Temperature",
                Quantity.Temperature, Unit.Centigrade, Unit.Fahrenheit, Unit.Centigrade, 0, DoubleComparers.LowerIsBetter),

		    new MetricDisplayProperties("Min Water Temperature", "Min Water Temperature",
                Quantity.Temperature, Unit.Centigrade, Unit.Fahrenheit, Unit.Centigrade, 0, DoubleComparers.LowerIsBetter),

		    new MetricDisplayProperties("Starting Altitude", "Starting Altitude",
                Quantity.Distance, Unit.Feet, Unit.Metre, Unit.Metre, 1, DoubleComparers.None),

            new MetricDisplayProperties("Time On Brake", "Time On Brake",
                Quantity.Percent, Unit.Percent, Unit.Percent, Unit.Percent, 1, DoubleComparers.LowerIsBetter),

            new MetricDisplayProperties("Time On Accelerator", "Time On Accelerator",
                Quantity.Percent, Unit.Percent, Unit.Percent, Unit.Percent, 1, DoubleComparers.HigherIsBetter),

            new MetricDisplayProperties("0-60 mph", "0-60 mph",
                Quantity.Time, 0, 0, 0, ToolboxAssets.TimeSecondsPrecision, DoubleComparers.LowerIsBetter,
                true, SupportedUnitScheme.US | SupportedUnitScheme.UK, TimeFormat.Fractional),

            new MetricDisplayProperties("0-100 mph", "0-100 mph",
                Quantity.Time, 0, 0, 0, ToolboxAssets.TimeSecondsPrecision, DoubleComparers.LowerIsBetter,
                true, SupportedUnitScheme.US | SupportedUnitScheme.UK, TimeFormat.Fractional),

            new MetricDisplayProperties("0-100-0 mph", "0-100-0 mph",
                Quantity.Time, 0, 0, 0, ToolboxAssets.TimeSecondsPrecision, DoubleComparers.LowerIsBetter,
                true, SupportedUnitScheme.US | SupportedUnitScheme.UK, TimeFormat.Fractional),

            new MetricDisplayProperties("¼ mile", "¼ mile",
                Quantity.Time, 0, 0, 0, ToolboxAssets.TimeSecondsPrecision, DoubleComparers.LowerIsBetter,
                true, SupportedUnitScheme.US | SupportedUnitScheme.UK, TimeFormat.Fractional),

            new MetricDisplayProperties("0-100 kph", "0-100 kph",
                 Quantity.Time, 0, 0, 0, ToolboxAssets.TimeSecondsPrecision, DoubleComparers.LowerIsBetter,
                 true, SupportedUnitScheme.Metric, TimeFormat.Fractional),

            new MetricDisplayProperties("0-200 kph", "0-200 kph",
                 Quantity.Time, 0, 0, 0, ToolboxAssets.TimeSecondsPrecision, DoubleComparers.LowerIsBetter,
                 true, SupportedUnitScheme.Metric, TimeFormat.Fractional),

            new MetricDisplayProperties("0-200-0 kph", "0-200-0 kph", 
                Quantity.Time, 0, 0, 0, ToolboxAssets.TimeSecondsPrecision, DoubleComparers.LowerIsBetter,
                true, SupportedUnitScheme.Metric, TimeFormat.Fractional),

            new MetricDisplayProperties("400 m", "400 m",
                Quantity.Time, 0, 0, 0, ToolboxAssets.TimeSecondsPrecision, DoubleComparers.LowerIsBetter,
                true, SupportedUnitScheme.Metric, TimeFormat.Fractional),
        };

        /// <summary>
        /// Names for the lap group, in display order, because QualefenModule clears
        /// LapMetricAliases and adds these in sequence. Each name must match an alias in Metrics,
        /// since this array holds no definitions itself.
        /// </summary>
        internal static readonly string[] StatsPageLapMetrics =
            {
                "Lap Time",
                "Average Speed",
                "Max Speed",
                "Max Lateral G",
                "Time On Accelerator",
                "Time On Brake"
            };

        /// <summary>
        /// Sixteen tire aliases, laid out as Min then Max for each corner, air temperatures first
        /// and pressures after, with corners in the order LF, LR, RF, RR. QualefenModule.Initialize
        /// clears TireMetricAliases and adds these in sequence, so this order is the order shown.
        /// Each name must equal an alias in Metrics character for character, for example "Min LF
        /// Tire Air Temperature". In Metrics the tire pressures all use HigherIsBetter and the tire
        /// temperatures LowerIsBetter, with highlightBest: false on the Max temperatures and on the
        /// Min pressures.
        /// </summary>
        internal static readonly string[] StatsPageTireMetrics =
            {
                "Min LF Tire Air Temperature", "Max LF Tire Air Temperature", "Min LR Tire Air Temperature", "Max LR Tire Air Temperature",
                "Min RF Tire Air Temperature", "Max RF Tire Air Temperature", "Min RR Tire Air Temperature", "Max RR Tire Air Temperature",
                "Min LF Tire Pressure", "Max LF Tire Pressure", "Min LR Tire Pressure", "Max LR Tire Pressure",
                "Min RF Tire Pressure", "Max RF Tire Pressure", "Min RR Tire Pressure", "Max RR Tire Pressure"
            };

        /// <summary>
        /// Performance aliases in display order, which is not the order of Metrics: ¼ mile comes
        /// before 0-100-0 mph, and 400 m before 0-200-0 kph. The group holds the four US and UK
        /// runs and the four Metric runs together. The array does no filtering; the matching
        /// Metrics entry is the one that names each run's SupportedUnitScheme. Initialize copies
        /// all eight into PerformanceMetricAliases after clearing it, so the defaults are changed
        /// by editing this array.
        /// </summary>
        internal static readonly string[] StatsPagePerformanceMetrics =
            {
                "0-60 mph",
                "0-100 mph",
                "¼ mile",
                "0-100-0 mph",
                "0-100 kph",
                "0-200 kph",
                "400 m",
                "0-200-0 kph"
            };

        /// <summary>
        /// Vehicle health aliases as Min/Max pairs for water temperature, engine oil pressure,
        /// engine oil temperature and transmission oil temperature, copied in this order into
        /// VehicleHealthMetricAliases. All eight exist in Metrics. There, every temperature in the
        /// group uses LowerIsBetter, with highlightBest: false on each Max temperature but not on
        /// the Min ones. Both oil pressures use HigherIsBetter, with highlightBest: false only on
        /// the Min. Adding a health metric takes a new Metrics entry as well as its alias here,
        /// because the alias alone does not define it.
        /// </summary>
        internal static readonly string[] StatsPageVehicleHealthMetrics =
            {
                "Min Water Temperature", "Max Water Temperature",
                "Min Engine Oil Pressure", "Max Engine Oil Pressure",
                "Min Engine Oil Temperature", "Max Engine Oil Temperature",
                "Min Transmission Oil Temperature", "Max Transmission Oil Temperature"
            };
    }
}
