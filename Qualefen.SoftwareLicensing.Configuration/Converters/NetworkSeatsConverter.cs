using System;
using System.Globalization;
using System.Windows.Data;

namespace Qualefen.SoftwareLicensing.Configuration.Converters
{
    /// <summary>
    /// Converter class that converts from a user count value to a string representing
    /// unknown, unlimited or individual user counts.
    /// </summary>
    class NetworkSeatsConverter : IValueConverter
    {
        #region Private members

        /// <summary>
        /// Value that represents unlimited users.
        /// </summary>
        private const Int32 s_unlimitedSeats = Int32.MaxValue;

        /// <summary>
        /// Value that indicates unknown users.
        /// </summary>
        private const Int32 s_unknownSeats = -1;

        #endregion Private members

        #region Public methods

        /// <summary>
        /// Converts a user count value to a string representing
        /// unknown, unlimited or individual user count.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.
        /// </returns>
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // A null value throws; any value that is not an Int32 fails at the cast below.
            if (value == null)
                throw new ArgumentNullException("value");

            // This empty text is always replaced by one of the switch branches.
            object convertedValue = string.Empty;

            switch ((Int32)value)
            {
                // -1 is the marker for an unknown seat count.
                case s_unknownSeats:
                    convertedValue = ConfigurationResources.NetworkSeatsUnknown;
                    break;

                // Int32.MaxValue is the marker for unlimited seats, so no real count can equal it.
                case s_unlimitedSeats:
                    convertedValue = ConfigurationResources.NetworkSeatsUnlimited;
                    break;

                default:
                    // Ordinary counts use the invariant culture, so 1500 is shown as "1500" with
                    // no group separator in every locale.
                    convertedValue = ((Int32)value).ToString(CultureInfo.InvariantCulture);
                    break;
            }
            return (convertedValue);
        }

        /// <summary>
        /// Converts string representing unknown, unlimited or individual user counts to a
        /// a user count value. This is not supported.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// Throws a NotImplementedException when called.
        /// </returns>
        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Only one-way display bindings are supported, so this throws if a two-way binding
            // calls it.
            throw new NotImplementedException();
        }

        #endregion Public methods
    }
}
