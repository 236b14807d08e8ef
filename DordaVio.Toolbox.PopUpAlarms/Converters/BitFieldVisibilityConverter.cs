/*
 * Multi-binding converter that shows a bit-field comparison's extra UI only when its bit fields
 * are more than just the comparison's own channel. It reads only values[0], which must be a
 * BitFieldComparisonViewModel. It returns UnsetValue when that view model or its channel is
 * missing, and it cannot convert back.
 */
namespace DordaVio.Toolbox.PopUpAlarms.Converters
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    using DordaVio.Toolbox.PopUpAlarms.Definitions.ViewModels;

    public class BitFieldVisibilityConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length == 0)
            {
                return DependencyProperty.UnsetValue;
            }

            var comparisonViewModel = values[0] as BitFieldComparisonViewModel;
            if (comparisonViewModel == null || comparisonViewModel.Comparison.Channel == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // Visible for two or more bit fields, or when the first one differs from the channel.
            // An empty list also shows, because FirstOrDefault gives null, which differs from the
            // non-null channel.
            return comparisonViewModel.BitFields.Count() > 1 || comparisonViewModel.BitFields.FirstOrDefault() != comparisonViewModel.Comparison.Channel ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returning itself lets XAML use the converter inline, with no resource declaration.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
