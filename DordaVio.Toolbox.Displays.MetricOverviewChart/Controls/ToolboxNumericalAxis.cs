/*
 * A numerical chart axis with a mode that shows only the ticks and labels at the ends of its
 * actual range. OnApplyTemplate saves the current tick and label styles and builds transparent
 * versions of them. UpdateTickStyles then applies the transparent styles and adds two range styles
 * that bring back the saved look in narrow bands around the stored minimum and maximum. The
 * ActualRangeChanged handler keeps those bounds and bands current and sets Interval to half the
 * span. UpdateTickStyles does nothing before the template is applied or after Dispose, which
 * unhooks the handler and clears the styles.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Syncfusion.UI.Xaml.Charts;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.Controls
{
    public class ToolboxNumericalAxis : NumericalAxis, IDisposable
    {
        #region Constructors

        public ToolboxNumericalAxis()
        {
            // Gives the axis its own collection, so UpdateTickStyles can add and remove the end
            // bands.
            RangeStyles = new ChartAxisRangeStyleCollection();
            ActualRangeChanged += NumericalAxis_ActualRangeChanged;
        }

        #endregion Constructors

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Once m_isDisposed is set, OnApplyTemplate, UpdateTickStyles and the range handler all
        /// stop acting.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ActualRangeChanged -= NumericalAxis_ActualRangeChanged;
                RangeStyles.Clear();

                m_majorTickLineStyle = null;
                m_minorTickLineStyle = null;
                m_invisibleLineStyle = null;
                m_labelStyle = null;
                m_invisibleLabelStyle = null;
                m_firstTickRangeStyle = null;
                m_lastTickRangeStyle = null;

                // Clears each visible label's ChartAxis property through SetInternalProperty,
                // which finds the property by name among the runtime properties.
                foreach (var visibleLabel in VisibleLabels)
                {
                    SetInternalProperty(typeof(ChartAxisLabel), visibleLabel, null, "ChartAxis");
                }

                m_isDisposed = true;
            }
        }

        #endregion IDisposable

        #region Dependancy Properties

        #region DisplayMinMaxTicksOnly

        public static readonly DependencyProperty DisplayMinMaxTicksOnlyProperty = DependencyProperty.Register(nameof(DisplayMinMaxTicksOnly), typeof(bool), typeof(ToolboxNumericalAxis), new PropertyMetadata(false, OnDisplayMinMaxTicksOnlyChanged));

        public bool DisplayMinMaxTicksOnly
        {
            get { return (bool)GetValue(DisplayMinMaxTicksOnlyProperty); }
            set { SetValue(DisplayMinMaxTicksOnlyProperty, value); }
        }

        private static void OnDisplayMinMaxTicksOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ToolboxNumericalAxis)d).OnDisplayMinMaxTicksOnlyChanged();
        }

        private void OnDisplayMinMaxTicksOnlyChanged()
        {
            UpdateTickStyles();
        }

        #endregion DisplayMinMaxTicksOnly

        #region OverlapTickLineStyle

        public static readonly DependencyProperty UseOverlapTickLineStyleProperty =
            DependencyProperty.Register("UseOverlapTickLineStyle", typeof(bool),
                typeof(ToolboxNumericalAxis), new PropertyMetadata(false, OnUseOverlapTickLineStyleChanged));

        public bool UseOverlapTickLineStyle
        {
            get { return (bool)GetValue(UseOverlapTickLineStyleProperty); }
            set { SetValue(UseOverlapTickLineStyleProperty, value); }
        }

        public static readonly DependencyProperty OverlapTickLineStyleProperty =
            DependencyProperty.Register("OverlapTickLineStyle", typeof(Style), typeof(ToolboxNumericalAxis),
                new PropertyMetadata(null, OnOverlapTickLineStyleChanged));

        public Style OverlapTickLineStyle
        {
            get { return (Style)GetValue(OverlapTickLineStyleProperty); }
            set { SetValue(OverlapTickLineStyleProperty, value); }
        }

        private static void OnOverlapTickLineStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ToolboxNumericalAxis)d).OnMinMaxTicksOnlyTickLineStyleChanged();
        }

        private void OnMinMaxTicksOnlyTickLineStyleChanged()
        {
            UpdateTickStyles();
        }

        private static void OnUseOverlapTickLineStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ToolboxNumericalAxis)d).OnUseOverlapTickLineStyleChanged();
        }

        private void OnUseOverlapTickLineStyleChanged()
        {
            UpdateTickStyles();
        }

        #endregion OverlapTickLineStyle

        #endregion Dependancy Properties

        #region Base Class Methods

        public override void OnApplyTemplate()
        {
            // Cleared first so that UpdateTickStyles, when reached through property callbacks,
            // does nothing until the saved and transparent styles below exist again.
            m_isTemplateApplied = false;

            if (!m_isDisposed)
            {
                base.OnApplyTemplate();

                m_invisibleLineStyle = new Style(typeof(Line));
                m_invisibleLineStyle.Setters.Add(new Setter { Property = Shape.StrokeProperty, Value = s_transparentBrush });
                m_invisibleLineStyle.Setters.Add(new Setter { Property = Shape.StrokeThicknessProperty, Value = 1.0 });

                // Copies the axis font, so hidden labels differ from normal ones only in colour.
                m_invisibleLabelStyle = new LabelStyle
                {
                    FontFamily = FontFamily,
                    FontSize = FontSize,
                    Foreground = s_transparentBrush
                };

                // Must be read before UpdateTickStyles swaps these properties for the transparent
                // styles, because these saved values are what the end bands and normal mode
                // restore.
                m_majorTickLineStyle = MajorTickLineStyle;
                m_minorTickLineStyle = MinorTickLineStyle;
                m_labelStyle = LabelStyle;

                m_firstTickRangeStyle = new ChartAxisRangeStyle
                {
                    MajorTickLineStyle = m_majorTickLineStyle,
                    MinorTickLineStyle = m_minorTickLineStyle,
                    LabelStyle = m_labelStyle
                };

                // The band at the maximum uses OverlapTickLineStyle in place of the saved major
                // tick style when UseOverlapTickLineStyle is true.
                m_lastTickRangeStyle = new ChartAxisRangeStyle
                {
                    MajorTickLineStyle = UseOverlapTickLineStyle ? OverlapTickLineStyle : m_majorTickLineStyle,
                    MinorTickLineStyle = m_minorTickLineStyle,
                    LabelStyle = m_labelStyle
                };

                m_isTemplateApplied = true;

                UpdateTickStyles();
            }
        }

        protected override void GenerateVisibleLabels()
        {
            if (IsVisible)
            {
                base.GenerateVisibleLabels();
            }
        }

        #endregion Base Class Methods

        #region Private Fields

        /// <summary>
        /// Shared by every instance for hidden tick lines and labels.
        /// </summary>
        private static SolidColorBrush s_transparentBrush = new SolidColorBrush(Colors.Transparent);

        private Style m_majorTickLineStyle;
        private Style m_minorTickLineStyle;
        private Style m_invisibleLineStyle;

        private LabelStyle m_labelStyle;
        private LabelStyle m_invisibleLabelStyle;

        private ChartAxisRangeStyle m_firstTickRangeStyle;
        private ChartAxisRangeStyle m_lastTickRangeStyle;

        private bool m_isTemplateApplied;
        /// <summary>
        /// Last actual bounds recorded by ActualRangeChanged; both stay 0 until the first event in
        /// min-max mode.
        /// </summary>
        private double m_minimum;
        private double m_maximum;
        /// <summary>
        /// Half-width of each end band around the minimum and maximum.
        /// </summary>
        private double m_styleRange;

        private bool m_isDisposed;

        #endregion Private Fields

        #region Private Methods

        private void UpdateTickStyles()
        {
            if (!m_isDisposed && m_isTemplateApplied)
            {
                if (DisplayMinMaxTicksOnly)
                {
                    MajorTickLineStyle = m_invisibleLineStyle;
                    MinorTickLineStyle = m_invisibleLineStyle;
                    LabelStyle = m_invisibleLabelStyle;

                    // MajorTickLineStyle was just set to the transparent style. Without the
                    // overlap style, this therefore compares the last band's style with the
                    // transparent one.
                    Style lastMajorTickLineStyle = UseOverlapTickLineStyle ? OverlapTickLineStyle : MajorTickLineStyle;

                    // On a mismatch both bands are rebuilt around the stored bounds. For example,
                    // minimum 0, maximum 100 and m_styleRange 6.25 give a first band from -6.25 to
                    // 6.25 and a last band from 93.75 to 106.25.
                    if (m_lastTickRangeStyle.MajorTickLineStyle != lastMajorTickLineStyle)
                    {
                        if (m_firstTickRangeStyle != null)
                        {
                            RangeStyles.Remove(m_firstTickRangeStyle);
                        }

                        m_firstTickRangeStyle = new ChartAxisRangeStyle
                        {
                            MajorTickLineStyle = m_majorTickLineStyle,
                            MinorTickLineStyle = m_minorTickLineStyle,
                            LabelStyle = m_labelStyle,
                            Start = m_minimum - m_styleRange,
                            End = m_minimum + m_styleRange
                        };

                        if (m_lastTickRangeStyle != null)
                        {
                            RangeStyles.Remove(m_lastTickRangeStyle);
                        }

                        m_lastTickRangeStyle = new ChartAxisRangeStyle
                        {
                            MajorTickLineStyle = UseOverlapTickLineStyle ? OverlapTickLineStyle : m_majorTickLineStyle,
                            MinorTickLineStyle = m_minorTickLineStyle,
                            LabelStyle = m_labelStyle,
                            Start = m_maximum - m_styleRange,
                            End = m_maximum + m_styleRange
                        };
                    }

                    RangeStyles.Add(m_firstTickRangeStyle);
                    RangeStyles.Add(m_lastTickRangeStyle);

                    // For example, minimum 0 and maximum 100 give Interval 50, so ticks fall at 0,
                    // 50 and 100, and only the two inside the end bands are drawn visibly. The
                    // assignment is queued on the dispatcher and runs after this method returns.
                    if (!double.IsNaN(m_minimum) && !double.IsNaN(m_maximum))
                    {
                        Dispatcher.InvokeAsync(() => Interval = (m_maximum - m_minimum) / 2, System.Windows.Threading.DispatcherPriority.Render);
                    }
                }
                else
                {
                    // Restores the saved styles and removes the end bands. A null Interval lets
                    // the axis compute tick spacing itself again.
                    MajorTickLineStyle = m_majorTickLineStyle;
                    MinorTickLineStyle = m_minorTickLineStyle;
                    LabelStyle = m_labelStyle;

                    RangeStyles.Clear();
                    Interval = null;
                }
            }
        }

        private void NumericalAxis_ActualRangeChanged(object sender, ActualRangeChangedEventArgs e)
        {
            // Acts only in min-max mode on a visible, templated and undisposed axis, so range
            // changes made while hidden or in normal mode are not recorded.
            if (!m_isDisposed && m_isTemplateApplied && DisplayMinMaxTicksOnly && IsVisible)
            {
                // Uses the bounds stored by the previous event, before this event's values are
                // read. With 0 and 100 stored and SmallTicksPerInterval 4, the interval is 100 / 8
                // = 12.5 and the band half-width 6.25. Math.Max keeps the divisor at 2 or more
                // when SmallTicksPerInterval is 0.
                var interval = (m_maximum - m_minimum) / (2 * Math.Max(1, SmallTicksPerInterval));

                m_styleRange = interval / 2;

                // Each end moves only when the event supplies that bound, and the existing band
                // objects are updated in place.
                if (e.ActualMinimum != null)
                {
                    m_minimum = (double)e.ActualMinimum;
                    m_firstTickRangeStyle.Start = m_minimum - m_styleRange;
                    m_firstTickRangeStyle.End = m_minimum + m_styleRange;
                }

                if (e.ActualMaximum != null)
                {
                    m_maximum = (double)e.ActualMaximum;
                    m_lastTickRangeStyle.Start = m_maximum - m_styleRange;
                    m_lastTickRangeStyle.End = m_maximum + m_styleRange;
                }

                // Queued at Render priority, so Interval changes only after this handler returns.
                Dispatcher.InvokeAsync(() => Interval = (m_maximum - m_minimum) / 2, System.Windows.Threading.DispatcherPriority.Render);
            }
        }

        /// <summary>
        /// Searches every runtime property of the type, non-public ones included, and sets the
        /// first one with the given name. Nothing happens if no property matches.
        /// </summary>
        private static void SetInternalProperty(Type type, object obj, object value, string propertyName)
        {
            foreach (PropertyInfo info in type.GetTypeInfo().GetRuntimeProperties())
            {
                if (info.Name == propertyName)
                {
                    info.SetValue(obj, value);
                    return;
                }
            }
        }

        #endregion Private Methods
    }
}
