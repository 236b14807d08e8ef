/*
 * Maps a bound value to Visibility, collapsing the element when the value is null and showing it
 * for anything else; converting back throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace DordaVio.Toolbox.Displays.Metrics.Converters
{
    class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
