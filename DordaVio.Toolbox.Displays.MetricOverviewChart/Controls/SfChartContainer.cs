/*
 * Shows one chart per item of Source, each built from ChartTemplate, and stacks them as Grid rows
 * that overlap slightly so they read as a single plot sharing one x axis. Only the last chart
 * shows its primary axis; that axis becomes XAxis and its series named PART_OrderingSeries maps
 * between point indexes and x values. Trackball behaviours are kept in lists that run parallel to
 * the charts, and a mouse move in one chart is passed on to the others so every cursor stays on
 * the same index. Zooming is only allowed while UpdateZoomScale runs. Y-axis label widths are
 * matched across charts so the plot areas line up.
 */
using DordaVio;
using Syncfusion.UI.Xaml.Charts;
using Syncfusion.Windows.PropertyGrid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.Controls
{
    /// <summary>
    /// Collection changes on Source add, remove, move or rebuild charts, and the layout overrides
    /// replace the Grid's own row sizing with a custom vertical stack.
    /// </summary>
    public class SfChartContainer : Grid
    {
        #region Constants

        /// <summary>
        /// Pixels by which neighbouring charts overlap: arrange moves each next chart up by this
        /// amount, and measure adds it back once so the stack still fills the available height.
        /// </summary>
        private const double s_chartBorderOffset = 5;

        /// <summary>
        /// Axes with these two names are skipped when label events are hooked and when y-axis label
        /// extents are matched across charts.
        /// </summary>
        private const string PART_CategoryXAxis = "PART_CategoryXAxis";
        private const string PART_NumericalEmptyYAxis = "PART_NumericalEmptyYAxis";
        /// <summary>
        /// Name of the series in the bottom chart whose points turn an index into an x value and
        /// back.
        /// </summary>
        private const string PART_OrderingSeries = "PART_OrderingSeries";

        #endregion

        #region Source

        /// <summary>
        /// Each item of the assigned collection must itself be an IEnumerable; it becomes the
        /// Source of one chart. If the collection raises change notifications, the charts follow
        /// each add, remove, move, replace or reset.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source", typeof(IEnumerable), typeof(SfChartContainer),
            new PropertyMetadata(null, OnSourceChanged));

        public IEnumerable Source
        {
            get { return GetValue(SourceProperty) as IEnumerable; }
            set { SetValue(SourceProperty, value); }
        }

        #endregion Source

        #region ChartTemplate

        /// <summary>
        /// Template loaded once per Source item; its root must be a ToolboxSfChart, because the
        /// loaded content is cast to that type.
        /// </summary>
        public static readonly DependencyProperty ChartTemplateProperty =
            DependencyProperty.Register("ChartTemplate", typeof (DataTemplate), typeof (SfChartContainer),
                new PropertyMetadata(null, OnChartTemplateChanged));

        public DataTemplate ChartTemplate
        {
            get { return GetValue(ChartTemplateProperty) as DataTemplate; }
            set { SetValue(ChartTemplateProperty, value); }
        }

        private static void OnChartTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SfChartContainer) d).OnChartTemplateChanged();
        }

        /// <summary>
        /// Any template change throws away every existing chart and rebuilds all of them from the
        /// new template.
        /// </summary>
        private void OnChartTemplateChanged()
        {
            GenerateCharts();
        }

        #endregion ChartTemplate

        #region YAxisTitleDistance

        /// <summary>
        /// Extra spacing added to every matched y-axis label extent in Axis_LabelCreated; with no
        /// default given in the metadata it starts at 0.
        /// </summary>
        public static readonly DependencyProperty YAxisTitleDistanceProperty =
            DependencyProperty.Register("YAxisTitleDistance", typeof(int), typeof(SfChartContainer),
                                        new FrameworkPropertyMetadata());

        public int YAxisTitleDistance
        {
            get { return (int)GetValue(YAxisTitleDistanceProperty); }
            set { SetValue(YAxisTitleDistanceProperty, value); }
        }

        #endregion YAxisTitleDistance

        #region SelectedSeriesDataContext

        private object m_selectedSeriesDataContext;
        /// <summary>
        /// Changing the context re-applies the active trackball series, and Axis_SizeChanged
        /// refreshes trackballs only for axes whose DataContext is this object.
        /// </summary>
        public object SelectedSeriesDataContext
        {
            get { return m_selectedSeriesDataContext; }
            set
            {
                if (value != m_selectedSeriesDataContext)
                {
                    m_selectedSeriesDataContext = value;
                    UpdateTrackBallSeries();
                }
            }
        }

        #endregion SelectedSeriesDataContext

        #region XAxis

        private NumericalAxis m_categoryXAxis;
        /// <summary>
        /// Setting the axis moves the SizeChanged and ActualRangeChanged handlers from the old axis
        /// to the new one, so the forwarded events always come from the bottom chart's axis and a
        /// replaced axis stops raising them.
        /// </summary>
        public NumericalAxis XAxis
        {
            get { return m_categoryXAxis; }
            private set
            {
                if (value != m_categoryXAxis)
                {
                    if (m_categoryXAxis != null)
                    {
                        m_categoryXAxis.SizeChanged -= m_categoryXAxis_SizeChanged;
                        m_categoryXAxis.ActualRangeChanged -= m_categoryXAxis_ActualRangeChanged;
                    }
                    m_categoryXAxis = value;
                    if (m_categoryXAxis != null)
                    {
                        m_categoryXAxis.SizeChanged += m_categoryXAxis_SizeChanged;
                        m_categoryXAxis.ActualRangeChanged += m_categoryXAxis_ActualRangeChanged;
                    }
                }
            }
        }

        #endregion XAxis

        #region IsUserMovementEnabled

        private bool m_isUserMovementEnabled = true;
        /// <summary>
        /// The value is pushed to every current trackball behaviour here and given to each new
        /// behaviour in SubscribeToChart.
        /// </summary>
        public bool IsUserMovementEnabled
        {
            get { return m_isUserMovementEnabled; }
            set
            {
                if (value != m_isUserMovementEnabled)
                {
                    m_isUserMovementEnabled = value;
                    foreach (ToolboxTrackBallBehaviour trackBallBehaviour in m_trackBallBehaviours)
                    {
                        trackBallBehaviour.IsUserMovementEnabled = m_isUserMovementEnabled;
                    }
                }
            }
        }

        #endregion IsUserMovementEnabled

        #region XAxisPlotOffset

        private double m_xAxisPlotOffset;
        /// <summary>
        /// Applied as both start and end plot offset to every existing chart's primary axis and to
        /// each chart created later. UpdateZoomScale subtracts these offsets from the axis width.
        /// </summary>
        public double XAxisPlotOffset
        {
            get { return m_xAxisPlotOffset; }
            set
            {
                if (value != m_xAxisPlotOffset)
                {
                    m_xAxisPlotOffset = value;
                    foreach (ToolboxSfChart chart in m_charts)
                    {
                        chart.PrimaryAxis.PlotOffsetStart = m_xAxisPlotOffset;
                        chart.PrimaryAxis.PlotOffsetEnd = m_xAxisPlotOffset;
                    }
                }
            }
        }

        #endregion XAxisPlotOffset

        #region IsUserManipulation

        /// <summary>
        /// While true, Axis_LabelCreated does not recompute y-axis label extents.
        /// </summary>
        public bool IsUserManipulation { get; set; }

        #endregion IsUserManipulation

        #region ZoomPosition

        private double m_zoomPosition;
        /// <summary>
        /// The value is written to every chart's primary axis on each set, even when it has not
        /// changed. It is also stored so SubscribeToChart can give new charts the same position.
        /// </summary>
        public double ZoomPosition
        {
            get { return m_zoomPosition; }
            set
            {
                foreach (ToolboxSfChart sfChart in m_charts)
                {
                    sfChart.PrimaryAxis.ZoomPosition = value;
                }
                m_zoomPosition = value;
            }
        }

        #endregion ZoomPosition

        #region SelectedIndex

        /// <summary>
        /// -1 means nothing is selected; this value is given to each new trackball behaviour.
        /// </summary>
        private int m_selectedIndex = -1;

        public event EventHandler SelectedIndexChanged;
        private void OnSelectedIndexChanged()
        {
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Index of the currently active item.
        /// </summary>
        public int SelectedIndex
        {
            get { return m_selectedIndex; }
            // The new index is looked up in the ordering series to find SelectedXValue.
            // SelectedIndexChanged is raised only when that series has a non-empty y range.
            private set
            {
                if (value != m_selectedIndex)
                {
                    m_selectedIndex = value;

                    var yRange = m_orderingSeries.YRange;
                    // An empty y range means the ordering series has nothing to query, so the x
                    // value becomes NaN and no change event is raised.
                    if (!yRange.IsEmpty)
                    {

                        // The index is passed as both ends of the x window and the full y range as
                        // the y window; the first indexed point found supplies the x value.
                        var point = m_orderingSeries.GetDataPoints(m_selectedIndex, m_selectedIndex, yRange.Start, yRange.End).FirstOrDefault() as IIndexedDataPoint;
                        if (point != null)
                        {
                            SelectedXValue = point.AxisValue;
                        }
                        else
                        {
                            SelectedXValue = double.NaN;
                        }
                        // Raised even when no point matched, in which case SelectedXValue is NaN.
                        OnSelectedIndexChanged();
                    }
                    else
                    {
                        SelectedXValue = double.NaN;
                    }
                }
            }
        }

        /// <summary>
        /// XAxis value of the currently selected trackball.
        /// </summary>
        public double SelectedXValue { get; private set; }

        #endregion SelectedIndex

        #region XAxisWidthChanged

        public event EventHandler XAxisWidthChanged;

        #endregion XAxisWidthChanged

        #region XAxisActualRangeChanged

        public event EventHandler XAxisActualRangeChanged;

        #endregion XAxisActualRangeChanged

        #region Members

        /// <summary>
        /// Kept parallel to m_trackBallBehaviours: code that indexes both lists with the same i
        /// expects the behaviour at i to belong to the chart at i, which holds only while every
        /// chart gives exactly one behaviour.
        /// </summary>
        private readonly List<ToolboxSfChart> m_charts = new List<ToolboxSfChart>();
        private readonly List<ToolboxTrackBallBehaviour> m_trackBallBehaviours = new List<ToolboxTrackBallBehaviour>();

        /// <summary>
        /// Kept so UpdateTrackBallSeries can re-apply the same active series after templates or the
        /// selected context change.
        /// </summary>
        private readonly List<object> m_activeSeriesDataContexts = new List<object>();
        /// <summary>
        /// Series named PART_OrderingSeries in the bottom chart, found by InitializeXAxis; null
        /// until then and after cleanup.
        /// </summary>
        private FastLineSeriesCursorValue m_orderingSeries;

        /// <summary>
        /// True only while UpdateZoomScale writes zoom factors; chart_ZoomChanging cancels every
        /// zoom raised while it is false.
        /// </summary>
        private bool m_isCalculatedZoom;
        /// <summary>
        /// Set during a Move in Source so measure and arrange skip their work while charts and
        /// children are reordered one by one.
        /// </summary>
        private bool m_suspendLayout;

        #endregion Members

        #region Ctor

        public SfChartContainer()
        {
            Loaded += SfChartContainer_Loaded;
            Unloaded += SfChartContainer_Unloaded;
        }

        #endregion Ctor

        #region Methods

        /// <summary>
        /// Replaces the stored list of active contexts and clears the active series of every
        /// trackball behaviour. Each context is then matched to the first chart holding a series
        /// with that exact DataContext, and that series goes to the behaviour with the same index.
        /// Contexts with no matching series are still stored.
        /// </summary>
        public void SetActiveSeriesDataContexts(IEnumerable<object> activeDataContexts)
        {
            m_activeSeriesDataContexts.Clear();

            // Clearing first means a chart with no matching context keeps no active series from an
            // earlier call.
            foreach (var tb in m_trackBallBehaviours)
            {
                tb.SetActiveSeries(null);
            }

            foreach (var dataContext in activeDataContexts)
            {
                m_activeSeriesDataContexts.Add(dataContext);

                for (var i = 0; i < m_charts.Count; i++)
                {
                    // Comparison is by reference on the DataContext; the break stops at the first
                    // chart that matches, so a context used in two charts is applied only to the
                    // first.
                    var series = m_charts[i].Series.FirstOrDefault(s => s.DataContext == dataContext);

                    if (series != null)
                    {
                        m_trackBallBehaviours[i].SetActiveSeries((XyDataSeries)series);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Call ResumeSeriesNotification afterwards; both simply pass the call on to every chart.
        /// </summary>
        public void SuspendSeriesNotification()
        {
            foreach (var sfChart in m_charts)
            {
                sfChart.SuspendSeriesNotification();
            }
        }

        public void ResumeSeriesNotification()
        {
            foreach (var sfChart in m_charts)
            {
                sfChart.ResumeSeriesNotification();
            }
        }

        /// <summary>
        /// Same matching as SetActiveSeriesDataContexts but without clearing behaviours first, so
        /// it only re-applies series for the stored contexts.
        /// </summary>
        public void UpdateTrackBallSeries()
        {
            foreach (var dataContext in m_activeSeriesDataContexts)
            {
                for (var i = 0; i < m_charts.Count; i++)
                {
                    var series = m_charts[i].Series.FirstOrDefault(s => s.DataContext == dataContext);

                    if (series != null)
                    {
                        m_trackBallBehaviours[i].SetActiveSeries((XyDataSeries)series);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Forces all cursor value labels to update
        /// </summary>
        public void UpdateCursorValues()
        {
            foreach (var trackBall in m_trackBallBehaviours)
            {
                trackBall.UpdateCursorValues();
            }
        }

        /// <summary>
        /// Calculates the pixel distance (screen distance) between labels.
        /// </summary>
        /// <param name="dataPointCount">data point count of XYDataSeries</param>
        /// <param name="minimumSectionWidth">minimum screen width between each data point.</param>
        /// <param name="viewPortSize">returns how many section can fit at the same time</param>
        /// <param name="minimumscrollValue">returns minimum position (0-1)</param>
        /// <param name="maximumScrollValue">returns maximum position (0-1)</param>
        /// <returns>returns the label distance</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:Avoid excessive complexity")]
        public double UpdateZoomScale(int dataPointCount, double minimumSectionWidth, out double viewPortSize,
            out double minimumscrollValue, out double maximumScrollValue)
        {
            // Defaults returned when there is no XAxis or no data: label distance 0, an unbounded
            // viewport, and a scroll range of 0 to 1.
            double calculatedLabelDistance = 0;
            viewPortSize = Double.MaxValue;
            minimumscrollValue = 0;
            maximumScrollValue = 1;

            if (XAxis != null)
            {
                // Lets the zoom factor writes below get past chart_ZoomChanging; the flag is
                // cleared again before returning.
                m_isCalculatedZoom = true;

                if (dataPointCount != 0)
                {
                    // The calculation assumes one axis unit per data point and a zoom factor that
                    // does not change the interval, so other settings are rejected by throwing.
                    if (XAxis.Interval != 1)
                    {
                        throw new InvalidOperationException("Interval must be 1.");
                    }
                    if (XAxis.EnableAutoIntervalOnZooming)
                    {
                        throw new InvalidOperationException("EnableAutoIntervalOnZooming must be disabled.");
                    }

                    // Example: ActualWidth 1000 and plot offsets 50 each give 900; a 30 px minimum
                    // section fits 30 sections; with 60 points the zoom factor is 30 / 60 = 0.5.
                    var availaibleArea = XAxis.ActualWidth - XAxis.PlotOffsetStart - XAxis.PlotOffsetEnd;
                    var minimumRequiredArea = availaibleArea/minimumSectionWidth; // How much minimum labels we can fit in
                    var currentZoomFactor = minimumRequiredArea/dataPointCount;

                    const double maximumZoomFactor = 1d;
                    // With 20 points the same 30 sections give 1.5, which is capped at 1:
                    // everything fits, the viewport stays at Double.MaxValue and
                    // maximumScrollValue is the point count, 20.
                    if (currentZoomFactor >= maximumZoomFactor)
                    {
                        currentZoomFactor = maximumZoomFactor;
                        maximumScrollValue = dataPointCount;
                    }
                    else
                    {
                        // With 60 points the viewport is 30 sections and maximumScrollValue is 60
                        // - 30 = 30; a negative area, from an axis narrower than its offsets,
                        // gives a viewport of 0.
                        viewPortSize = minimumRequiredArea >= 0 ? minimumRequiredArea : 0;
                        maximumScrollValue = dataPointCount - viewPortSize;
                    }

                    foreach (ToolboxSfChart sfChart in m_charts)
                    {
                        sfChart.PrimaryAxis.ZoomFactor = currentZoomFactor;
                    }

                    // Divides by XAxis.ZoomFactor, which the loop has just set, because XAxis is
                    // the primary axis of one of the charts: 900 / 0.5 / 60 = 30 px, or 900 / 1 /
                    // 20 = 45 px in the capped case.
                    calculatedLabelDistance = availaibleArea/XAxis.ZoomFactor/dataPointCount;
                }

                // Cleared after the writes so any later zoom from the user is cancelled again.
                m_isCalculatedZoom = false;
            }
            return calculatedLabelDistance;
        }

        /// <summary>
        /// Sets a zoom position that puts the item at index near the middle of the visible x axis,
        /// then moves every trackball cursor to it. Passing -1 only clears the selection, and
        /// nothing happens until an ordering series exists.
        /// </summary>
        public void ScrollToIndex(int index, double minimumxAxisLabelWidth)
        {
            if (m_orderingSeries != null)
            {
                if (index != -1)
                {
                    var totalXAxisSpace = m_orderingSeries.DataCount * minimumxAxisLabelWidth;
                    var centerToMove = (XAxis.ActualWidth / 2) - (minimumxAxisLabelWidth / 2);
                    // Example: 100 points at 20 px give 2000 px in total; an axis width of 400
                    // gives 400 / 2 - 20 / 2 = 190; index 50 gives (1000 - 190) / 2000 = 0.405.
                    var zoomPosition = ((index * minimumxAxisLabelWidth) - centerToMove) / totalXAxisSpace;

                    // A total space of 0, from no data or a zero label width, makes the result
                    // infinite; only that case falls back to 0.
                    ZoomPosition = !double.IsInfinity(zoomPosition) ? zoomPosition : 0;

                    foreach (var trackBall in m_trackBallBehaviours)
                    {
                        trackBall.SetCursorToIndex(index);
                    }
                }
                // Set last, after the cursors have moved, so listeners see the new selection.
                SelectedIndex = index;
            }
        }

        /// <summary>
        /// Steps every trackball one index forward or back. The selection is then read from the
        /// first behaviour, on the assumption that all of them moved the same way.
        /// </summary>
        public void MoveIndex(bool isIncrement)
        {
            if (m_trackBallBehaviours.Any())
            {
                foreach (var tb in m_trackBallBehaviours)
                {
                    tb.MoveIndex(isIncrement);
                }
                SelectedIndex = m_trackBallBehaviours[0].SelectedIndex;
                // Only the field is updated, not the charts, so the stored position matches
                // whatever scrolling the trackball move caused without writing it to the axes
                // again.
                m_zoomPosition = XAxis.ZoomPosition;
            }
        }

        /// <summary>
        /// isScroll is passed through unchanged to each behaviour.
        /// </summary>
        public void RefreshTrackBalls(bool isScroll)
        {
            foreach (var container in m_trackBallBehaviours)
            {
                container.RefreshTrackBalls(isScroll);
            }
        }

        public void ShowTrackBalls()
        {
            foreach (var trackBall in m_trackBallBehaviours)
            {
                trackBall.ShowCursor();
            }
        }

        /// <summary>
        /// Passes the index to every behaviour; unlike ScrollToIndex it neither scrolls nor changes
        /// SelectedIndex.
        /// </summary>
        public void SetCursorValuesToIndex(int index)
        {
            foreach (var chart in m_trackBallBehaviours)
            {
                chart.SetCursorValuesToIndex(index);
            }
        }

        /// <summary>
        /// Scans every point of the ordering series in its full x and y range and returns the index
        /// of the first point whose x value equals the argument exactly. Returns -1 when there is
        /// no ordering series, a range is empty or nothing matches.
        /// </summary>
        public int GetIndexOfXValue(double value)
        {
            var index = -1;

            if (m_orderingSeries != null)
            {
                var xRange = m_orderingSeries.XRange;
                var yRange = m_orderingSeries.YRange;

                if (!xRange.IsEmpty && !yRange.IsEmpty)
                {
                    foreach (IIndexedDataPoint point in m_orderingSeries.GetDataPoints(xRange.Start, xRange.End,
                        yRange.Start, yRange.End))
                    {
                        // Exact double equality, so the value should come from the series, for
                        // example SelectedXValue, not from a computed coordinate.
                        if (point.AxisValue == value)
                        {
                            index = point.Index;
                            break;
                        }
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Charts are rebuilt whenever a template is applied, as well as on load and on Source or
        /// ChartTemplate changes.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            GenerateCharts();
        }

        /// <summary>
        /// With more than one chart, each chart is measured again after the Grid's own pass. Every
        /// chart gets an equal share of the height left after the x axis strip, and the chart whose
        /// primary axis is visible also gets the strip's height. While layout is suspended the
        /// available size is returned untouched.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var size = availableSize;
            if (!m_suspendLayout)
            {
                // The base pass measures the children first, so the visible axis has a DesiredSize
                // that can be read below.
                size = base.MeasureOverride(availableSize);
                int count = InternalChildren.Count;
                if (count > 1)
                {
                    double height = 0;
                    // Only the first chart with a visible primary axis sets the strip height; if
                    // none is visible the height stays 0 and all charts get the same share.
                    foreach (var listItem in InternalChildren)
                    {
                        var sfChart = listItem as SfChart;
                        if (sfChart != null && sfChart.PrimaryAxis.IsVisible)
                        {
                            var axis = sfChart.PrimaryAxis.DesiredSize;
                            height = Math.Floor(axis.Height);
                            break;
                        }
                    }

                    // Example: height 600, axis strip 30 and 3 charts give floor((600 + 5 - 30) /
                    // 3) = 191 per chart.
                    var inlineChartSize = new Size(availableSize.Width,
                        Math.Floor((availableSize.Height + s_chartBorderOffset - height) / count));

                    // The bottom chart gets 191 + 30 = 221 so its x axis fits beneath a plot area
                    // as tall as the others.
                    var lastChartSize = new Size(inlineChartSize.Width, inlineChartSize.Height + height);
                    foreach (UIElement listItem in InternalChildren)
                    {
                        var sfChart = listItem as SfChart;
                        if (sfChart != null && sfChart.PrimaryAxis.IsVisible)
                        {
                            listItem.Measure(lastChartSize);
                        }
                        else
                        {
                            listItem.Measure(inlineChartSize);
                        }
                    }
                }
            }
            return size;
        }

        /// <summary>
        /// With more than one chart, the Grid's row layout is replaced by a vertical stack: each
        /// child is placed at its desired height below the previous one, moved up by the border
        /// offset so the two overlap.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var size = finalSize;
            if (!m_suspendLayout)
            {
                size = base.ArrangeOverride(finalSize);
                var count = InternalChildren.Count;
                if (count > 1)
                {
                    double top = 0;
                    int zIndex = count;
                    foreach (UIElement listItem in InternalChildren)
                    {
                        // Z-index counts down from the child count, so earlier charts are drawn
                        // over later ones where they overlap.
                        SetZIndex(listItem, zIndex);
                        zIndex--;
                        var childSize = new Size(finalSize.Width, listItem.DesiredSize.Height);
                        var arrangeRect = new Rect(new Point(0, top), childSize);

                        // Example with heights 191, 191 and 221: tops are 0, 186 and 372, so the
                        // stack ends at 593.
                        top += childSize.Height - s_chartBorderOffset;
                        listItem.Arrange(arrangeRect);
                    }
                }
            }

            return size;
        }

        #endregion Methods

        #region Private Methods

        /// <summary>
        /// Adds a chart to m_charts and to Children, applies the stored zoom position, and hooks
        /// the chart's axis, template and zoom events. Only the first ToolboxTrackBallBehaviour
        /// found is taken; it gets the current movement flag and selection, and its mouse moves are
        /// forwarded to the other charts.
        /// </summary>
        private void SubscribeToChart(ToolboxSfChart chart)
        {
            m_charts.Add(chart);
            Children.Add(chart);
            // New charts start at the same zoom position as the existing ones so their x ranges
            // line up.
            chart.PrimaryAxis.ZoomPosition = m_zoomPosition;
            chart.Axes.CollectionChanged += chart_Axes_CollectionChanged;
            chart.SeriesTemplateChanged += chart_SeriesTemplateChanged;
            chart.ZoomChanging += chart_ZoomChanging;

            foreach (var behavior in chart.Behaviors)
            {
                var trackBallBehaviour = behavior as ToolboxTrackBallBehaviour;
                if (trackBallBehaviour != null)
                {
                    trackBallBehaviour.IsUserMovementEnabled = IsUserMovementEnabled;
                    trackBallBehaviour.SelectedIndex = m_selectedIndex;
                    trackBallBehaviour.CursorMouseMoved += trackBallBehaviour_CursorMouseMoved;
                    m_trackBallBehaviours.Add(trackBallBehaviour);
                    break;
                }
            }
        }

        /// <summary>
        /// Undoes SubscribeToChart for one chart and then disposes it; the row definitions are left
        /// to the caller.
        /// </summary>
        private void CleanUpChart(ToolboxSfChart chart)
        {
            m_charts.Remove(chart);
            Children.Remove(chart);
            chart.Axes.CollectionChanged -= chart_Axes_CollectionChanged;
            chart.SeriesTemplateChanged -= chart_SeriesTemplateChanged;
            chart.ZoomChanging -= chart_ZoomChanging;

            foreach (var behavior in chart.Behaviors)
            {
                var trackBallBehaviour = behavior as ToolboxTrackBallBehaviour;
                if (trackBallBehaviour != null)
                {
                    trackBallBehaviour.CursorMouseMoved -= trackBallBehaviour_CursorMouseMoved;
                    m_trackBallBehaviours.Remove(trackBallBehaviour);
                    break;
                }
            }
            // Disposal comes after all handlers are removed and the chart is taken out of the
            // visual tree.
            chart.Dispose();
        }

        /// <summary>
        /// Works on a copy because CleanUpChart removes items from m_charts. Clearing XAxis also
        /// unhooks its size and range handlers.
        /// </summary>
        private void CleanUpCharts()
        {
            foreach (var chart in m_charts.ToList())
            {
                CleanUpChart(chart);
            }
            XAxis = null;
            m_orderingSeries = null;
            m_charts.Clear();
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SfChartContainer)d).OnSourceChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Moves the collection-changed handler from the old source to the new one and then
        /// rebuilds all charts. Sources that raise no change notifications are shown once and only
        /// rebuilt on the next full regeneration.
        /// </summary>
        private void OnSourceChanged(object oldValue, object newValue)
        {
            if (oldValue != null)
            {
                var collection = oldValue as INotifyCollectionChanged;
                if (collection != null)
                {
                    collection.CollectionChanged -= Source_CollectionChanged;
                }
            }

            if (newValue != null)
            {
                var collection = newValue as INotifyCollectionChanged;
                if (collection != null)
                {
                    collection.CollectionChanged += Source_CollectionChanged;
                }
            }
            GenerateCharts();
        }

        /// <summary>
        /// Keeps the charts in step with Source item by item. After every action, rows, the bottom
        /// axis, tick styles and trackball series are worked out again and the trackballs are
        /// refreshed. Any action outside the five known ones throws.
        /// </summary>
        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (var item in e.NewItems)
                        {
                            // New charts are appended to Children regardless of their position in
                            // Source; InitializeXAxis below gives them the correct rows.
                            var itemChart = (ToolboxSfChart)ChartTemplate.LoadContent();
                            itemChart.DataContext = DataContext;
                            itemChart.Source = (IEnumerable)item;
                            itemChart.PrimaryAxis.PlotOffsetStart = XAxisPlotOffset;
                            itemChart.PrimaryAxis.PlotOffsetEnd = XAxisPlotOffset;

                            SubscribeToChart(itemChart);
                            // The number of row definitions is kept equal to the number of charts;
                            // which chart sits in which row is set later.
                            RowDefinitions.Add(new RowDefinition()
                            {
                                Height = new GridLength(1, GridUnitType.Star)
                            });
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        foreach (var item in e.OldItems)
                        {
                            // Every chart showing the removed item is disposed, and one row
                            // definition is removed for each; rows are reassigned afterwards.
                            foreach (var chart in m_charts.Where(s => s.Source == item).ToList())
                            {
                                CleanUpChart(chart);
                                RowDefinitions.RemoveAt(RowDefinitions.Count - 1);
                            }
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Move:
                    // Layout is suspended while charts and children are reordered one by one, then
                    // resumed and invalidated once at the end.
                    m_suspendLayout = true;

                    int newIndex = e.NewStartingIndex;
                    int oldIndex = e.OldStartingIndex;
                    int itemsCount = e.NewItems.Count;
                    for (int i = 0; i < itemsCount; ++i)
                    {
                        // Each step takes the chart at the old index, removes it and inserts it at
                        // the new index, in m_charts and in Children. Example: one item moved from
                        // 0 to 2 in three charts turns A,B,C into B,C,A.
                        var itemChart = m_charts[oldIndex];
                        // do swap
                        m_charts.Remove(itemChart);
                        m_charts.Insert(newIndex, itemChart);

                        Children.Remove(itemChart);
                        Children.Insert(newIndex, itemChart);

                        // The behaviour list is reordered in the same way so behaviour i still
                        // belongs to chart i.
                        var trackBallBehaviour = m_trackBallBehaviours.FirstOrDefault(b => b.ChartArea == itemChart);
                        m_trackBallBehaviours.Remove(trackBallBehaviour);
                        m_trackBallBehaviours.Insert(newIndex, trackBallBehaviour);

                        ++newIndex;
                        ++oldIndex;
                    }

                    // update new indexes'
                    var index = 0;
                    // Row numbers follow the new m_charts order.
                    foreach (var item in m_charts)
                    {
                        SetRow(item, index);
                        index++;
                    }

                    m_suspendLayout = false;
                    // A single measure after the move replaces the passes skipped while
                    // m_suspendLayout was set.
                    InvalidateMeasure();
                    break;
                case NotifyCollectionChangedAction.Replace:
                    if (e.OldItems != null)
                    {
                        foreach (var item in e.OldItems)
                        {
                            // Replace works as a remove of the old items followed by an add of the
                            // new ones.
                            foreach (var chart in m_charts.Where(s => s.Source == item).ToList())
                            {
                                CleanUpChart(chart);
                                RowDefinitions.RemoveAt(RowDefinitions.Count - 1);
                            }
                        }
                    }
                    if (e.NewItems != null)
                    {
                        foreach (var item in e.NewItems)
                        {
                            var itemChart = (ToolboxSfChart)ChartTemplate.LoadContent();
                            itemChart.DataContext = DataContext;
                            itemChart.Source = (IEnumerable)item;
                            itemChart.PrimaryAxis.PlotOffsetStart = XAxisPlotOffset;
                            itemChart.PrimaryAxis.PlotOffsetEnd = XAxisPlotOffset;

                            SubscribeToChart(itemChart);
                            RowDefinitions.Add(new RowDefinition()
                            {
                                Height = new GridLength(1, GridUnitType.Star)
                            });
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    GenerateCharts();
                    break;
                default:
                    throw new UnexpectedEnumValueException("e.Action", (int)e.Action, typeof(NotifyCollectionChangedAction));
            }
            // Must run after every action because the last Source item, and so the chart with the
            // visible x axis and the ordering series, may have changed.
            InitializeXAxis();
            UpdateTickStyle();
            UpdateTrackBallSeries();

            RefreshTrackBalls(false);
        }

        /// <summary>
        /// Disposes every chart, clears all rows and, when both Source and ChartTemplate are set,
        /// builds one chart per Source item in order, each in its own star-sized row. Every item of
        /// Source must be an IEnumerable, because the loop casts it.
        /// </summary>
        private void GenerateCharts()
        {
            foreach (var chart in m_charts.ToList())
            {
                CleanUpChart(chart);
            }
            RowDefinitions.Clear();
            if (Source != null && ChartTemplate != null)
            {
                foreach (IEnumerable enumerable in Source)
                {
                    var itemChart = (ToolboxSfChart)ChartTemplate.LoadContent();
                    itemChart.DataContext = DataContext;
                    itemChart.Source = enumerable;
                    itemChart.PrimaryAxis.PlotOffsetStart = XAxisPlotOffset;
                    itemChart.PrimaryAxis.PlotOffsetEnd = XAxisPlotOffset;
                    RowDefinitions.Add(new RowDefinition()
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    });
                    SubscribeToChart(itemChart);
                    // The row is set from the definition count just added, so item n ends up in
                    // row n.
                    SetRow(itemChart, RowDefinitions.Count - 1);
                }
                InitializeXAxis();
                UpdateTickStyle();
            }
        }

        /// <summary>
        /// Walks Source in order and puts the chart for each item in the matching row. Every chart
        /// except the last has its primary axis collapsed; the last one's axis becomes XAxis and
        /// its PART_OrderingSeries becomes the ordering series. Each Source item must have a chart,
        /// because First throws otherwise.
        /// </summary>
        private void InitializeXAxis()
        {
            m_orderingSeries = null;
            XAxis = null;

            var currentRow = 0;
            var lastRow = RowDefinitions.Count - 1;
            foreach (var item in Source)
            {
                // Charts are matched to items through their Source, so this works after adds,
                // moves and replaces that left Children out of order.
                var chart = m_charts.Where(s => s.Source == item).First();
                SetRow(chart, currentRow);
                // With an empty Source lastRow is -1 and the loop does not run, so XAxis and the
                // ordering series stay null.
                if (currentRow != lastRow)
                {
                    chart.PrimaryAxis.Visibility = Visibility.Collapsed;
                }
                else
                {
                    chart.PrimaryAxis.Visibility = Visibility.Visible;
                    XAxis = (NumericalAxis)chart.PrimaryAxis;
                    foreach (var chartSeries in chart.Series)
                    {
                        // If the bottom chart has no series with this name, the ordering series
                        // stays null and index lookups return -1 or do nothing.
                        if (chartSeries.Name == PART_OrderingSeries)
                        {
                            m_orderingSeries = (FastLineSeriesCursorValue)chartSeries;
                            break;
                        }
                    }
                }
                ++currentRow;
            }
        }

        /// <summary>
        /// With several charts, every y axis of type ToolboxNumericalAxis except those in the first
        /// child uses the overlap tick line style, so charts drawn over a neighbour's edge show it.
        /// A single chart never uses that style.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void UpdateTickStyle()
        {
            var chartCount = m_charts.Count;
            if (chartCount > 1)
            {
                var index = 0;
                foreach (var listItem in InternalChildren)
                {
                    if (listItem is ToolboxSfChart chart)
                    {
                        foreach (var chartSeries in chart.Series)
                        {
                            if (chartSeries is XyDataSeries xySeries)
                            {
                                if (xySeries.YAxis is ToolboxNumericalAxis xyAxis)
                                {
                                    // index counts every child, not only charts, so only the child
                                    // at position 0 opts out.
                                    xyAxis.UseOverlapTickLineStyle = index != 0;
                                }
                            }
                        }
                    }
                    index++;
                }
            }
            else if (chartCount == 1)
            {
                // Resets the style so a chart left on its own after removals no longer uses the
                // overlap style.
                foreach (var chartSeries in m_charts[0].Series)
                {
                    if (chartSeries is XyDataSeries xySeries)
                    {
                        if (xySeries.YAxis is ToolboxNumericalAxis xyAxis)
                        {
                            xyAxis.UseOverlapTickLineStyle = false;
                        }
                    }
                }
            }
        }

        #endregion Private Methods

        #region Events' Handlers

        /// <summary>
        /// Keeps LabelCreated and SizeChanged hooked on every axis added to or removed from a
        /// chart, except the two excluded part names. Move and Reset change no subscriptions; tick
        /// styles are recomputed after every change.
        /// </summary>
        private void chart_Axes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (ChartAxis axis in e.NewItems)
                        {
                            // Equals is called on axis.Name, so every axis passed here must have a
                            // non-null name.
                            if (!axis.Name.Equals(PART_CategoryXAxis) && !axis.Name.Equals(PART_NumericalEmptyYAxis))
                            {
                                axis.LabelCreated += Axis_LabelCreated;
                                axis.SizeChanged += Axis_SizeChanged;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        foreach (ChartAxis axis in e.OldItems)
                        {
                            if (!axis.Name.Equals(PART_CategoryXAxis) && !axis.Name.Equals(PART_NumericalEmptyYAxis))
                            {
                                axis.LabelCreated -= Axis_LabelCreated;
                                axis.SizeChanged -= Axis_SizeChanged;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    if (e.OldItems != null)
                    {
                        foreach (ChartAxis axis in e.OldItems)
                        {
                            if (!axis.Name.Equals(PART_CategoryXAxis) && !axis.Name.Equals(PART_NumericalEmptyYAxis))
                            {
                                axis.LabelCreated -= Axis_LabelCreated;
                                axis.SizeChanged -= Axis_SizeChanged;
                            }
                        }
                    }
                    if (e.NewItems != null)
                    {
                        foreach (ChartAxis axis in e.NewItems)
                        {
                            if (!axis.Name.Equals(PART_CategoryXAxis) && !axis.Name.Equals(PART_NumericalEmptyYAxis))
                            {
                                axis.LabelCreated += Axis_LabelCreated;
                                axis.SizeChanged += Axis_SizeChanged;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                // Both actions are accepted without changing any subscription.
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    throw new UnexpectedEnumValueException("e.Action", (int)e.Action, typeof(NotifyCollectionChangedAction));
            }
            // A new y axis may need the overlap style for its chart's position.
            UpdateTickStyle();
        }

        private void chart_SeriesTemplateChanged(object sender, EventArgs e)
        {
            UpdateTrackBallSeries();
        }

        /// <summary>
        /// Cancels every zoom that is not set by UpdateZoomScale, so users cannot zoom on their own
        /// and all charts keep the same zoom factor.
        /// </summary>
        private void chart_ZoomChanging(object sender, ZoomChangingEventArgs e)
        {
            if (!m_isCalculatedZoom)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Unless the user is manipulating the charts, finds the longest visible label by character
        /// count across all matched axes of all charts. Its rendered width is then used for the
        /// LabelExtent of every such axis, so all y axes take the same width and the plot areas
        /// line up vertically.
        /// </summary>
        private void Axis_LabelCreated(object sender, LabelCreatedEventArgs e)
        {
            if (!IsUserManipulation)
            {
                // Stays null when no matched axis has visible labels, and in that case no extent
                // is changed.
                string maximumLabel = null;
                foreach (var chart in m_charts)
                {
                    foreach (ChartAxis axis in chart.Axes)
                    {
                        if (!axis.Name.Equals(PART_CategoryXAxis) && !axis.Name.Equals(PART_NumericalEmptyYAxis))
                        {
                            foreach (var axisLabel in axis.VisibleLabels)
                            {
                                var label = (string)axisLabel.LabelContent;

                                // Only a strictly longer label replaces the current one, so on
                                // equal lengths the first one found is kept.
                                if (maximumLabel == null)
                                {
                                    maximumLabel = label;
                                }
                                else if (label.Length > maximumLabel.Length)
                                {
                                    maximumLabel = label;
                                }
                            }
                        }
                    }
                }

                foreach (var chart in m_charts)
                {
                    if (maximumLabel != null)
                    {
                        foreach (ChartAxis axis in chart.Axes)
                        {
                            if (!axis.Name.Equals(PART_CategoryXAxis) && !axis.Name.Equals(PART_NumericalEmptyYAxis))
                            {
                                var formattedText = new FormattedText(
                                    (string)maximumLabel,
                                    CultureInfo.CurrentUICulture,
                                    FlowDirection.LeftToRight,
                                    new Typeface(chart.FontFamily, chart.FontStyle, chart.FontWeight, FontStretches.Normal),
                                    chart.FontSize,
                                    Brushes.Black,
                                    VisualTreeHelper.GetDpi(this).PixelsPerDip);

                                // The text is measured with each chart's own font and the current
                                // DPI. Example: width 37.4, YAxisTitleDistance 10 and TickLineSize
                                // 6 give 53.4, rounded to 53.
                                axis.LabelExtent = Math.Round(formattedText.Width + YAxisTitleDistance + axis.TickLineSize, 0, MidpointRounding.AwayFromZero);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A resized axis moves the plot, so trackballs are redrawn, but only when the axis belongs
        /// to the selected series context.
        /// </summary>
        private void Axis_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (((ChartAxis)sender).DataContext == m_selectedSeriesDataContext)
            {
                foreach (var trackBallBehaviour in m_trackBallBehaviours)
                {
                    trackBallBehaviour.RefreshTrackBalls(false);
                }
            }
        }

        /// <summary>
        /// Passes the mouse move to every behaviour except the one that raised it, so all cursors
        /// follow the same position.
        /// </summary>
        private void trackBallBehaviour_CursorMouseMoved(object sender, MouseEventArgs e)
        {
            foreach (var item in m_trackBallBehaviours)
            {
                if (item != sender)
                {
                    item.MoveIndex(e);
                }
            }
            // All behaviours are expected to be on the same index, so the first one's index
            // becomes the container's selection.
            SelectedIndex = m_trackBallBehaviours[0].SelectedIndex;
        }

        /// <summary>
        /// Only width changes are forwarded, since UpdateZoomScale and ScrollToIndex depend on the
        /// axis width.
        /// </summary>
        private void m_categoryXAxis_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                if (XAxisWidthChanged != null)
                {
                    XAxisWidthChanged(this, EventArgs.Empty);
                }
            }
        }

        private void m_categoryXAxis_ActualRangeChanged(object sender, ActualRangeChangedEventArgs e)
        {
            if (XAxisActualRangeChanged != null)
            {
                XAxisActualRangeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Charts are disposed and the source handler removed; row definitions stay until
        /// GenerateCharts clears them when the control is loaded again.
        /// </summary>
        private void SfChartContainer_Unloaded(object sender, RoutedEventArgs e)
        {
            CleanUpCharts();
            var collection = Source as INotifyCollectionChanged;
            if (collection != null)
            {
                collection.CollectionChanged -= Source_CollectionChanged;
            }
        }

        /// <summary>
        /// Rebuilds everything on load, since unloading disposed the charts.
        /// </summary>
        private void SfChartContainer_Loaded(object sender, RoutedEventArgs e)
        {
            var collection = Source as INotifyCollectionChanged;
            if (collection != null)
            {
                // Removing before adding ensures the handler is attached only once when
                // OnSourceChanged has already hooked this collection.
                collection.CollectionChanged -= Source_CollectionChanged;
                collection.CollectionChanged += Source_CollectionChanged;
            }
            GenerateCharts();
        }

        #endregion Events' Handlers
    }
}
