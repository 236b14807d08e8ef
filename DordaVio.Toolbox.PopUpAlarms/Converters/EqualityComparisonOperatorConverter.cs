/*
 * Turns ComparisonOperator values into equality labels for display and parses those labels back.
 * Convert takes one operator and gives one label, or takes a sequence of operators and gives a
 * List<string> of labels in the same order. That way one converter can feed both a selected value
 * and a list of choices. ConvertBack sends a non-empty string through FromEqualityLabel.
 */
namespace DordaVio.Toolbox.PopUpAlarms.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    using DordaVio.Toolbox.PopUpAlarms.Definitions;

    public class EqualityComparisonOperatorConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null input stays UnsetValue, so the binding uses its fallback instead of a label.
            object retValue = DependencyProperty.UnsetValue;
            if (value != null)
            {
                var operators = value as IEnumerable<ComparisonOperator>;
                if (operators != null)
                {
                    var retValueList = new List<string>();
                    foreach (var op in operators)
                    {
                        retValueList.Add(op.ToEqualityLabel());
                    }
                    retValue = retValueList;
                }
                else
                {
                    // Any non-null value that is not a sequence of operators is cast directly to a
                    // single ComparisonOperator.
                    retValue = ((ComparisonOperator)value).ToEqualityLabel();
                }
            }

            return retValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object retValue = DependencyProperty.UnsetValue;
            var label = value as string;
            // Null, empty or non-string values are not parsed and give UnsetValue.
            if (!string.IsNullOrEmpty(label))
            {
                retValue = label.FromEqualityLabel();
            }

            return retValue;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
