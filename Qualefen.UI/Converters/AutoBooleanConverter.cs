/*
 * Turns a bound value into one of two caller-chosen results of type TResult, a positive one and a
 * negative one. It picks the test from the value's runtime type: whether a command can execute,
 * the value of a bool, whether a string is non-empty, whether a number is non-zero, whether an
 * enum matches the parameter, whether a sequence has an item, or whether an object is non-null.
 * The single-value Convert does this type dispatch and hands each case to one private helper. The
 * multi-value Convert runs every value through that same method and combines the results as a
 * logical AND. ConvertBack recovers a bool only by comparing the value with PositiveResult, and as
 * a markup extension the converter supplies itself as the provided value.
 */
namespace Qualefen.UI.Converters
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Markup;

    /// <summary>
    /// Converts objects to boolean values, and vice versa, with automatic determination of the conversion to use.
    /// </summary>
    public class AutoBooleanConverter<TResult>
        : MarkupExtension, IValueConverter, IMultiValueConverter
        where TResult : IComparable
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="positiveResult">The positive result used when converting.</param>
        /// <param name="negativeResult">The negative result used when converting.</param>
        public AutoBooleanConverter(TResult positiveResult,
                                    TResult negativeResult)
        {
            // Both results are stored as given and nothing requires them to differ, but
            // ConvertBack and the multi-value early exit tell results apart only by comparing
            // them, so equal values leave those paths unable to distinguish positive from
            // negative.
            this.PositiveResult = positiveResult;
            this.NegativeResult = negativeResult;
        }

        /// <summary>
        /// Optional mark-up extension provider.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The service provider is ignored; the extension's value is this very instance, so its
            // PositiveResult, NegativeResult and ThrowOnUnsetValue settings are the ones used.
            return this;
        }

        /// <inheritdoc />
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            if (targetType == null)
            {
                throw new ArgumentNullException(nameof(targetType));
            }

            // The result is returned as a TResult, so the binding target must accept that type;
            // for example, with TResult as Visibility a target of object passes, while a target of
            // string throws.
            if (!targetType.IsAssignableFrom(typeof(TResult)))
            {
                throw new ArgumentException($"Target type must assignable from type \'{nameof(TResult)}\'",
                                            nameof(targetType));
            }

            TResult result;

            // The order of these checks matters: string is also IEnumerable, so it must be tested
            // before the enumerable case, and UnsetValue must be caught before the final fallback,
            // which would otherwise count it as a non-null object and give the positive result.
            if (value is ICommand command)
            {
                result = this.ConvertICommand(command);
            }
            else if (value is bool boolean)
            {
                result = this.ConvertBool(boolean);
            }
            else if (value is string text)
            {
                result = this.ConvertString(text);
            }
            else if (value is Enum)
            {
                result = this.ConvertEnum(value,
                                          parameter);
            }
            else if (value is IEnumerable enumerable)
            {
                result = this.ConvertEnumerable(enumerable);
            }
            else if (value is int integer)
            {
                result = this.ConvertInteger(integer);
            }
            else if (value is double real)
            {
                result = this.ConvertDouble(real);
            }
            else if (value == DependencyProperty.UnsetValue)
            {
                // When ThrowOnUnsetValue is false, an unset binding value quietly yields the
                // negative result.
                if (this.ThrowOnUnsetValue)
                {
                    throw new ArgumentException("Value was not set on a binding.",
                                                nameof(value));
                }

                result = this.NegativeResult;
            }
            else
            {
                // A null value matches none of the type patterns above and ends up here, so it
                // yields the negative result.
                result = this.ConvertObject(value);
            }

            return result;
        }

        /// <inheritdoc />
        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            bool? result = null;

            if (targetType == typeof(bool))
            {
                // The result is true only when the value compares equal to PositiveResult under
                // the default comparer; any other value gives false, even one that differs from
                // NegativeResult. Target types other than bool get UnsetValue.
                result = Comparer<TResult>.Default.Compare(this.PositiveResult,
                                                           (TResult)value) == 0;
            }

            return result ?? DependencyProperty.UnsetValue;
        }

        /// <inheritdoc />
        public object Convert(object[] values,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            if (targetType == null)
            {
                throw new ArgumentNullException(nameof(targetType));
            }

            if (!targetType.IsAssignableFrom(typeof(TResult)))
            {
                throw new ArgumentException($"Target type must be assignable from type \'{nameof(TResult)}\'",
                                            nameof(targetType));
            }

            // The result starts as negative, so a null or empty array gives the negative result.
            // The loop stops at the first negative value, so the result is positive only when
            // every value converts positive. For example, [true, "abc", 0] gives positive,
            // positive, then negative at 0, and returns negative.
            TResult result = this.NegativeResult;

            if (values != null)
            {
                foreach (object value in values)
                {
                    result = (TResult)this.Convert(value,
                                                   targetType,
                                                   parameter,
                                                   culture);
                    if (Comparer<TResult>.Default.Compare(result,
                                                          this.NegativeResult) == 0)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <inheritdoc />
        public object[] ConvertBack(object value,
                                    Type[] targetTypes,
                                    object parameter,
                                    CultureInfo culture)
        {
            // Returns null, so no source values are produced from a target change through this
            // converter.
            return null;
        }

        /// <summary>
        /// Throws if the value is not set.
        /// </summary>
        public bool ThrowOnUnsetValue { get; set; }

        /// <summary>
        /// The positive result used when converting.
        /// </summary>
        public TResult PositiveResult { get; set; }

        /// <summary>
        /// The negative result when converting.
        /// </summary>
        public TResult NegativeResult { get; set; }

        #region Private Methods

        /// <summary>
        /// Converts an ICommand.
        /// </summary>
        private TResult ConvertICommand(ICommand command)
        {
            TResult result = this.NegativeResult;

            // CanExecute is called with a null argument rather than the converter parameter. The
            // result reflects the command's state only at the moment of conversion.
            if (command != null
                && command.CanExecute(null))
            {
                result = this.PositiveResult;
            }

            return result;
        }

        /// <summary>
        /// Converts a boolean.
        /// </summary>
        private TResult ConvertBool(bool boolean)
        {
            return boolean ? this.PositiveResult : this.NegativeResult;
        }

        /// <summary>
        /// Converts a string.
        /// </summary>
        private TResult ConvertString(string stringToConvert)
        {
            // Both null and "" give the negative result; a whitespace-only string such as " "
            // counts as non-empty and gives the positive result.
            return string.IsNullOrEmpty(stringToConvert)
                ? this.NegativeResult
                : this.PositiveResult;
        }

        /// <summary>
        /// Converts an enumeration.
        /// </summary>
        private TResult ConvertEnum(object value,
                                    object parameter)
        {
            TResult result = this.NegativeResult;

            // When an enum parameter is given, the result is positive only if both have the same
            // integer value, for example a value of 2 and a parameter of 2, even if they come from
            // different enum types. Without such a parameter, any value above zero is positive, so
            // 0 and negative values give the negative result.
            if (parameter != null
                && parameter is Enum)
            {
                if ((int)value == (int)parameter)
                {
                    result = this.PositiveResult;
                }
            }
            else if ((int)value > 0)
            {
                result = this.PositiveResult;
            }

            return result;
        }

        /// <summary>
        /// Converts an enumerable.
        /// </summary>
        private TResult ConvertEnumerable(IEnumerable enumerable)
        {
            TResult result = this.NegativeResult;

            // At most one element is read, which is enough to tell an empty sequence (negative
            // result) from a non-empty one (positive result).
            foreach (var _ in enumerable)
            {
                result = this.PositiveResult;
                break;
            }

            return result;
        }

        /// <summary>
        /// Converts an integer.
        /// </summary>
        private TResult ConvertInteger(int value)
        {
            return value == 0
                ? this.NegativeResult
                : this.PositiveResult;
        }

        /// <summary>
        /// Converts a double.
        /// </summary>
        private TResult ConvertDouble(double value)
        {
            // Only zero gives the negative result; NaN does not equal zero, so it gives the
            // positive result.
            return value.Equals(0d)
                ? this.NegativeResult
                : this.PositiveResult;
        }
        
        /// <summary>
        /// Converts an object.
        /// </summary>
        private TResult ConvertObject(object value)
        {
            return value == null
                ? this.NegativeResult
                : this.PositiveResult;
        }

        #endregion
    }
}
