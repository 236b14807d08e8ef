/*
 * Shows segment metrics in a vertical layout inside a templated WPF control: a GridView with one
 * value column per data selection, five statistic rows (minimum, maximum, average, mean, total)
 * held as collections of strings, and one main horizontal and one main vertical scroll bar that
 * stand in for the inner scroll viewers. OnApplyTemplate looks up the named parts and hooks size,
 * scroll, wheel and mouse-down events. Size changes call SetDirty with ColumnsOrRows.
 * UpdateColumnsOrRows rebuilds the columns from generated cell templates, then measures the
 * metric-name items to derive ValueCellWidth. That in turn sets ValueAreaWidth and copies the
 * scroll ranges onto the main bars. Every offset the main bars produce is pushed to each of the
 * inner scroll viewers.
 */
using DordaVio.Toolbox.Displays.Metrics.Converters;
using DordaVio.Toolbox.Displays.Utility;
using DordaVio.Toolbox.Displays.ViewModels;
using DordaVio.Toolbox.Metrics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

// Suppress for code duplicated between the horizonatal and vertical controls
// This could only be easily removed by using inheritance.
#pragma warning disable  CA1062

namespace DordaVio.Toolbox.Displays.Metrics.Controls
{
    /// <summary>
    /// OnApplyTemplate fetches each of these parts by name with a direct cast, so a part of the
    /// wrong type throws InvalidCastException, while a missing part yields null.
    /// </summary>
    [TemplatePart(Name = PART_VerticalScrollViewer, Type = typeof(ScrollViewer))]
    [TemplatePart(Name = PART_SegmentNamesColumn, Type = typeof(ColumnDefinition))]
    [TemplatePart(Name = PART_SegmentTextBorder, Type = typeof(Border))]
    [TemplatePart(Name = PART_MinimumValuesGrid, Type = typeof(Grid))]
    [TemplatePart(Name = PART_MaximumValuesGrid, Type = typeof(Grid))]
    [TemplatePart(Name = PART_AverageValuesGrid, Type = typeof(Grid))]
    [TemplatePart(Name = PART_MeanValuesGrid, Type = typeof(Grid))]
    [TemplatePart(Name = PART_TotalValuesGrid, Type = typeof(Grid))]
    [TemplatePart(Name = PART_MainHorizontalScrollBar, Type = typeof(ScrollBar))]
    public class SegmentsMetricsVerticalControl : SegmentsMetricsControlBase
    {
        /// <summary>
        /// Read-only dependency property; only code holding the key can set it, which happens once
        /// in the constructor. UpdateStatistics fills it with one string list per segment view
        /// model.
        /// </summary>
        public static readonly DependencyPropertyKey MinimumValuesPropertyKey
            = DependencyProperty.RegisterReadOnly("MinimumValues",
                typeof(ObservableCollection<IEnumerable<string>>), typeof(SegmentsMetricsVerticalControl),
                new PropertyMetadata());

        /// <summary>
        /// Public identifier used for reading and binding; writes must go through
        /// MinimumValuesPropertyKey.
        /// </summary>
        public static readonly DependencyProperty MinimumValuesProperty = MinimumValuesPropertyKey.DependencyProperty;

        public static readonly DependencyPropertyKey MaximumValuesPropertyKey
            = DependencyProperty.RegisterReadOnly("MaximumValues",
                typeof(ObservableCollection<IEnumerable<string>>), typeof(SegmentsMetricsVerticalControl),
                new PropertyMetadata());

        public static readonly DependencyProperty MaximumValuesProperty = MaximumValuesPropertyKey.DependencyProperty;

        public static readonly DependencyPropertyKey AverageValuesPropertyKey
            = DependencyProperty.RegisterReadOnly("AverageValues",
                typeof(ObservableCollection<IEnumerable<string>>), typeof(SegmentsMetricsVerticalControl),
                new PropertyMetadata());

        public static readonly DependencyProperty AverageValuesProperty = AverageValuesPropertyKey.DependencyProperty;

        public static readonly DependencyPropertyKey MeanValuesPropertyKey
            = DependencyProperty.RegisterReadOnly("MeanValues",
                typeof(ObservableCollection<IEnumerable<string>>), typeof(SegmentsMetricsVerticalControl),
                new PropertyMetadata());

        public static readonly DependencyProperty MeanValuesProperty = MeanValuesPropertyKey.DependencyProperty;

        public static readonly DependencyPropertyKey TotalValuesPropertyKey
            = DependencyProperty.RegisterReadOnly("TotalValues",
                typeof(ObservableCollection<IEnumerable<string>>), typeof(SegmentsMetricsVerticalControl),
                new PropertyMetadata());

        public static readonly DependencyProperty TotalValuesProperty = TotalValuesPropertyKey.DependencyProperty;

        /// <summary>
        /// NaN is the "no explicit width" state; UpdateValueAreaWidth assigns NaN whenever all the
        /// data fits in TopLevelBorder.
        /// </summary>
        public static readonly DependencyProperty ValueAreaWidthProperty =
            DependencyProperty.Register("ValueAreaWidth",
                typeof(double), typeof(SegmentsMetricsVerticalControl),
                new FrameworkPropertyMetadata(double.NaN));

        /// <summary>
        /// No default value is given, so it starts at the double default of 0. Every change runs
        /// OnValueCellWidthChanged, which republishes the value as a resource and resizes all the
        /// GridView columns.
        /// </summary>
        public static readonly DependencyProperty ValueCellWidthProperty =
            DependencyProperty.Register("ValueCellWidth",
                typeof(double), typeof(SegmentsMetricsVerticalControl),
                new FrameworkPropertyMetadata(OnValueCellWidthChanged));

        /// <summary>
        /// Its ActualWidth is part of the full-width sum in UpdateValueAreaWidth.
        /// </summary>
        private ColumnDefinition m_segmentNamesColumn;
        private Border m_segmentTextBorder;
        private Grid m_minimumValuesGrid;
        private Grid m_maximumValuesGrid;
        private Grid m_averageValuesGrid;
        private Grid m_meanValuesGrid;
        private Grid m_totalValuesGrid;
        private ScrollViewer m_verticalScrollViewer;
        /// <summary>
        /// The scroll bar inside the vertical scroll viewer's own template. Its ViewportSize,
        /// Minimum and Maximum are copied onto MainVerticalScrollBar.
        /// </summary>
        private ScrollBar m_verticalScrollViewerScrollBar;
        /// <summary>
        /// Single visible horizontal bar; its value becomes the horizontal offset of every scroll
        /// viewer in SetScrollViewersHorizontalOffset.
        /// </summary>
        private ScrollBar m_mainHorizontalScrollBar;
        /// <summary>
        /// Width of the widest realised metric-name item, capped at
        /// DynamicMaxDisplayNameTextBlockWidth + 16. It is NaN when nothing measured wider than
        /// zero.
        /// </summary>
        private double m_nameRowCellWidth;

        /// <summary>
        /// Lower bound for a value cell, in device-independent units. It is also the temporary
        /// width set before measuring.
        /// </summary>
        private const double s_minValueCellWidth = 55;
        private const string PART_SegmentNamesColumn = "PART_SegmentNamesColumn";
        private const string PART_SegmentTextBorder = "PART_SegmentTextBorder";
        private const string PART_VerticalScrollViewer = "PART_VerticalScrollViewer";
        private const string PART_MinimumValuesGrid = "PART_MinimumValuesGrid";
        private const string PART_MaximumValuesGrid = "PART_MaximumValuesGrid";
        private const string PART_AverageValuesGrid = "PART_AverageValuesGrid";
        private const string PART_MeanValuesGrid = "PART_MeanValuesGrid";
        private const string PART_TotalValuesGrid = "PART_TotalValuesGrid";
        private const string PART_MainHorizontalScrollBar = "PART_MainHorizontalScrollBar";

        static SegmentsMetricsVerticalControl()
        {
            // Makes the default style lookup use this type, so the theme style for this control
            // supplies the template with the parts above.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SegmentsMetricsVerticalControl),
                new FrameworkPropertyMetadata(typeof(SegmentsMetricsVerticalControl)));
        }

        public SegmentsMetricsVerticalControl()
        {
            // initialise the value collections so xaml element binding works
            MinimumValues = new ObservableCollection<IEnumerable<string>>();
            // Each collection is created here and never replaced; UpdateStatistics only clears and
            // refills it, so bindings made against the instance stay valid.
            MaximumValues = new ObservableCollection<IEnumerable<string>>();
            AverageValues = new ObservableCollection<IEnumerable<string>>();
            MeanValues = new ObservableCollection<IEnumerable<string>>();
            TotalValues = new ObservableCollection<IEnumerable<string>>();
        }

        public ObservableCollection<IEnumerable<string>> MinimumValues
        {
            get => GetValue(MinimumValuesProperty) as ObservableCollection<IEnumerable<string>>;
            private set => SetValue(MinimumValuesPropertyKey, value);
        }

        public ObservableCollection<IEnumerable<string>> MaximumValues
        {
            get => GetValue(MaximumValuesProperty) as ObservableCollection<IEnumerable<string>>;
            private set => SetValue(MaximumValuesPropertyKey, value);
        }

        public ObservableCollection<IEnumerable<string>> AverageValues
        {
            get => GetValue(AverageValuesProperty) as ObservableCollection<IEnumerable<string>>;
            private set => SetValue(AverageValuesPropertyKey, value);
        }

        public ObservableCollection<IEnumerable<string>> MeanValues
        {
            get => GetValue(MeanValuesProperty) as ObservableCollection<IEnumerable<string>>;
            private set => SetValue(MeanValuesPropertyKey, value);
        }

        public ObservableCollection<IEnumerable<string>> TotalValues
        {
            get => GetValue(TotalValuesProperty) as ObservableCollection<IEnumerable<string>>;
            private set => SetValue(TotalValuesPropertyKey, value);
        }

        public double ValueAreaWidth
        {
            get => (double)GetValue(ValueAreaWidthProperty);
            set => SetValue(ValueAreaWidthProperty, value);
        }

        public double ValueCellWidth
        {
            get => (double)GetValue(ValueCellWidthProperty);
            set => SetValue(ValueCellWidthProperty, value);
        }

        private static void OnValueCellWidthChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Static change callback; it forwards to the instance method on the control whose
            // value changed.
            var container = (SegmentsMetricsVerticalControl)d;
            container.OnValueCellWidthChanged();
        }

        private void OnValueCellWidthChanged()
        {
            // Publishes the width under the key "ValueCellWidth" in this control's resources, then
            // pushes the same value onto every GridView column.
            Resources["ValueCellWidth"] = ValueCellWidth;
            UpdateColumnWidths();
        }

        public double DynamicMaxDisplayNameTextBlockWidth
        {
            get
            {
                // Task may be null; the lifted comparison is then false and the plain maximum is
                // returned. Example with MaxDisplayNameTextBlockWidth 200: three selections give 3
                // × 100 = 300, two give 200, and zero or one give 200.
                if (Task?.DataSelections.Count > 1)
                {
                    return Task.DataSelections.Count * (0.5 * MaxDisplayNameTextBlockWidth);
                }

                return MaxDisplayNameTextBlockWidth;
            }
        }

        protected override bool IsHorizontal => false;

        /// <summary>
        /// DynamicMaxDisplayNameTextBlockWidth has no stored value, so a change notification is
        /// raised here for bindings to re-read it after the font properties change.
        /// </summary>
        protected override void OnFontPropertiesChanged()
        {
            base.OnFontPropertiesChanged();

            OnPropertyChanged(nameof(DynamicMaxDisplayNameTextBlockWidth));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (TopLevelBorder != null)
            {
                // Any resize of the outer border can change how much value area fits, so it is
                // routed to the ColumnsOrRows dirty flag.
                TopLevelBorder.SizeChanged += TopLevelBorder_SizeChanged;
            }

            if (MetricNamesScrollViewer != null)
            {
                // We need to apply the template so that ScrollViewer.ScrollOwner gets set (which allows scrolling with
                // the ScrollBar to work).
                MetricNamesScrollViewer.ApplyTemplate();
                // Scrolling the names viewer must be mirrored on the main horizontal bar, which
                // that viewer does not show itself.
                MetricNamesScrollViewer.ScrollChanged += MetricNamesScrollViewer_ScrollChanged;
            }

            m_segmentNamesColumn = (ColumnDefinition)GetTemplateChild(PART_SegmentNamesColumn);
            m_segmentTextBorder = (Border)GetTemplateChild(PART_SegmentTextBorder);
            if (m_segmentTextBorder != null)
            {
                m_segmentTextBorder.SizeChanged += m_segmentTextBorder_SizeChanged;
            }

            m_minimumValuesGrid = (Grid)GetTemplateChild(PART_MinimumValuesGrid);
            if (m_minimumValuesGrid != null)
            {
                // All five statistic grids share HandlePreviewMouseDown, so a mouse-down on any
                // statistic row is treated the same way.
                m_minimumValuesGrid.PreviewMouseDown += m_minimumValuesGrid_PreviewMouseDown;
            }

            m_maximumValuesGrid = (Grid)GetTemplateChild(PART_MaximumValuesGrid);
            if (m_maximumValuesGrid != null)
            {
                m_maximumValuesGrid.PreviewMouseDown += m_maximumValuesGrid_PreviewMouseDown;
            }

            m_averageValuesGrid = (Grid)GetTemplateChild(PART_AverageValuesGrid);
            if (m_averageValuesGrid != null)
            {
                m_averageValuesGrid.PreviewMouseDown += m_averageValuesGrid_PreviewMouseDown;
            }

            m_meanValuesGrid = (Grid)GetTemplateChild(PART_MeanValuesGrid);
            if (m_meanValuesGrid != null)
            {
                m_meanValuesGrid.PreviewMouseDown += m_meanValuesGrid_PreviewMouseDown;
            }

            m_totalValuesGrid = (Grid)GetTemplateChild(PART_TotalValuesGrid);
            if (m_totalValuesGrid != null)
            {
                m_totalValuesGrid.PreviewMouseDown += m_totalValuesGrid_PreviewMouseDown;
            }

            m_verticalScrollViewer = (ScrollViewer)GetTemplateChild(PART_VerticalScrollViewer);
            if (m_verticalScrollViewer != null)
            {
                // We need to apply the template so that ScrollViewer.ScrollOwner gets set (which allows scrolling with
                // the ScrollBar to work).
                m_verticalScrollViewer.ApplyTemplate();
                // The wheel is intercepted here and re-raised on MainVerticalScrollBar; see
                // m_verticalScrollViewer_PreviewMouseWheel.
                m_verticalScrollViewer.PreviewMouseWheel += m_verticalScrollViewer_PreviewMouseWheel;
                m_verticalScrollViewer.ScrollChanged += m_verticalScrollViewer_ScrollChanged;
                m_verticalScrollViewer.SizeChanged += m_verticalScrollViewer_SizeChanged;

                // Find the ScrollViewer's ScrollBar (which is a named part in the template).
                m_verticalScrollViewerScrollBar =
                    (ScrollBar)m_verticalScrollViewer.Template.FindName("PART_VerticalScrollBar",
                        m_verticalScrollViewer);
            }

            m_mainHorizontalScrollBar = (ScrollBar)GetTemplateChild(PART_MainHorizontalScrollBar);
            if (m_mainHorizontalScrollBar != null)
            {
                // Scroll covers user dragging and ValueChanged covers programmatic changes; both
                // push the same value to the scroll viewers.
                m_mainHorizontalScrollBar.Scroll += m_mainHorizontalScrollBar_Scroll;
                m_mainHorizontalScrollBar.ValueChanged += m_mainHorizontalScrollBar_ValueChanged;
            }
        }

        private void TopLevelBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Ignored while IsUpdating is true; otherwise any size change at all requests a
            // ColumnsOrRows rebuild.
            if (!IsUpdating)
            {
                SetDirty(DirtyFlags.ColumnsOrRows);
            }
        }

        /// <summary>
        /// Derives the value cell width from the rendered metric-name items. The width is first set
        /// to the 55 minimum and layout is forced so the items are measured at that size. The
        /// widest realised item is then capped and divided across Items.Count, with the 55 floor
        /// applied. Example: widest item 300 and DynamicMaxDisplayNameTextBlockWidth 200 cap the
        /// width at 216; with 3 cards that gives 72, but with 5 cards it gives 43.2, which is
        /// raised to 55.
        /// </summary>
        private void UpdateValueCellWidth()
        {
            // this is to measure the widths of the value items being displayed
            ValueCellWidth = s_minValueCellWidth;

            // force an update
            UpdateLayout();

            // grab real value cell wdth
            double maxNameRowCellWidth = 0;
            var itemCount = MetricNamesListView.Items.Count;
            for (var i = 0; i < itemCount; i++)
            {
                // ContainerFromIndex returns null for items without a generated container, so only
                // realised items count toward the maximum.
                if (MetricNamesListView.ItemContainerGenerator.ContainerFromIndex(i) is ListViewItem item)
                {
                    maxNameRowCellWidth = Math.Max(maxNameRowCellWidth, item.ActualWidth);
                }
            }

            if (maxNameRowCellWidth > DynamicMaxDisplayNameTextBlockWidth + 16)
            {
                // Limit (approximately) to the maximum TextBlock width, excluding padding
                m_nameRowCellWidth = DynamicMaxDisplayNameTextBlockWidth + 16;
            }
            else
            {
                // Zero means no item had a measurable width; NaN marks that case so the cell width
                // below also becomes NaN.
                m_nameRowCellWidth = maxNameRowCellWidth == 0 ? double.NaN : maxNameRowCellWidth;
            }

            var numberOfCards = Items.Count;

            // if we have no cards of space then dont set the width necessarily
            var realValueCellWIdth = double.IsNaN(m_nameRowCellWidth) || numberOfCards == 0
                ? double.NaN
                : m_nameRowCellWidth / numberOfCards;

            if (!double.IsNaN(realValueCellWIdth))
            {
                // The floor is applied only to real numbers, so a NaN width passes through
                // unchanged.
                realValueCellWIdth = Math.Max(realValueCellWIdth, s_minValueCellWidth);
            }

            // Apply the new ValueCellWidth value, if it has changed.
            if (double.IsNaN(realValueCellWIdth) || double.IsNaN(ValueCellWidth)
                || Math.Abs(ValueCellWidth - realValueCellWIdth) > 1)
            {
                ValueCellWidth = realValueCellWIdth;
            }

            // Must run after m_nameRowCellWidth is set above, because the full-width calculation
            // multiplies by it.
            UpdateValueAreaWidth();
        }

        private void MetricNamesScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Update the horizontal bar when the horizontal viewer scrolls, because the horizontal viewer
            // doesn't have one.
            UpdateHorizontalScrollBarProperties();
        }

        private void m_minimumValuesGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        private void m_maximumValuesGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        private void m_averageValuesGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        private void m_meanValuesGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        private void m_totalValuesGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        /// <summary>
        /// Reacts only to a real resize: width or height changing by at least one unit, or either
        /// size being NaN. Sub-unit jitter therefore does not request another rebuild.
        /// </summary>
        private void m_verticalScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!IsUpdating
                && (double.IsNaN(e.PreviousSize.Width) || double.IsNaN(e.NewSize.Width)
                                                       || Math.Abs(e.PreviousSize.Width - e.NewSize.Width) >= 1.0
                                                       || double.IsNaN(e.PreviousSize.Height)
                                                       || double.IsNaN(e.NewSize.Height)
                                                       || Math.Abs(e.PreviousSize.Height - e.NewSize.Height) >= 1.0))
            {
                SetDirty(DirtyFlags.ColumnsOrRows);
            }
        }

        private void m_verticalScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Each scroll of the inner vertical viewer re-syncs the main vertical bar's range and
            // visibility.
            UpdateVerticalScrollBarProperties();
        }

        private void m_segmentTextBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!IsUpdating
                && (double.IsNaN(e.PreviousSize.Width) || double.IsNaN(e.NewSize.Width)
                                                       || Math.Abs(e.PreviousSize.Width - e.NewSize.Width) >= 1.0
                                                       || double.IsNaN(e.PreviousSize.Height)
                                                       || double.IsNaN(e.NewSize.Height)
                                                       || Math.Abs(e.PreviousSize.Height - e.NewSize.Height) >= 1.0))
            {
                SetDirty(DirtyFlags.ColumnsOrRows);
            }
        }

        /// <summary>
        /// Decides whether the metric-names list gets an explicit width. Full width is the names
        /// column, plus one name-cell width per list item, plus the vertical bar. Example: 150 + 72
        /// × 10 + 17 = 887; a 600-wide border gives 600 − 150 − 17 = 433, while a 900-wide border
        /// leaves NaN (auto). If m_nameRowCellWidth is NaN, the sum is NaN, the comparison is false
        /// and the area stays NaN.
        /// </summary>
        private void UpdateValueAreaWidth()
        {
            UpdateLayout();

            // Determine the full width required to show all the data.
            var fullWidthRequired = m_segmentNamesColumn.ActualWidth
                                    + (m_nameRowCellWidth * MetricNamesListView.Items.Count)
                                    + MainVerticalScrollBar.ActualWidth;
            // If the desired full width is larger than the top-level control, then we need to figure out how wide the
            // value area should be, if it is to fit within the available space.
            var valueAreaWidth = double.NaN;
            if (TopLevelBorder.ActualWidth < fullWidthRequired)
            {
                valueAreaWidth = TopLevelBorder.ActualWidth
                                 - m_segmentNamesColumn.ActualWidth
                                 - MainVerticalScrollBar.ActualWidth;
                // A border narrower than the names column plus the scroll bar would give a
                // negative width, so it is clamped to zero.
                if (valueAreaWidth < 0)
                {
                    valueAreaWidth = 0;
                }
            }

            // NaN never equals NaN, so a NaN on either side forces the assignment. Otherwise the
            // update happens only when the list width has drifted from ValueAreaWidth or the new
            // value differs by more than one unit.
            if (MetricNamesListView.Width != ValueAreaWidth
                || double.IsNaN(ValueAreaWidth) || double.IsNaN(valueAreaWidth)
                || Math.Abs(ValueAreaWidth - valueAreaWidth) > 1)
            {
                MetricNamesListView.Width = valueAreaWidth;
                ValueAreaWidth = valueAreaWidth;
            }

            // A new list width changes the horizontal extent or viewport, so the main horizontal
            // bar is re-synced.
            UpdateHorizontalScrollBarProperties();
        }

        /// <summary>
        /// Copies the range of MetricNamesScrollBar onto the main horizontal bar. The bar is shown
        /// only when the content is wider than the viewport. Hidden keeps its layout space, and
        /// when hidden every viewer is scrolled back to offset 0 so no content stays scrolled out
        /// of reach.
        /// </summary>
        private void UpdateHorizontalScrollBarProperties()
        {
            if ((MetricNamesScrollViewer != null)
                && (m_mainHorizontalScrollBar != null))
            {
                m_mainHorizontalScrollBar.ViewportSize = MetricNamesScrollBar.ViewportSize;
                m_mainHorizontalScrollBar.Minimum = MetricNamesScrollBar.Minimum;
                m_mainHorizontalScrollBar.Maximum = MetricNamesScrollBar.Maximum;
                var visibility = MetricNamesScrollViewer.ExtentWidth > MetricNamesScrollViewer.ViewportWidth
                    ? Visibility.Visible
                    : Visibility.Hidden;
                m_mainHorizontalScrollBar.Visibility = visibility;
                if (visibility != Visibility.Visible)
                {
                    m_mainHorizontalScrollBar.Value = 0;
                    SetScrollViewersHorizontalOffset(m_mainHorizontalScrollBar.Value);
                }
            }
        }

        /// <summary>
        /// Vertical counterpart of UpdateHorizontalScrollBarProperties. It takes its range from the
        /// inner vertical viewer's template bar, shows the bar only when the content is taller than
        /// the viewport, and resets the offset to 0 when the bar is hidden.
        /// </summary>
        private void UpdateVerticalScrollBarProperties()
        {
            if ((m_verticalScrollViewer != null)
                && (MainVerticalScrollBar != null))
            {
                MainVerticalScrollBar.ViewportSize = m_verticalScrollViewerScrollBar.ViewportSize;
                MainVerticalScrollBar.Minimum = m_verticalScrollViewerScrollBar.Minimum;
                MainVerticalScrollBar.Maximum = m_verticalScrollViewerScrollBar.Maximum;
                var visibility = m_verticalScrollViewer.ExtentHeight > m_verticalScrollViewer.ViewportHeight
                    ? Visibility.Visible
                    : Visibility.Hidden;
                MainVerticalScrollBar.Visibility = visibility;
                if (visibility != Visibility.Visible)
                {
                    MainVerticalScrollBar.Value = 0;
                    SetScrollViewersVerticalOffset(MainVerticalScrollBar.Value);
                }
            }
        }

        private void m_mainHorizontalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            SetScrollViewersHorizontalOffset(m_mainHorizontalScrollBar.Value);
        }

        private void m_mainHorizontalScrollBar_ValueChanged(
            object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetScrollViewersHorizontalOffset(m_mainHorizontalScrollBar.Value);
        }

        /// <summary>
        /// Marks the original wheel event handled so the inner viewer does not scroll itself. It
        /// then raises a new PreviewMouseWheel with the same device, timestamp and delta on
        /// MainVerticalScrollBar, so wheel scrolling goes through the main bar like every other
        /// vertical scroll.
        /// </summary>
        private void m_verticalScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled && (MainVerticalScrollBar != null))
            {
                e.Handled = true;
                RoutedEventArgs args = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = PreviewMouseWheelEvent,
                    Source = sender
                };
                MainVerticalScrollBar.RaiseEvent(args);
            }
        }

        /// <summary>
        /// One offset is applied to the names list, the values list and the five statistic viewers
        /// so their columns stay aligned. A viewer that is absent is skipped by the
        /// null-conditional call.
        /// </summary>
        private void SetScrollViewersHorizontalOffset(double offset)
        {
            MetricNamesScrollViewer?.ScrollToHorizontalOffset(offset);
            ValuesListScrollViewer?.ScrollToHorizontalOffset(offset);

            MinimumValuesScrollViewer?.ScrollToHorizontalOffset(offset);
            MaximumValuesScrollViewer?.ScrollToHorizontalOffset(offset);
            AverageValuesScrollViewer?.ScrollToHorizontalOffset(offset);
            MeanValuesScrollViewer?.ScrollToHorizontalOffset(offset);
            TotalValuesScrollViewer?.ScrollToHorizontalOffset(offset);
        }

        protected override void SetScrollViewersVerticalOffset(double offset)
        {
            // Only the single vertical viewer scrolls vertically; the statistic rows are not moved
            // by vertical offsets.
            m_verticalScrollViewer?.ScrollToVerticalOffset(offset);
        }

        protected override void UpdateStatisticsVisibility()
        {
            // With no MetricTable every statistic row is hidden. Otherwise each row follows its
            // Show flag, and a lambda assigns the matching ...Visible property that
            // UpdateStatistics later reads.
            var metrics = MetricTable;
            var metricsHasValue = metrics != null;

            m_minimumValuesGrid.SetIsVisible(metricsHasValue && metrics.ShowMinimum,
                                             b => MinimumValuesVisible = b);
            m_maximumValuesGrid.SetIsVisible(metricsHasValue && metrics.ShowMaximum,
                                             b => MaximumValuesVisible = b);
            m_averageValuesGrid.SetIsVisible(metricsHasValue && metrics.ShowAverage,
                                             b => AverageValuesVisible = b);
            m_meanValuesGrid.SetIsVisible(metricsHasValue && metrics.ShowMean,
                                          b => MeanValuesVisible = b);
            m_totalValuesGrid.SetIsVisible(metricsHasValue && metrics.ShowTotal,
                                           b => TotalValuesVisible = b);
        }

        protected override void OnDataSelectionsChanged()
        {
            base.OnDataSelectionsChanged();

            // Update dynamic displayname textblock width (chaneging data selection count)
            OnPropertyChanged(nameof(DynamicMaxDisplayNameTextBlockWidth));
        }

        protected override void UpdateColumnsOrRows()
        {
            // Update columns
            if (ValuesListView != null && ValuesGridView != null)
            {
                // Columns are always cleared first, so with no MetricTable, or with no data
                // selection that has regions, the GridView ends up with no columns.
                ValuesGridView.Columns.Clear();
                var metrics = MetricTable;
                if (metrics != null)
                {
                    var hasTimeRegions = false;
                    // Stops at the first data selection whose HaveRegions is true. The flag is
                    // therefore true when any item has regions, and false for an empty list.
                    foreach (var item in metrics.DataSelectionItems)
                    {
                        hasTimeRegions = item.HaveRegions;
                        if (hasTimeRegions)
                        {
                            break;
                        }
                    }

                    if (hasTimeRegions)
                    {
                        var dataSelectionIndex = 0;
                        foreach (var item in metrics.DataSelectionItems)
                        {
                            // The index tells the template's converters which data selection's
                            // values this column shows; columns are added in DataSelectionItems
                            // order.
                            GridViewColumn col = new GridViewColumn { CellTemplate = CreateCellTemplate(dataSelectionIndex) };
                            ValuesGridView.Columns.Add(col);
                            dataSelectionIndex++;
                        }
                    }
                }
            }

            // New column widths are applied from ValueCellWidth's change callback, and the names
            // list has to be laid out before its items can be measured, so this runs after the
            // columns are rebuilt. The vertical range is then re-synced.
            UpdateValueCellWidth();
            UpdateVerticalScrollBarProperties();
        }

        protected override void UpdateStatistics()
        {
            // Each statistic reads its own visibility flag and selects its own value from every
            // metric view model.
            UpdateStatistics(MinimumValues, MinimumValuesVisible,
                             viewModel => viewModel.MinimumValue);
            UpdateStatistics(MaximumValues, MaximumValuesVisible,
                             viewModel => viewModel.MaximumValue);
            UpdateStatistics(AverageValues, AverageValuesVisible,
                             viewModel => viewModel.AverageValue);
            UpdateStatistics(MeanValues, MeanValuesVisible,
                             viewModel => viewModel.MeanValue);
            UpdateStatistics(TotalValues, TotalValuesVisible,
                             viewModel => viewModel.TotalValue);
        }

        /// <summary>
        /// Clears the collection and, only when visible, adds one list per segment view model,
        /// holding one string per metric view model in order. ToList copies the strings at this
        /// moment. A hidden statistic is left empty. The foreach casts each entry of ViewModels to
        /// SegmentsMetricViewModel, so any other type there throws InvalidCastException.
        /// </summary>
        private void UpdateStatistics(ObservableCollection<IEnumerable<string>> collection, bool visible,
            Func<TimeRegionsMetricViewModel, string> getValue)
        {
            collection.Clear();

            if (visible)
            {
                foreach (SegmentsMetricViewModel viewModel in ViewModels)
                {
                    collection.Add(viewModel.MetricViewModels.Select(getValue).ToList());
                }
            }
        }

        protected override void UpdateColumnWidths()
        {
            if (ValuesGridView != null)
            {
                foreach (var item in ValuesGridView.Columns)
                {
                    // Every column gets the same width, including NaN when no cell width could be
                    // measured.
                    item.Width = ValueCellWidth;
                }
            }
        }

        /// <summary>
        /// Builds the cell template for one data-selection column: a StackPanel holding one
        /// bordered TextBlock per time region. Each TextBlock binds the row's MetricViewModels
        /// through converters indexed by (dataSelectionIndex, region index). The TextBlock count is
        /// fixed at TimeRegions.Count when the template is built. With no view models the panel is
        /// empty.
        /// </summary>
        private DataTemplate CreateCellTemplate(int dataSelectionIndex)
        {
            FrameworkElementFactory root = new FrameworkElementFactory(typeof(StackPanel));
            // The transparent background gives the panel a non-null brush, so the whole cell area,
            // not just the text, takes mouse hits.
            root.SetValue(Panel.BackgroundProperty, Brushes.Transparent);

            if (ViewModels.Any())
            {
                var timeRegionCount = TimeRegions.Count;
                for (var timeRegionsMetricIndex = 0; timeRegionsMetricIndex < timeRegionCount; timeRegionsMetricIndex++)
                {
                    Binding binding = new Binding(nameof(SegmentsMetricViewModel.MetricViewModels))
                    {
                        Mode = BindingMode.OneWay,
                        Converter = new MetricViewModelValueConverter(dataSelectionIndex, timeRegionsMetricIndex)
                    };
                    // Same source and indices as the text binding; its converter supplies the
                    // colour, which is applied through the style made by CreateTextBlockStyle.
                    Binding colourBinding = new Binding(nameof(SegmentsMetricViewModel.MetricViewModels))
                    {
                        Mode = BindingMode.OneWay,
                        Converter = new MetricViewModelColourConverter(dataSelectionIndex, timeRegionsMetricIndex),
                    };
                    FrameworkElementFactory child = new FrameworkElementFactory(typeof(TextBlock));
                    child.SetValue(FrameworkElement.StyleProperty, CreateTextBlockStyle(colourBinding));
                    child.SetValue(FrameworkElement.MarginProperty, new Thickness(3, 0, 3, 0));
                    child.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Right);
                    child.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                    child.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                    child.SetBinding(TextBlock.TextProperty, binding);

                    // The right and bottom border edges of each cell form the grid lines.
                    // GridBrush and RowHeight are bound with this control as Source rather than
                    // the row's data context, so every cell uses the control's shared brush and
                    // row height and lines up with the other rows.
                    FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Border));
                    grid.SetValue(Border.BorderBrushProperty,
                        new Binding(nameof(SegmentsMetricsControlBase.GridBrush)) { Source = this });
                    grid.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 1, 1));
                    grid.SetValue(FrameworkElement.HeightProperty,
                        new Binding(nameof(SegmentsMetricsControlBase.RowHeight)) { Source = this });
                    grid.AppendChild(child);

                    root.AppendChild(grid);
                }
            }

            DataTemplate dataTemplate = new DataTemplate { VisualTree = root };

            return dataTemplate;
        }
    }
}
