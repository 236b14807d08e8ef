/*
 * Formats a double as fixed-point text with a set number of decimal places and parses text back
 * into a double, both using the culture the binding supplies. Convert maps null to null and
 * rejects values that are not doubles, as well as any target type other than string. ConvertBack
 * checks the target type first, then maps null to NaN, parses strings and rejects anything else.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Qualefen.UI.Converters
{
    /// <summary>
    /// Converts backwards and forwards from a <see cref="double" /> to a <see cref="string" />.
    /// </summary>
    public class DoubleToStringConverter : IValueConverter
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DoubleToStringConverter()
        {
            // By default, values are shown with two decimal places.
            this.Precision = 2;    
        }

        /// <summary>
        /// Precision on converting a <see cref="double" /> to a <see cref="string" />.
        /// </summary>
        public int Precision { get; set; }
        
        /// <inheritdoc />
        public object Convert(object value,
                             Type targetType,
                             object parameter,
                             CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // Checking the runtime type holds only for a boxed double, so a boxed int or float is
            // rejected rather than widened.
            if (!typeof(double).IsAssignableFrom(value.GetType()))
            {
                throw new ArgumentException($"{nameof(value)} must be assignable to a double",
                                            nameof(value));
            }

            if (targetType != typeof(string))
            {
                throw new ArgumentException($"{nameof(targetType)} must be string",
                                            nameof(targetType));
            }

            var dValue = (double)value;
            
            // Appending the precision to "F" builds a fixed-point format; with Precision 2 the
            // format is "F2", so 3.14159 becomes "3.14" in the invariant culture and "3,14" in a
            // culture that uses a decimal comma.
            return dValue.ToString("F" + this.Precision, culture);
        }

        /// <inheritdoc />
        public object ConvertBack(object value,
                                 Type targetType,
                                 object parameter,
                                 CultureInfo culture)
        {
            if (targetType == null)
            {
                throw new ArgumentNullException(nameof(targetType));
            }

            if (!targetType.IsAssignableFrom(typeof(double)))
            {
                throw new ArgumentException($"{nameof(targetType)} must be assignable from a double",
                                            nameof(targetType));
            }

            if (value == null)
            {
                // A null value becomes NaN rather than raising an error.
                return double.NaN;
            }

            var sValue = value as string;
            
            if (!(value is string))
            {
                throw new ArgumentException($"{nameof(value)} must be a string",
                                            nameof(value));
            }

            // The culture serves as the format provider, so the text must use that culture's
            // separators; text that cannot be parsed makes double.Parse throw.
            return double.Parse(sValue,
                                culture);
        }
    }
}
