/*
 * Registers five dependency properties for a templated control: a current value, a datum value and
 * their difference, all as ready-made text, plus a font size and a comparison mode that its
 * template can bind to. The static constructor points the default style lookup at this type. Clone
 * copies the five values into a new instance.
 */
using System.Windows;
using System.Windows.Controls;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox.Controls
{
    /// <summary>
    /// Shows a current value beside its datum value and the difference between them; its look is
    /// its style's template.
    /// </summary>
    public class ValueComparisonControl : Control
    {
        public static readonly DependencyProperty CurrentValueProperty =
            DependencyProperty.Register("CurrentValue", typeof(string), typeof(ValueComparisonControl));
        public static readonly DependencyProperty DatumValueProperty =
            DependencyProperty.Register("DatumValue", typeof(string), typeof(ValueComparisonControl));
        public static readonly DependencyProperty DeltaValueProperty =
            DependencyProperty.Register("DeltaValue", typeof(string), typeof(ValueComparisonControl));
        /// <summary>
        /// Defaults to the system message font size when nothing sets it.
        /// </summary>
        public static readonly DependencyProperty ValueFontSizeProperty =
            DependencyProperty.Register("ValueFontSize", typeof(double), typeof(ValueComparisonControl), new PropertyMetadata(SystemFonts.MessageFontSize));
        /// <summary>
        /// No metadata is given, so the default is the enum's default value.
        /// </summary>
        public static readonly DependencyProperty ComparisonModeProperty =
            DependencyProperty.Register("ComparisonMode", typeof(ComparisonMode), typeof(ValueComparisonControl));

        static ValueComparisonControl()
        {
            // Makes WPF look up the style keyed by this type, not the one keyed by Control, so the
            // theme style supplies the template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ValueComparisonControl), new FrameworkPropertyMetadata(typeof(ValueComparisonControl)));
        }

        public string CurrentValue
        {
            get { return (string)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); }
        }

        public string DatumValue
        {
            get { return (string)GetValue(DatumValueProperty); }
            set { SetValue(DatumValueProperty, value); }
        }

        /// <summary>
        /// Not derived from CurrentValue and DatumValue; whoever sets or binds it supplies the
        /// difference text.
        /// </summary>
        public string DeltaValue
        {
            get { return (string)GetValue(DeltaValueProperty); }
            set { SetValue(DeltaValueProperty, value); }
        }

        public double ValueFontSize
        {
            get { return (double)GetValue(ValueFontSizeProperty); }
            set { SetValue(ValueFontSizeProperty, value); }
        }

        public ComparisonMode ComparisonMode
        {
            get { return (ComparisonMode)GetValue(ComparisonModeProperty); }
            set { SetValue(ComparisonModeProperty, value); }
        }

        /// <summary>
        /// A new control with this one's values, for measuring sizes without touching the shown one.
        /// </summary>
        public ValueComparisonControl Clone()
        {
            // Each getter returns the effective value, so bound values arrive as plain local
            // values on the copy; bindings and handlers are not carried over.
            return new ValueComparisonControl
            {
                CurrentValue = CurrentValue,
                DatumValue = DatumValue,
                DeltaValue = DeltaValue,
                ValueFontSize = ValueFontSize,
                ComparisonMode = ComparisonMode,
            };
        }
    }
}
