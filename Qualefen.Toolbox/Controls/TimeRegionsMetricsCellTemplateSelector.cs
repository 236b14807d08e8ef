using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Qualefen.Toolbox.ViewModels;

namespace Qualefen.Toolbox.Controls
{
    /// <summary>
    /// Selects a cell data template for a time region metrics grid.
    /// </summary>
    public class TimeRegionsMetricsCellTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Style keys resolved through DynamicResource in the generated template, so a resource
        /// with each of these names must be reachable from the grid cell.
        /// </summary>
        const string s_currentValueDefaultStyle = "CurrentValueDefaultStyle";
        const string s_highlightedValueDefaultStyle = "HighlightedValueDefaultStyle";
        const string s_lowlightedValueDefaultStyle = "LowlightedValueDefaultStyle";

        /// <summary>
        /// Doubled braces escape String.Format, so {0} becomes the region index passed to
        /// ListValueConverter and {1} the style key; any literal brace added here must also be
        /// doubled.
        /// </summary>
        const string s_dataTemplateXamlFormatString =
            "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" +
            "<TextBlock " +
            "Text=\"{{Binding Path=Values, Converter={{StaticResource ListValueConverter}}, ConverterParameter={0}}}\" " +
            "Style=\"{{DynamicResource {1}}}\" " +
            "FontSize=\"{{Binding ValueFontSize}}\" " +
            "HorizontalAlignment=\"Center\" " +
            "Padding=\"12,2\"/>" +
            "</DataTemplate>";

        readonly int m_regionIndex;
        readonly bool m_includeInPerformanceRanking;


        /// <summary>
        /// Initialises a new instance of the <see cref="TimeRegionsMetricsCellTemplateSelector"/> class.
        /// </summary>
        /// <param name="regionIndex">The region index that this template selector represents.</param>
        /// <param name="includeInPerformanceRanking">
        /// A value indicating whether the region should be included in performance ranking, which determines highlighting.
        /// </param>
        public TimeRegionsMetricsCellTemplateSelector(int regionIndex, bool includeInPerformanceRanking)
        {
            m_regionIndex = regionIndex;
            m_includeInPerformanceRanking = includeInPerformanceRanking;
        }


        /// <summary>Selects a template for a grid cell.</summary>
        /// <param name="item">The data object that the cell contains.</param>
        /// <param name="container">The host cell container.</param>
        /// <returns>A data template.</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A direct cast, so every cell item must be a TimeRegionsMetricViewModel or this
            // throws InvalidCastException.
            var metric = (TimeRegionsMetricViewModel)item;

            // Get the style that should apply to the data template.
            string styleName;
            // Regions left out of ranking are always lowlighted, whatever HighlightValueIndex
            // says.
            if (m_includeInPerformanceRanking)
            {
                // Only the column whose index matches the metric's HighlightValueIndex gets the
                // highlighted style; every other ranked column gets the current-value style.
                var isHighlightedRegion = m_regionIndex == metric.HighlightValueIndex;
                styleName = isHighlightedRegion ? s_highlightedValueDefaultStyle : s_currentValueDefaultStyle;
            }
            else
            {
                styleName = s_lowlightedValueDefaultStyle;
            }

            // Create the template, using data binding information from the time region metric view model.            
            string dataTemplateXaml = String.Format(
                CultureInfo.InvariantCulture,
                s_dataTemplateXamlFormatString,
                m_regionIndex,
                styleName);
            // A new template is parsed from XAML on every call, because the region index and style
            // name have to be baked into the binding text.
            using (var dataTemplateReader = new StringReader(dataTemplateXaml))
            using (var reader = System.Xml.XmlReader.Create(dataTemplateReader))
            {
                // The "as" cast yields null if the XAML ever parses to something other than a
                // DataTemplate.
                return XamlReader.Load(reader) as DataTemplate;
            }
        }
    }
}
