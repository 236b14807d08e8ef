using System;
using System.Globalization;
using System.Linq;
using System.Text;
using DordaVio;

namespace Qualefen.Toolbox.Analysis
{
    /// <summary>
    /// Wraps an scalar value as bot text with units and double representation.
    /// </summary>
    public class SiValue
    {
        /// <summary>
        /// Comparisons use the SI-converted value, while TextWithUnit keeps the value in the given
        /// unit and the current culture for matching event messages.
        /// </summary>
        private static UnitsDatabase s_db = UnitsDatabase.Instance;
        private double m_value;

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SiValue"/> class.
        /// </summary>
        /// <param name="quantity">The base quantity.</param>
        /// <param name="unit">The unit to base the text and value conversion on.</param>
        /// <param name="value">The value to represent.</param>
        public SiValue(Quantity quantity, Unit unit, double value)
        {
            // Set the text as the object value as passed as its unit string representation
            TextWithUnit = value.ToString(CultureInfo.CurrentCulture) + " " + s_db.UnitAbbr(quantity, unit);

            // Set the double from a conversion from its unit base value to SI
            m_value = s_db.Convert(value, quantity, unit, Unit.SI);
        }
        #endregion

        /// <summary>
        /// Implicit operator conversion to a double value.
        /// </summary>
        /// <param name="threshold">The class to operate on.</param>
        /// <returns>Then value as an SI double.</returns>
        public static implicit operator double(SiValue threshold)
        {
            // Throws on a null argument, because the member is read directly.
            return threshold.m_value;
        }

        /// <summary>
        /// Gets the text with unit.
        /// </summary>
        public string TextWithUnit { get; private set; }
    }
}
