/*
 * One-way WPF converter that returns the text at Values[valueIndex] of the view model at
 * collectionIndex in a bound list of TimeRegionsMetricViewModel; it is the string counterpart of
 * MetricViewModelColourConverter.
 */
using DordaVio.Toolbox.Displays.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace DordaVio.Toolbox.Displays.Metrics.Converters
{
    sealed class MetricViewModelValueConverter : IValueConverter
    {
        readonly int m_collectionIndex;
        readonly int m_valueIndex;

        public MetricViewModelValueConverter(int collectionIndex, int valueIndex)
        {
            m_collectionIndex = collectionIndex;
            m_valueIndex = valueIndex;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var timeRegionsMetricViewModels = value as IList<TimeRegionsMetricViewModel>;
            if (timeRegionsMetricViewModels == null)
                throw new NotSupportedException();
            if (targetType != typeof(string))
                throw new NotSupportedException();

            object retVal;
            // The && chain checks the outer bound first, so Values is never read from a view model
            // that is not there; any miss, such as collectionIndex 0 on an empty list, returns the
            // NoValue resource text.
            if (m_collectionIndex > -1 && m_collectionIndex < timeRegionsMetricViewModels.Count &&
                m_valueIndex > -1 && m_valueIndex < timeRegionsMetricViewModels[m_collectionIndex].Values.Count)
                retVal = timeRegionsMetricViewModels[m_collectionIndex].Values[m_valueIndex].Value;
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
