/*
 * Returns true only when the bound value is a boxed int above zero; null or any other type, such
 * as a long or double, gives false, and converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DordaVio.Toolbox.AdvancedMath.Converters
{
    public class GreaterThanZeroConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var returnValue = false;

            // The type test is exact, so 5L or 5.0 fails it and yields false, while -3 or 0 pass
            // it and compare false.
            if (value is int)
            {
                var number = (int) value;
                returnValue = number > 0;
            }

            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
