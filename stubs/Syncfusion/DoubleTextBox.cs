// Stand-in for EditorBase and DoubleTextBox of Syncfusion.Windows.Shared (Syncfusion WPF is not
// served by the package feed): a TextBox that shows a double with a number of decimal digits and
// parses what is typed back into Value.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Shared
{
    public abstract class EditorBase : TextBox
    {
        public static readonly DependencyProperty NumberFormatProperty = DependencyProperty.Register(
            "NumberFormat", typeof(NumberFormatInfo), typeof(EditorBase), new FrameworkPropertyMetadata(null, OnFormatChanged));

        public NumberFormatInfo NumberFormat
        {
            get { return (NumberFormatInfo)GetValue(NumberFormatProperty); }
            set { SetValue(NumberFormatProperty, value); }
        }

        protected static void OnFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EditorBase)d).UpdateText();
        }

        internal abstract void UpdateText();
    }

    public class DoubleTextBox : EditorBase
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double?), typeof(DoubleTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnFormatChanged));

        public static readonly DependencyProperty NumberDecimalDigitsProperty = DependencyProperty.Register(
            "NumberDecimalDigits", typeof(int), typeof(DoubleTextBox), new FrameworkPropertyMetadata(-1, OnFormatChanged));

        private bool m_isParsing;

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Digits after the decimal point; a negative count takes that of NumberFormat (or the culture).
        /// </summary>
        public int NumberDecimalDigits
        {
            get { return (int)GetValue(NumberDecimalDigitsProperty); }
            set { SetValue(NumberDecimalDigitsProperty, value); }
        }

        internal override void UpdateText()
        {
            if (m_isParsing)
                return;
            var format = (NumberFormatInfo)(NumberFormat ?? NumberFormatInfo.CurrentInfo).Clone();
            if (NumberDecimalDigits >= 0)
                format.NumberDecimalDigits = NumberDecimalDigits;
            Text = Value.HasValue ? Value.Value.ToString("N", format) : string.Empty;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            double value;
            m_isParsing = true;
            if (string.IsNullOrEmpty(Text))
                Value = null;
            else if (double.TryParse(Text, NumberStyles.Number, NumberFormat ?? NumberFormatInfo.CurrentInfo, out value))
                Value = value;
            m_isParsing = false;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            UpdateText();
        }
    }
}
