/*
 * Turns a uint holding alpha, red, green and blue bytes, from high to low, into a frozen
 * SolidColorBrush for one-way bindings. Any other value gives null, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace DordaVio.Toolbox.Controls.Converters
{
    /// <summary>
    /// Converts a 32-bit colour value, 0xAARRGGBB, to a frozen SolidColorBrush of that colour.
    /// </summary>
    [ValueConversion(typeof(uint), typeof(SolidColorBrush))]
    public class UInt32ToSolidColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is uint))
                return null;

            uint argb = (uint)value;
            // Each shift moves one byte into the low eight bits and the byte cast drops the rest,
            // so 0x80FF0000 gives A=128, R=255, G=0, B=0.
            var brush = new SolidColorBrush(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
            brush.Freeze();
            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
