/*
 * WPF value converter that shows the fixed text Outing for values converting to 0 and the label
 * given at construction for any other number.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DordaVio.Toolbox.Export.Metrics.Definitions
{
    internal sealed class EngineTestConverter
        : IValueConverter
    {
        private const string s_outing = "Outing";

        private readonly string m_engineTest;

        internal EngineTestConverter(string engineTest) => m_engineTest = engineTest;

        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Convert.ToInt32 treats null as 0, so null shows Outing. A numeric string such as
                // "3" shows the label, while a non-numeric string such as "abc" throws
                // FormatException and is returned unchanged.
                return System.Convert.ToInt32(value) == 0 ? s_outing : m_engineTest;
            }
            catch (FormatException)
            {
                return value;
            }
        }

        /// <summary>
        /// The converter only works one way, so bindings using it must not write back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        #endregion
    }
}
