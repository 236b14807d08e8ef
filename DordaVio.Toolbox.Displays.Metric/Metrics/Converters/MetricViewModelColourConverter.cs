/*
 * One-way WPF converter that reaches two levels into a bound list of TimeRegionsMetricViewModel:
 * the collection index picks a view model, the value index picks one of its Values, and the result
 * is that entry's brush.
 */
using DordaVio.Toolbox.Displays.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace DordaVio.Toolbox.Displays.Metrics.Converters
{
    sealed class MetricViewModelColourConverter : IValueConverter
    {
        readonly int m_collectionIndex;
        readonly int m_valueIndex;

        public MetricViewModelColourConverter(int collectionIndex, int valueIndex)
        {
            m_collectionIndex = collectionIndex;
            m_valueIndex = valueIndex;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var timeRegionsMetricViewModels = value as IList<TimeRegionsMetricViewModel>;
            if (timeRegionsMetricViewModels == null)
                throw new NotSupportedException();
            if (!(targetType.IsAssignableFrom(typeof(Brush))))
                throw new NotSupportedException();

            object retVal;
            // Both indexes are range-checked, the inner one against the chosen view model's own
            // Values count, so collectionIndex 1 and valueIndex 4 on a view model holding four
            // values give null rather than an exception.
            if (m_collectionIndex > -1 && m_collectionIndex < timeRegionsMetricViewModels.Count &&
                m_valueIndex > -1 && m_valueIndex < timeRegionsMetricViewModels[m_collectionIndex].Values.Count)
                retVal = timeRegionsMetricViewModels[m_collectionIndex].Values[m_valueIndex].ValueBrush;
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
