/*
 * Maps several bound values to one of two configured results, for use as a WPF multi-binding
 * converter. Convert checks that the target type accepts TResult, then compares every value
 * against the first when all are non-null TValue instances. Otherwise it returns the negative
 * result, or throws for unset binding values when ThrowOnUnsetValue is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Qualefen.UI.Converters
{
    public class ValuesEqualConverter<TResult, TValue> : IMultiValueConverter
        where TValue : IComparable
    {
        public ValuesEqualConverter(TResult positiveResult, TResult negativeResult)
        {
            PositiveResult = positiveResult;
            NegativeResult = negativeResult;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType == null)
            {
                throw new ArgumentNullException(nameof(targetType));
            }
            if (!targetType.IsAssignableFrom(typeof(TResult)))
            {
                throw new ArgumentException("Target type must be assignable from type 'TResult'", nameof(targetType));
            }

            TResult result = NegativeResult;
            // A single null or non-TValue entry sends the call down the fallback path, so mixed
            // types never reach the comparison.
            if (!values.Any(value => value == null || !(typeof(TValue).IsAssignableFrom(value.GetType()))))
            {
                result = ConvertValues(values.Cast<TValue>());
            }
            else if (values.Any(value => value == DependencyProperty.UnsetValue))
            {
                if (ThrowOnUnsetValue == false)
                {
                    result = NegativeResult;
                }
                else
                {
                    throw new ArgumentException("Values were not set on a binding.", nameof(values));
                }
            }
            // Nulls or other types with no unset value among them leave NegativeResult here
            // without throwing.
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public bool ThrowOnUnsetValue { get; set; }

        public TResult PositiveResult { get; set; }

        public TResult NegativeResult { get; set; }

        private TResult ConvertValues(IEnumerable<TValue> values)
        {
            TResult result = NegativeResult;
            // An empty values array reaches here and yields NegativeResult.
            if (values.Count() > 0)
            {
                TValue firstValue = values.First();
                // Equality uses the default comparer rather than Equals; for {3, 3, 3} no later
                // value differs, giving PositiveResult, while {3, 4} gives NegativeResult.
                result = values.Skip(1).Any(v => Comparer<TValue>.Default.Compare(firstValue, v) != 0) == false
                    ? PositiveResult
                    : NegativeResult;
            }

            return result;
        }
    }
}
