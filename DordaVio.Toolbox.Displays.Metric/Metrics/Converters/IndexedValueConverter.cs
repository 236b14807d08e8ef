/*
 * One-way WPF converter that returns the formatted text of the MetricValueData at an index fixed
 * at construction in a bound list, for a string target only.
 */
using DordaVio.Toolbox.Displays.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace DordaVio.Toolbox.Displays.Metrics.Converters
{
    sealed class IndexedValueConverter : IValueConverter
    {
        readonly int m_index;

        public IndexedValueConverter(int index)
        {
            m_index = index;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var values = value as IList<MetricValueData>;
            if (values == null)
                throw new NotSupportedException();
            if (targetType != typeof(string))
                throw new NotSupportedException();

            object retVal;
            // An index out of range, such as -1, or 2 on a two-item list, yields the NoValue
            // resource text instead of throwing; a value that is not such a list, or a target that
            // is not string, throws NotSupportedException.
            if (m_index > -1 && m_index < values.Count)
                retVal = values[m_index].Value;
            else
                retVal = Displays.Properties.Resources.NoValue;
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
