using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Qualefen.SoftwareLicensing.Configuration.Converters
{
    /// <summary>
    /// Converter class that converts from IsPerpetual / ExpiryDate values to a DateTime
    /// or "Perpetual" expiry date string.
    /// </summary>
    class ExpiryDateConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts IsPerpetual / ExpiryDate values to a DateTime or "Perpetual" expiry date string.
        /// </summary>
        /// <param name="values">The isPerpetual / ExpiryDate value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value based on isPerpetual / ExpiryDate values.
        /// </returns>
        public object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Null throws, but a short array, null entries or unset values fall back to the
            // unknown text.
            if (values == null)
                throw new ArgumentNullException("values");

            // The unknown-date text stays the result unless both bound values are present.
            object convertedValue = (ConfigurationResources.UnknownExpiryDate);

            if (values.Length == 2 && values[0] != null && values[1] != null)
            {
                // The perpetual flag wins over any expiry date, so a perpetual licence never shows
                // a date.
                if (values[0] != DependencyProperty.UnsetValue && (bool)values[0])
                {
                    convertedValue = ConfigurationResources.PerpetualExpiryDate;
                }
                else if (values[1] != DependencyProperty.UnsetValue)
                {
                    // The "d" format gives the short date of the user's current culture, not the
                    // binding culture, such as 31/12/2025 or 12/31/2025.
                    convertedValue = ((DateTime)values[1]).ToString("d", CultureInfo.CurrentCulture);
                }
            }

            return (convertedValue);
        }

        /// <summary>
        /// Converts IsPerpetual / ExpiryDate values back to a DateTime
        /// or "Perpetual" expiry date string. This is not supported.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetTypes">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// Throws a NotImplementedException when called.
        /// </returns>
        public object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            // Only one-way bindings are supported, so this throws if a two-way binding calls it.
            throw new NotImplementedException();
        }
    }
}
