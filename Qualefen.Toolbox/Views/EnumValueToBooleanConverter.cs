using System;
using System.Globalization;
using System.Windows.Data;

namespace Qualefen.Toolbox.Views
{
    /// <summary>
    /// For option buttons over an enum value: checked when the value is the parameter; checking
    /// sets the value to the parameter.
    /// </summary>
    public class EnumValueToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true.Equals(value) ? parameter : Binding.DoNothing;
        }
    }
}
