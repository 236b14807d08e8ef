/*
 * Maps ScalarAsChannelRegionMode values to fixed display strings and back. It serves property-grid
 * editing as a TypeConverter and WPF bindings as an IValueConverter. The four string constants are
 * the only keys in both directions, so editing one changes what is shown and what is parsed
 * together. The binding methods delegate to the TypeConverter conversions, so both paths behave
 * the same.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.AdvancedMath
{
    internal class ScalarAsChannelRegionModeConverter : TypeConverter, System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The array can name constants declared below it because const values are fixed at compile
        /// time rather than assigned during static initialization. The order here is the order
        /// shown in the drop-down.
        /// </summary>
        private static readonly StandardValuesCollection s_standardValues = new StandardValuesCollection(
            new string[]
            {
                s_timeRegions,
                s_entireOuting,
                s_metricCalculationRegion,
                s_periodic
            });

        private const string s_timeRegions = "One value per time region";
        private const string s_entireOuting = "One value per outing";
        private const string s_metricCalculationRegion = "Metric calculation region";
        private const string s_periodic = "Periodic";

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // True limits editing to the four listed strings, which matches ConvertFrom
            // recognising only those.
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return s_standardValues;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            object item = null;
            string strValue = value as string;

            // Input that is not a string skips the switch and falls through to the base conversion
            // below.
            if (strValue != null)
            {
                switch (strValue)
                {
                    case s_timeRegions:
                        item = ScalarAsChannelRegionMode.TimeRegions;
                        return item;

                    case s_entireOuting:
                        item = ScalarAsChannelRegionMode.EntireOuting;
                        return item;

                    case s_metricCalculationRegion:
                        item = ScalarAsChannelRegionMode.MetricCalculationRegion;
                        return item;

                    case s_periodic:
                        item = ScalarAsChannelRegionMode.Periodic;
                        return item;

                    // A string that matches none of the display texts yields null rather than an
                    // error, and that includes a difference only in case or spacing.
                    default:
                        return item;
                }
            }

            item = base.ConvertFrom(context, culture, value);
            return item;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            object item;

            if (destinationType == typeof(string))
            {
                ScalarAsChannelRegionMode regionMode;

                // Example: ScalarAsChannelRegionMode.Periodic becomes "Periodic", and ConvertFrom
                // turns "Periodic" back into the same value.
                if (value is ScalarAsChannelRegionMode)
                {
                    regionMode = (ScalarAsChannelRegionMode)value;

                    switch (regionMode)
                    {
                        case ScalarAsChannelRegionMode.TimeRegions:
                            item = s_timeRegions;
                            return item;
                        case ScalarAsChannelRegionMode.EntireOuting:
                            item = s_entireOuting;
                            return item;
                        case ScalarAsChannelRegionMode.MetricCalculationRegion:
                            item = s_metricCalculationRegion;
                            return item;
                        case ScalarAsChannelRegionMode.Periodic:
                            item = s_periodic;
                            return item;
                        // An enum value outside the four named members converts to an empty
                        // string.
                        default:
                            item = string.Empty;
                            return item;
                    }
                }

                // A value of any other type is shown through its own ToString.
                item = value.ToString();
                return item;
            }

            item = base.ConvertTo(context, culture, value, destinationType);
            return item;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // targetType, parameter and culture are ignored; the output is always requested as a
            // string through the ConvertTo overload that takes no context.
            return ConvertTo(value, typeof(string));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Text that is not recognised comes back as null, just as it does from ConvertFrom.
            return ConvertFrom(value);
        }
    }
}
