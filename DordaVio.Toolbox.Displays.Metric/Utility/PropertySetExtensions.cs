/*
 * Extension methods that read standard metric properties from a PropertySet by their display
 * names. They build a column heading that includes the unit, and they turn stored colours into WPF
 * brushes. The display names are fetched once from MetricPropertyFactory when the class is first
 * used, and every method queries the set with these strings.
 */
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Utility;
using System.Windows.Media;

namespace DordaVio.Toolbox.Displays.Utility
{
    internal static class PropertySetExtensions
    {
        static readonly UnitsDatabase s_unitsDatabase = UnitsDatabase.Instance;

        static readonly string s_colorPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.MetricColor);
        static readonly string s_minColorPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.MetricMinValueColor);
        static readonly string s_maxColorPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.MetricMaxValueColor);
        static readonly string s_quantityPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.MetricQuantity);
        static readonly string s_unitPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.MetricUnit);
        static readonly string s_userUnitPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.MetricDisplayUnit);

        /// <summary>
        /// Produces the name, followed by the unit abbreviation in parentheses when there is one;
        /// for example, the name Speed with abbreviation km/h gives Speed (km/h).
        /// </summary>
        public static string GetDisplayName(this PropertySet propertySet, QuantifiedName quantifiedName)
        {
            string name = quantifiedName.Name;
            string unitAbbreviation;
            // A unitless quantity has no database unit, so the user-entered display unit text is
            // used. Otherwise the abbreviation comes from the units database, using the set's
            // stored quantity and unit. A null or empty result leaves the name bare.
            if (quantifiedName.Quantity == Quantity.Unitless)
                unitAbbreviation = (string)propertySet.GetPropertyValue(s_userUnitPropertyName);
            else
                unitAbbreviation = s_unitsDatabase.UnitAbbr((Quantity)propertySet.GetPropertyValue(s_quantityPropertyName), (Unit)propertySet.GetPropertyValue(s_unitPropertyName));
            if (!string.IsNullOrEmpty(unitAbbreviation))
                name += string.Format(" ({0})", unitAbbreviation);
            return name;
        }

        /// <summary>
        /// The three brush getters cast the stored value to System.Drawing.Color and convert it
        /// with ToBrush; a value of any other type makes the cast throw.
        /// </summary>
        public static SolidColorBrush GetBrush(this PropertySet propertySet)
        {
            return ((System.Drawing.Color)propertySet.GetPropertyValue(s_colorPropertyName)).ToBrush();
        }

        public static SolidColorBrush GetMinBrush(this PropertySet propertySet)
        {
            return ((System.Drawing.Color)propertySet.GetPropertyValue(s_minColorPropertyName)).ToBrush();
        }

        public static SolidColorBrush GetMaxBrush(this PropertySet propertySet)
        {
            return ((System.Drawing.Color)propertySet.GetPropertyValue(s_maxColorPropertyName)).ToBrush();
        }
    }
}
