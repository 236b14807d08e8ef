/*
 * Holds a threshold as its SI value, converted through the shared UnitsDatabase. It also keeps
 * display text of the original value and unit abbreviation. The implicit conversion to double
 * yields the SI value.
 */
using System.Globalization;
using DordaVio;

namespace Qualefen.Toolbox.AnalysisTool
{
    internal class SiValue
    {
        private static UnitsDatabase s_db = UnitsDatabase.Instance;
        private double m_value;

        public SiValue(Quantity quantity, Unit unit, double value)
        {
            // Formatted with the current culture, so event messages and the text matched against
            // them must be created under the same culture.
            TextWithUnit = value.ToString(CultureInfo.CurrentCulture) + " " + s_db.UnitAbbr(quantity, unit);
            m_value = s_db.Convert(value, quantity, unit, Unit.SI);
        }

        public string TextWithUnit { get; private set; }

        public static implicit operator double(SiValue threshold)
        {
            return threshold.m_value;
        }
    }
}
