/*
 * A WPF templated control shows per-time-region metric values in a vertical layout, with optional
 * statistic grids for minimum, maximum, average, mean and total. When the template is applied, it
 * fetches those five grids, raises HeaderGridWidthChanged whenever the header grid's width
 * changes, and climbs the visual tree to find an enclosing DataSelectionsMetricsVerticalControl.
 * It then registers itself in that ancestor's TimeRegionsMetricsControls collection. Unloading
 * removes it from that collection and arms a one-shot Loaded handler that adds it back. An
 * externally supplied ScrollBar keeps the horizontal offset of all six scroll viewers in step, and
 * auto-scroll requests are passed to the ancestor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DordaVio.Toolbox.Displays.Utility;
using DordaVio.Toolbox.Metrics;

namespace DordaVio.Toolbox.Displays.Metrics.Controls
{
    /// <summary>
    /// OnApplyTemplate casts each named lookup to Grid, so a missing part leaves its field null,
    /// while a part of another type makes the cast throw.
    /// </summary>
    [TemplatePart(Name = PART_MinimumValuesGrid, Type = typeof(Grid))]
    [TemplatePart(Name = PART_MaximumValuesGrid, Type = typeof(Grid))]
    [TemplatePart(Name = PART_AverageValuesGrid, Type = typeof(Grid))]
    [TemplatePart(Name = PART_MeanValuesGrid, Type = typeof(Grid))]
    [TemplatePart(Name = PART_TotalValuesGrid, Type = typeof(Grid))]
    public class TimeRegionsMetricsVerticalControl : TimeRegionsMetricsControlBase
    {
        #region Dependency Properties

        #region Horizontal Scroll Bar

        public static readonly DependencyProperty HorizontalScrollBarProperty = DependencyProperty.Register(
            nameof(HorizontalScrollBar),
            typeof(ScrollBar),
            typeof(TimeRegionsMetricsVerticalControl),
            new FrameworkPropertyMetadata(OnHorizontalScrollBarChanged));

        public ScrollBar HorizontalScrollBar
        {
            get { return (ScrollBar)GetValue(HorizontalScrollBarProperty); }
            set { SetValue(HorizontalScrollBarProperty, value); }
        }

        private static void OnHorizontalScrollBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (TimeRegionsMetricsVerticalControl)d;
            control.OnHorizontalScrollBarChanged((ScrollBar)e.OldValue, (ScrollBar)e.NewValue);
        }

        /// <summary>
        /// The old bar is unsubscribed before the new one is hooked up, so a replaced bar no longer
        /// moves this control's viewers. Assigning null simply detaches the current bar.
        /// </summary>
        private void OnHorizontalScrollBarChanged(ScrollBar oldValue, ScrollBar newValue)
        {
            if (oldValue != null)
            {
                oldValue.Scroll -= HorizontalScrollBar_Scroll;
                oldValue.ValueChanged -= HorizontalScrollBar_ValueChanged;
            }
            if (newValue != null)
            {
                newValue.Scroll += HorizontalScrollBar_Scroll;
                newValue.ValueChanged += HorizontalScrollBar_ValueChanged;
            }
        }

        #endregion

        #region Value Area Width

        /// <summary>
        /// No change callback is registered, so nothing in this class reacts when the width
        /// changes; only the template or bindings can make use of it.
        /// </summary>
        public static readonly DependencyProperty ValueAreaWidthProperty = DependencyProperty.Register(
            nameof(ValueAreaWidth),
            typeof(double),
            typeof(TimeRegionsMetricsVerticalControl),
            new FrameworkPropertyMetadata());

        public double ValueAreaWidth
        {
            get { return (double)GetValue(ValueAreaWidthProperty); }
            set { SetValue(ValueAreaWidthProperty, value); }
        }

        #endregion

        #region Use Double Row Height

        public static readonly DependencyProperty UseDoubleRowHeightProperty = DependencyProperty.Register(
            nameof(UseDoubleRowHeight),
            typeof(bool),
            typeof(TimeRegionsMetricsVerticalControl),
            new FrameworkPropertyMetadata(false));

        public bool UseDoubleRowHeight
        {
            get { return (bool)GetValue(UseDoubleRowHeightProperty); }
            set { SetValue(UseDoubleRowHeightProperty, value); }
        }

        #endregion

        #endregion

        #region Internal Member Variables

        private Grid m_minimumValuesGrid;
        private Grid m_maximumValuesGrid;
        private Grid m_averageValuesGrid;
        private Grid m_meanValuesGrid;
        private Grid m_totalValuesGrid;

        /// <summary>
        /// This field is set by the ancestor walk in OnApplyTemplate. When the control has no
        /// DataSelectionsMetricsVerticalControl above it, the field stays null, and registration
        /// and auto-scrolling are skipped.
        /// </summary>
        private DataSelectionsMetricsVerticalControl m_parentDataSelectionsMetricsControl;

        #endregion

        #region Template Parts

        private const string PART_MinimumValuesGrid = @"PART_MinimumValuesGrid";
        private const string PART_MaximumValuesGrid = @"PART_MaximumValuesGrid";
        private const string PART_AverageValuesGrid = @"PART_AverageValuesGrid";
        private const string PART_MeanValuesGrid = @"PART_MeanValuesGrid";
        private const string PART_TotalValuesGrid = @"PART_TotalValuesGrid";

        #endregion

        #region Constructor

        static TimeRegionsMetricsVerticalControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeRegionsMetricsVerticalControl), new FrameworkPropertyMetadata(typeof(TimeRegionsMetricsVerticalControl)));
        }

        #endregion

        #region Properties

        /// <summary>
        /// The value is ActualWidth, so it is zero until layout has run; callers should listen to
        /// HeaderGridWidthChanged to pick up later values.
        /// </summary>
        public double HeaderGridWidth
        {
            get { return HeaderGrid.ActualWidth; }
        }

        public event EventHandler HeaderGridWidthChanged;

        #endregion

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_minimumValuesGrid = (Grid)GetTemplateChild(PART_MinimumValuesGrid);
            m_maximumValuesGrid = (Grid)GetTemplateChild(PART_MaximumValuesGrid);
            m_averageValuesGrid = (Grid)GetTemplateChild(PART_AverageValuesGrid);
            m_meanValuesGrid = (Grid)GetTemplateChild(PART_MeanValuesGrid);
            m_totalValuesGrid = (Grid)GetTemplateChild(PART_TotalValuesGrid);

            if (HeaderGrid != null)
            {
                HeaderGrid.SizeChanged += HeaderGrid_SizeChanged;
            }

            // The walk starts at this control itself and climbs with VisualTreeHelper.GetParent
            // until it reaches the wanted type or the root returns null. Casting null gives null
            // rather than throwing.
            DependencyObject parent = this;
            while (parent != null && !(parent is DataSelectionsMetricsVerticalControl))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            m_parentDataSelectionsMetricsControl = (DataSelectionsMetricsVerticalControl)parent;

            if (m_parentDataSelectionsMetricsControl != null)
            {
                m_parentDataSelectionsMetricsControl.TimeRegionsMetricsControls.Add(this);
            }
        }

        private void HeaderGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only width changes raise the event; a resize that changes only the height is
            // ignored.
            if (e.WidthChanged)
            {
                HeaderGridWidthChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Removing the control keeps the ancestor's collection limited to loaded controls. The
        /// parent reference itself is kept for the re-add on the next load. Detaching before
        /// attaching the Loaded handler keeps it to a single subscription even if Unloaded fires
        /// repeatedly.
        /// </summary>
        protected override void TimeRegionsMetricsControlBase_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_parentDataSelectionsMetricsControl != null)
            {
                m_parentDataSelectionsMetricsControl.TimeRegionsMetricsControls.Remove(this);
            }
            Loaded -= TimeRegionsMetricsVerticalControl_Loaded;
            Loaded += TimeRegionsMetricsVerticalControl_Loaded;
            base.TimeRegionsMetricsControlBase_Unloaded(sender, e);
        }

        private void TimeRegionsMetricsVerticalControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler detaches itself first, so it runs once per unload. The initial
            // registration happens in OnApplyTemplate; this handler only covers reloads.
            Loaded -= TimeRegionsMetricsVerticalControl_Loaded;
            if (m_parentDataSelectionsMetricsControl != null)
            {
                m_parentDataSelectionsMetricsControl.TimeRegionsMetricsControls.Add(this);
            }
        }

        #endregion

        #region Event Handlers

        // Horizontal scroll bar events.

        private void HorizontalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // Both handlers read the bar's current Value instead of the event arguments. Scroll
            // covers user dragging and ValueChanged covers value changes made in code, so both
            // paths give the same offset.
            SetScrollViewersHorizontalOffset(HorizontalScrollBar.Value);
        }

        private void HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetScrollViewersHorizontalOffset(HorizontalScrollBar.Value);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Every viewer gets the same offset so the value rows and statistic rows stay
        /// column-aligned. The null-conditional calls skip any viewer the template does not supply.
        /// </summary>
        private void SetScrollViewersHorizontalOffset(double offset)
        {
            ValuesListScrollViewer?.ScrollToHorizontalOffset(offset);
            MinimumValuesScrollViewer?.ScrollToHorizontalOffset(offset);
            MaximumValuesScrollViewer?.ScrollToHorizontalOffset(offset);
            AverageValuesScrollViewer?.ScrollToHorizontalOffset(offset);
            MeanValuesScrollViewer?.ScrollToHorizontalOffset(offset);
            TotalValuesScrollViewer?.ScrollToHorizontalOffset(offset);
        }

        /// <summary>
        /// Only the visibility of the statistic grids is recomputed here. Each flag requires
        /// EnableStatistics and a non-null MetricTable; because &amp;&amp; short-circuits, the
        /// table's Show flags are never read when it is null. Each call also passes a setter for
        /// the matching Visible property.
        /// </summary>
        protected override void UpdateColumnsOrRows()
        {
            #region Resize Columns

            if (ValuesListView != null)
            {
                var table = MetricTable;
                // For example, with EnableStatistics true, ShowMinimum true and ShowTotal false,
                // the minimum grid is shown and the total grid is hidden. With EnableStatistics
                // false, all five grids are hidden regardless of the table.
                bool showStatistics = EnableStatistics && table != null;

                m_minimumValuesGrid.SetIsVisible(showStatistics && table.ShowMinimum, b => MinimumValuesVisible = b);
                m_maximumValuesGrid.SetIsVisible(showStatistics && table.ShowMaximum, b => MaximumValuesVisible = b);
                m_averageValuesGrid.SetIsVisible(showStatistics && table.ShowAverage, b => AverageValuesVisible = b);
                m_meanValuesGrid.SetIsVisible(showStatistics && table.ShowMean, b => MeanValuesVisible = b);
                m_totalValuesGrid.SetIsVisible(showStatistics && table.ShowTotal, b => TotalValuesVisible = b);
            }

            #endregion

            // UpdateLayout runs layout synchronously, so actual sizes reflect the new grid
            // visibility before this method returns.
            this.UpdateLayout();
        }

        /// <summary>
        /// Scrolling is delegated to the ancestor along with this control and the region index.
        /// Nothing happens when auto-scrolling is disabled or no ancestor was found.
        /// </summary>
        protected override void ScrollDisplayToTimeRegion(int timeRegionIndex)
        {
            if (EnableAutoScrolling)
            {
                m_parentDataSelectionsMetricsControl?.ScrollToTimeRegion(this, timeRegionIndex);
            }
        }

        #endregion
    }
}
