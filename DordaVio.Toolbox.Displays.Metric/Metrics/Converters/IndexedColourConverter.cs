/*
 * One-way WPF converter that picks the brush of one entry, chosen by an index fixed at
 * construction, from a bound list of MetricValueData; it pairs with IndexedValueConverter, which
 * picks the text at the same index.
 */
using DordaVio.Toolbox.Displays.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace DordaVio.Toolbox.Displays.Metrics.Converters
{
    sealed class IndexedColourConverter : IValueConverter
    {
        readonly int m_index;

        public IndexedColourConverter(int index)
        {
            m_index = index;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var values = value as IList<MetricValueData>;
            if (values == null)
                throw new NotSupportedException();
            // The target passes when a Brush can be assigned to it, so targets typed Brush or
            // object are both accepted.
            if (!(targetType.IsAssignableFrom(typeof(Brush))))
                throw new NotSupportedException();

            object retVal;
            // An index outside 0..Count-1, such as 3 on a three-item list, yields null rather than
            // throwing, so the bound property gets no brush.
            if (m_index > -1 && m_index < values.Count)
                retVal = values[m_index].ValueBrush;
            else
                retVal = null;
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
