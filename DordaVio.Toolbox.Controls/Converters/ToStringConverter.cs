using System;
using System.Globalization;
using System.Windows.Data;

namespace DordaVio.Toolbox.Controls.Converters
{
    /// <summary>
    /// Shows a value as text; a string parameter is the format of a formattable value (e.g.
    /// "yyyy-MM-dd" for a date). One way only.
    /// </summary>
    public class ToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string format = parameter as string;
            IFormattable formattable = value as IFormattable;
            return formattable != null && format != null ? formattable.ToString(format, culture) : value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
