/*
 * One-way WPF value converter, usable directly as a XAML markup extension or through the shared
 * Instance, that maps a Double zoom level to one of five step values.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace DordaVio.Toolbox.Displays.AerialMap.Converters
{
    public class ZoomLevelConverter : MarkupExtension, IValueConverter
    {
        public static IValueConverter Instance
        {
            get { return s_instance; }
        }
        private static readonly IValueConverter s_instance = new ZoomLevelConverter();

        #region Implementation of IValueConverter

        /// <summary>
        /// Thresholds are checked from the top down: 17 and above gives 1.25, 14 up to 17 gives 1,
        /// 12 up to 14 gives 0.75, 10 up to 12 gives 0.5, and anything lower gives 0.25, so 15.3
        /// gives 1. The value must be a boxed Double, since it is cast directly.
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            var v = (Double)value;

            Double d;
            if (v >= 17)
            {
                d = 1.25;
            }
            else if (v >= 14)
            {
                d = 1;
            }
            else if (v >= 12)
            {
                d = 0.75;
            }
            else if (v >= 10)
            {
                d = 0.5;
            }
            else
            {
                d = 0.25;
            }
            return d;
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Overrides of MarkupExtension

        /// <summary>
        /// Returns itself, so the markup extension acts as the converter.
        /// </summary>
        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        #endregion
    }
}
