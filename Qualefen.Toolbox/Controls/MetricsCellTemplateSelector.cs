/*
 * Builds a new DataTemplate for each cell of a metrics column by parsing XAML text at runtime.
 * Each selector is built for one region, with that region's index and whether it takes part in
 * ranking. SelectTemplate picks a style key from these and the row's highlight index, then puts
 * both into the XAML format string and loads it with XamlReader. The region index becomes the
 * converter parameter, so the cell shows that region's entry from the row's Values.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.ViewModels;
using DordaVio;
using DordaVio.Toolbox;

namespace Qualefen.Toolbox.Controls
{
    public class MetricsCellTemplateSelector : DataTemplateSelector
    {
        private const string s_itemValueDefaultStyle = "ItemValueDefaultStyle";
        private const string s_highlightedItemValueDefaultStyle = "HighlightedItemValueDefaultStyle";
        private const string s_lowlightedItemValueDefaultStyle = "LowlightedItemValueDefaultStyle";

        /// <summary>
        /// Doubled braces escape string.Format, so {0} is the region index and {1} the style key;
        /// the style is a DynamicResource, looked up by key when the template is applied.
        /// </summary>
        private const string s_dataTemplateXamlFormatString = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">" +
                                                       @"<TextBlock Text=""{{Binding Path=Values, Converter={{StaticResource ListValueConverter}}, ConverterParameter={0}}}"" " +
                                                       @"Style=""{{DynamicResource {1}}}"" HorizontalAlignment=""Center""/>" +
                                                       @"</DataTemplate>";

        private readonly int m_regionIndex;
        private readonly bool m_includeInPerformanceRanking;

        public MetricsCellTemplateSelector(int regionIndex, bool includeInPerformanceRanking)
        {
            m_regionIndex = regionIndex;
            m_includeInPerformanceRanking = includeInPerformanceRanking;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A direct cast, so an item of any other type throws InvalidCastException.
            var metricViewModel = (TimeRegionsMetricViewModel) item;

            string itemValueStyle;
            if (m_includeInPerformanceRanking)
            {
                // Only the region whose index equals HighlightValueIndex is highlighted; every other
                // ranked region gets the default style.
                itemValueStyle = (m_regionIndex == metricViewModel.HighlightValueIndex)
                                     ? s_highlightedItemValueDefaultStyle
                                     : s_itemValueDefaultStyle;
            }
            else
                itemValueStyle = s_lowlightedItemValueDefaultStyle;

            // Example: region index 2 with HighlightValueIndex 2 gives ConverterParameter=2 and
            // the highlighted style key.
            string xaml = string.Format(CultureInfo.InvariantCulture, s_dataTemplateXamlFormatString, m_regionIndex,
                                        itemValueStyle);
            using (StringReader stringReader = new StringReader(xaml))
            using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stringReader))
            {
                return XamlReader.Load(xmlReader) as DataTemplate;
            }
        }
    }
}
