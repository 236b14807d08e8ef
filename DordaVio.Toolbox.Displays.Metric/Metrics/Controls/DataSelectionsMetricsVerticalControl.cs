/*
 * Lays out a metrics table vertically in a templated WPF control. On the left are outing and
 * region name columns and an optional lap performance column; beside them is a value area whose
 * width is computed, plus optional grids for the minimum, maximum, average, mean and total
 * statistics. OnApplyTemplate fetches the template parts and wires their events, and the base
 * class's dirty flags schedule calls to UpdateColumnsOrRows, UpdateScrollBarEnabledState and
 * UpdateStatisticsVisibility. A main horizontal scroll bar copies its range from the metric-name
 * scroll bar and pushes its value to every value scroll viewer. MainVerticalScrollBar mirrors the
 * inner vertical scroll viewer in the same way, and the outing names column follows the widest
 * header among the child region controls.
 */
using DordaVio.Toolbox.Metrics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DordaVio.Toolbox.Displays.Utility;

namespace DordaVio.Toolbox.Displays.Metrics.Controls
{
    /// <summary>
    /// These attributes declare the element names and types the control template is expected to
    /// provide; GetTemplateChild returns null for any name the template lacks.
    /// </summary>
    [TemplatePart(Name = PART_VerticalScrollViewer, Type = typeof(ScrollViewer))]
    [TemplatePart(Name = PART_OutingNamesBlankHeaderBorder, Type = typeof(Border))]
    [TemplatePart(Name = PART_MetricHeaderTextBorder, Type = typeof(Border))]
    [TemplatePart(Name = PART_LapPerformanceHeaderBorder, Type = typeof(Border))]
    [TemplatePart(Name = PART_OutingNamesColumn, Type = typeof(ColumnDefinition))]
    [TemplatePart(Name = PART_RegionNamesColumn, Type = typeof(ColumnDefinition))]
    [TemplatePart(Name = PART_LapPerformanceColumn, Type = typeof(ColumnDefinition))]
    [TemplatePart(Name = PART_MinimumValuesGrid, Type = typeof(Grid))]
    [TemplatePart(Name = PART_MaximumValuesGrid, Type = typeof(Grid))]
    [TemplatePart(Name = PART_AverageValuesGrid, Type = typeof(Grid))]
    [TemplatePart(Name = PART_MeanValuesGrid, Type = typeof(Grid))]
    [TemplatePart(Name = PART_TotalValuesGrid, Type = typeof(Grid))]
    [TemplatePart(Name = PART_MainHorizontalScrollBar, Type = typeof(ScrollBar))]
    public class DataSelectionsMetricsVerticalControl : DataSelectionsMetricsControlBase
    {
        #region Dependency properties

        /// <summary>
        /// Defaults to NaN, which this control treats as auto width; UpdateValueAreaWidth stores a
        /// fixed width here only when the table would overflow TopLevelBorder.
        /// </summary>
        public static readonly DependencyProperty ValueAreaWidthProperty;

        #endregion

        #region Children
        private ColumnDefinition m_outingNamesColumn;
        private ColumnDefinition m_regionNamesColumn;
        private ColumnDefinition m_lapPerformanceColumn;

        private ScrollViewer m_verticalScrollViewer;
        /// <summary>
        /// Found by name inside the inner scroll viewer's own template; its ViewportSize, Minimum
        /// and Maximum are copied onto MainVerticalScrollBar.
        /// </summary>
        private ScrollBar m_verticalScrollViewerScrollBar;

        /// <summary>
        /// A stand-alone bar whose value drives the horizontal offset of the name and statistic
        /// scroll viewers together.
        /// </summary>
        private ScrollBar m_mainHorizontalScrollBar;

        private Grid m_minimumValuesGrid;
        private Grid m_maximumValuesGrid;
        private Grid m_averageValuesGrid;
        private Grid m_meanValuesGrid;
        private Grid m_totalValuesGrid;
        #endregion

        #region Fields
        /// <summary>
        /// Actual width of the first generated metric-name list item, multiplied by the item count
        /// to estimate the full value area width; NaN when no container exists.
        /// </summary>
        private double m_nameRowCellWidth;

        /// <summary>
        /// Pixel height of one time region row, used to turn a row index into a vertical offset;
        /// for example, index 4 gives 4 × 16.5 = 66.
        /// </summary>
        private const double s_metricOverviewReportRowHeight = 16.5;
        #endregion

        #region Constants
        private const string PART_OutingNamesBlankHeaderBorder = "PART_OutingNamesBlankHeaderBorder";
        private const string PART_MetricHeaderTextBorder = "PART_MetricHeaderTextBorder";
        private const string PART_LapPerformanceHeaderBorder = "PART_LapPerformanceHeaderBorder";
        private const string PART_OutingNamesColumn = "PART_OutingNamesColumn";
        private const string PART_RegionNamesColumn = "PART_RegionNamesColumn";
        private const string PART_LapPerformanceColumn = "PART_LapPerformanceColumn";
        private const string PART_VerticalScrollViewer = "PART_VerticalScrollViewer";
        private const string PART_MinimumValuesGrid = "PART_MinimumValuesGrid";
        private const string PART_MaximumValuesGrid = "PART_MaximumValuesGrid";
        private const string PART_AverageValuesGrid = "PART_AverageValuesGrid";
        private const string PART_MeanValuesGrid = "PART_MeanValuesGrid";
        private const string PART_TotalValuesGrid = "PART_TotalValuesGrid";
        private const string PART_MainHorizontalScrollBar = "PART_MainHorizontalScrollBar";
        #endregion

        #region Constructor
        static DataSelectionsMetricsVerticalControl()
        {
            // register the new dependency
            ValueAreaWidthProperty = DependencyProperty.Register("ValueAreaWidth", typeof(Double), typeof(DataSelectionsMetricsVerticalControl), new FrameworkPropertyMetadata(Double.NaN));

            // Points the default style key at this type so that the theme style, and the template
            // holding the named parts, is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DataSelectionsMetricsVerticalControl),
                new FrameworkPropertyMetadata(typeof(DataSelectionsMetricsVerticalControl)));
        }

        public DataSelectionsMetricsVerticalControl()
        {
            // The collection is created inline, so it exists here; subscribing in the constructor
            // means every later add, remove or reset keeps the header-width subscriptions up to
            // date.
            TimeRegionsMetricsControls.CollectionChanged += TimeRegionsMetricsControls_CollectionChanged;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                TimeRegionsMetricsControls.CollectionChanged -= TimeRegionsMetricsControls_CollectionChanged;

                // Walks the shadow list rather than the public collection, so it detaches exactly
                // the handlers that were attached.
                foreach (TimeRegionsMetricsVerticalControl subscribedTimeRegionsMetricsControl in m_subscribedTimeRegionsMetricsControls)
                {
                    subscribedTimeRegionsMetricsControl.HeaderGridWidthChanged -= timeRegionsMetricsControl_HeaderGridWidthChanged;
                }
                m_subscribedTimeRegionsMetricsControls.Clear();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Properties

        public ObservableCollection<TimeRegionsMetricsVerticalControl> TimeRegionsMetricsControls { get; } 
            = new ObservableCollection<TimeRegionsMetricsVerticalControl>();

        /// <summary>
        /// Shadow list of the children whose HeaderGridWidthChanged is currently handled; it is
        /// needed because a Reset notification carries no OldItems to unsubscribe from.
        /// </summary>
        private readonly List<TimeRegionsMetricsVerticalControl> m_subscribedTimeRegionsMetricsControls = new List<TimeRegionsMetricsVerticalControl>();

        public Double ValueAreaWidth
        {
            get { return (Double)GetValue(ValueAreaWidthProperty); }
            set { SetValue(ValueAreaWidthProperty, value); }
        }
        #endregion

        #region Current Control Overrides

        protected override bool IsHorizontal => false;

        /// <summary>
        /// Each part is looked up once per template application; the column fields assigned here
        /// are later used by the collection and lap performance handlers without null checks, so
        /// those handlers expect the template to be applied first.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Any resize of the outer border only marks columns and rows dirty; the actual width
            // work happens later in UpdateColumnsOrRows.
            if (TopLevelBorder != null)
            {
                TopLevelBorder.SizeChanged += TopLevelBorder_SizeChanged;
            }

            if (MetricNamesScrollViewer != null)
            {
                MetricNamesScrollViewer.ScrollChanged += MetricNamesScrollViewer_ScrollChanged;
            }

            m_outingNamesColumn = (ColumnDefinition)GetTemplateChild(PART_OutingNamesColumn);
            m_regionNamesColumn = (ColumnDefinition)GetTemplateChild(PART_RegionNamesColumn);
            m_lapPerformanceColumn = (ColumnDefinition)GetTemplateChild(PART_LapPerformanceColumn);

            m_verticalScrollViewer = (ScrollViewer)GetTemplateChild(PART_VerticalScrollViewer);
            if (m_verticalScrollViewer != null)
            {
                // Forces the inner scroll viewer's template to expand now so that
                // Template.FindName can find its vertical scroll bar before the first layout pass.
                m_verticalScrollViewer.ApplyTemplate();
                m_verticalScrollViewer.PreviewMouseWheel += m_verticalScrollViewer_PreviewMouseWheel;
                m_verticalScrollViewer.ScrollChanged += m_verticalScrollViewer_ScrollChanged;
                m_verticalScrollViewerScrollBar = (ScrollBar)m_verticalScrollViewer.Template.FindName("PART_VerticalScrollBar", m_verticalScrollViewer);
            }

            m_minimumValuesGrid = (Grid)GetTemplateChild(PART_MinimumValuesGrid);
            if (m_minimumValuesGrid != null)
            {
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

            m_mainHorizontalScrollBar = (ScrollBar)GetTemplateChild(PART_MainHorizontalScrollBar);
            if (m_mainHorizontalScrollBar != null)
            {
                m_mainHorizontalScrollBar.Scroll += m_mainHorizontalScrollBar_Scroll;
                m_mainHorizontalScrollBar.ValueChanged += m_mainHorizontalScrollBar_ValueChanged;
            }
        }

        /// <summary>
        /// Marks the scroll bar enabled state dirty before the base class reacts to the new table,
        /// so the enabled state is recomputed for it.
        /// </summary>
        protected override void OnMetricTableChanged(MetricTable newValue)
        {
            SetDirty(DirtyFlags.ScrollBarEnabledState);

            base.OnMetricTableChanged(newValue);
        }

        protected override void OnShowLapPerformanceChanged()
        {
            // Auto lets the column size to its content when lap performance is shown, and a zero
            // width hides it without removing the column.
            m_lapPerformanceColumn.Width = ShowLapPerformance ? GridLength.Auto : new GridLength(0);

            base.OnShowLapPerformanceChanged();
        }

        protected override void UpdateScrollBarEnabledState(bool enable)
        {
            // In this vertical layout, only the main vertical bar is enabled or disabled by the
            // base class's request.
            MainVerticalScrollBar.IsEnabled = enable;
        }

        /// <summary>
        /// Keeps one HeaderGridWidthChanged subscription per child in the collection, then resizes
        /// the outing names column to the widest child header.
        /// </summary>
        private void TimeRegionsMetricsControls_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    // Iterates a copy because the loop removes entries from the same list, and
                    // changing a List during foreach would throw.
                    foreach (TimeRegionsMetricsVerticalControl subscribedTimeRegionsMetricsControl in m_subscribedTimeRegionsMetricsControls.ToList())
                    {
                        subscribedTimeRegionsMetricsControl.HeaderGridWidthChanged -= timeRegionsMetricsControl_HeaderGridWidthChanged;
                        m_subscribedTimeRegionsMetricsControls.Remove(subscribedTimeRegionsMetricsControl);
                    }
                    foreach (TimeRegionsMetricsVerticalControl timeRegionsMetricsControl in TimeRegionsMetricsControls)
                    {
                        timeRegionsMetricsControl.HeaderGridWidthChanged += timeRegionsMetricsControl_HeaderGridWidthChanged;
                        m_subscribedTimeRegionsMetricsControls.Add(timeRegionsMetricsControl);
                    }
                    break;

                // Add, Remove, Replace and Move all arrive here; a Move lists the item in both
                // OldItems and NewItems, so it is unsubscribed and then subscribed again, which
                // leaves it with a single subscription.
                default:
                    if (e.OldItems != null)
                    {
                        foreach (TimeRegionsMetricsVerticalControl oldItem in e.OldItems)
                        {
                            oldItem.HeaderGridWidthChanged -= timeRegionsMetricsControl_HeaderGridWidthChanged;
                            m_subscribedTimeRegionsMetricsControls.Remove(oldItem);
                        }
                    }

                    if (e.NewItems != null)
                    {
                        foreach (TimeRegionsMetricsVerticalControl newItem in e.NewItems)
                        {
                            newItem.HeaderGridWidthChanged += timeRegionsMetricsControl_HeaderGridWidthChanged;
                            m_subscribedTimeRegionsMetricsControls.Add(newItem);
                        }
                    }
                    break;
            }
            
            // Max throws on an empty sequence, so an empty collection falls back to the column's
            // MinWidth.
            if (TimeRegionsMetricsControls.Any() == false)
            {
                m_outingNamesColumn.Width = new GridLength(m_outingNamesColumn.MinWidth);
            }
            else
            {
                m_outingNamesColumn.Width = new GridLength(TimeRegionsMetricsControls.Max(t => t.HeaderGridWidth));
            }
        }

        private void timeRegionsMetricsControl_HeaderGridWidthChanged(object sender, EventArgs e)
        {
            // A child is subscribed only while it is in the collection, so Max always has at least
            // one element when this handler runs.
            m_outingNamesColumn.Width = new GridLength(TimeRegionsMetricsControls.Max(t => t.HeaderGridWidth));
        }

        private void TopLevelBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetDirty(DirtyFlags.ColumnsOrRows);
        }

        /// <summary>
        /// Runs when ColumnsOrRows is dirty. It refreshes the measured name cell width, then
        /// recomputes the value area width, which also syncs the horizontal bar, and finally syncs
        /// the vertical bar.
        /// </summary>
        protected override void UpdateColumnsOrRows()
        {
            //"force" to ensure that the layout is update currently
            this.UpdateLayout();

            //////////// calculate renderer widths /////////////////

            //Find any item in the list view to calculate the column widths    
            ListViewItem listViewItem = null;
            int itemsCount = MetricNamesListView.Items.Count;
            if (itemsCount > 0)
            {
                // Takes the container at index 0 as a sample width for every item;
                // ContainerFromIndex returns null when that container has not been generated.
                listViewItem = MetricNamesListView.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
            }

            double newRenderWidth = (listViewItem != null) ? listViewItem.ActualWidth : double.NaN;
            // Accepts the new width only when either value is NaN or they differ by more than one
            // pixel; 100 to 100.6 keeps 100, while 100 to 102 stores 102, which keeps sub-pixel
            // jitter from causing layout churn.
            if (double.IsNaN(newRenderWidth) 
                || double.IsNaN(m_nameRowCellWidth) 
                || Math.Abs(m_nameRowCellWidth - newRenderWidth) > 1.0)
            {
                m_nameRowCellWidth = newRenderWidth;
            }
      
            UpdateValueAreaWidth();

            UpdateVerticalScrollBarProperties();
        }

        private void MetricNamesScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Skipped while a columns-or-rows update is pending, because that update ends by
            // refreshing the scroll bars itself.
            if (IsDirty(DirtyFlags.ColumnsOrRows) == false)
            {
                UpdateHorizontalScrollBarProperties();
            }
        }

        /// <summary>
        /// All five statistic grids send their preview mouse-down to the shared
        /// HandlePreviewMouseDown in the same way.
        /// </summary>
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
        /// As with the names viewer, the sync waits while a columns-or-rows update is pending.
        /// </summary>
        private void m_verticalScrollViewer_ScrollChanged (object sender, ScrollChangedEventArgs e)
        {
            if (IsDirty(DirtyFlags.ColumnsOrRows) == false)
            {
                UpdateVerticalScrollBarProperties();
            }
        }

        /// <summary>
        /// Adds the fixed columns, cell width × item count and the vertical bar width. If that sum
        /// exceeds TopLevelBorder, it fixes the list width to whatever space remains. Example:
        /// border 800, outing 150, region 100, lap 0, bar 17, 10 items of 60 gives 867, which
        /// exceeds 800, so the width becomes 800 − 267 = 533. With a border of 900, the width stays
        /// NaN, which means auto.
        /// </summary>
        private void UpdateValueAreaWidth()
        {
            // Flushes pending layout so the ActualWidth values read below reflect the current
            // columns.
            this.UpdateLayout();

            double outingNamesColumnWidth = m_outingNamesColumn.ActualWidth;
            double regionNamesColumnWidth = (ShowRegionHeaders 
                ? m_regionNamesColumn.ActualWidth 
                : 0);
            double lapPerformanceColumnWidth = (ShowLapPerformance 
                ? m_lapPerformanceColumn.ActualWidth 
                : 0);
            double exactValueAreaWidth = outingNamesColumnWidth
                + regionNamesColumnWidth
                + lapPerformanceColumnWidth
                + (m_nameRowCellWidth
                    * MetricNamesListView.Items.Count)
                + MainVerticalScrollBar.ActualWidth;


            double newValueAreaWidth = Double.NaN;
            //set static width only when value area is slightly less than parent container (via experiment)
            if (TopLevelBorder.ActualWidth < exactValueAreaWidth)
            {
                newValueAreaWidth = TopLevelBorder.ActualWidth
                 - (outingNamesColumnWidth
                + regionNamesColumnWidth
                + lapPerformanceColumnWidth
                + MainVerticalScrollBar.ActualWidth);
                // A border narrower than the fixed columns would give a negative width, which is
                // not a valid Width, so it is clamped to zero.
                if (newValueAreaWidth < 0)
                {
                    newValueAreaWidth = 0;
                }
            }
            else
            {
                //otherwise make sure to be in auto mode
            }

            //only change if the value changed by more than 1 pixel
            if (MetricNamesListView.Width != ValueAreaWidth 
                || double.IsNaN(ValueAreaWidth)
                || double.IsNaN(newValueAreaWidth)
                || Math.Abs(ValueAreaWidth - newValueAreaWidth) > 1.0)
            {
                MetricNamesListView.Width = newValueAreaWidth;
                ValueAreaWidth = newValueAreaWidth;
            }

            // Runs after the width change so that the mirrored range reflects the new viewport.
            UpdateHorizontalScrollBarProperties();
        }

        private void UpdateHorizontalScrollBarProperties()
        {
            // The main bar and the names viewer come from the template and may be missing, in
            // which case there is nothing to mirror.
            if (MetricNamesScrollViewer == null
                || m_mainHorizontalScrollBar == null)
            {
                return;
            }

            // Copies the range of the names viewer's own scroll bar, so dragging the main bar
            // covers the same offsets.
            m_mainHorizontalScrollBar.ViewportSize = MetricNamesScrollBar.ViewportSize;
            m_mainHorizontalScrollBar.Minimum = MetricNamesScrollBar.Minimum;
            m_mainHorizontalScrollBar.Maximum = MetricNamesScrollBar.Maximum;

            // The bar shows only when the content is wider than the viewport; Hidden, unlike
            // Collapsed, keeps the bar's layout space so the columns do not shift.
            Visibility newVisibility = (MetricNamesScrollViewer.ExtentWidth > MetricNamesScrollViewer.ViewportWidth)
                ? Visibility.Visible
                : Visibility.Hidden;
            m_mainHorizontalScrollBar.Visibility = newVisibility;
            if (newVisibility != Visibility.Visible)
            {
                // When the bar hides, every viewer is scrolled back to zero so no content stays
                // scrolled out of reach.
                m_mainHorizontalScrollBar.Value = 0;
                SetScrollViewersHorizontalOffset(m_mainHorizontalScrollBar.Value);
            }
        }

        private void UpdateVerticalScrollBarProperties()
        {
            if (m_verticalScrollViewer == null
                || MainVerticalScrollBar == null)
            {
                return;
            }

            // Mirrors the inner viewer's bar, found in OnApplyTemplate, so MainVerticalScrollBar
            // spans the same offsets.
            MainVerticalScrollBar.ViewportSize = m_verticalScrollViewerScrollBar.ViewportSize;
            MainVerticalScrollBar.Minimum = m_verticalScrollViewerScrollBar.Minimum;
            MainVerticalScrollBar.Maximum = m_verticalScrollViewerScrollBar.Maximum;

            Visibility newVisibility = (m_verticalScrollViewer.ExtentHeight > m_verticalScrollViewer.ViewportHeight)
                ? Visibility.Visible
                : Visibility.Hidden;
            MainVerticalScrollBar.Visibility = newVisibility;
            if (newVisibility != Visibility.Visible)
            {
                // Resets to the top when everything fits, for the same reason as the horizontal
                // reset.
                MainVerticalScrollBar.Value = 0;
                SetScrollViewersVerticalOffset(MainVerticalScrollBar.Value);
            }
        }

        /// <summary>
        /// Scroll reports user drags and clicks on the bar, and ValueChanged also covers values set
        /// from code; both push the value to every viewer.
        /// </summary>
        private void m_mainHorizontalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            SetScrollViewersHorizontalOffset(m_mainHorizontalScrollBar.Value);
        }

        private void m_mainHorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetScrollViewersHorizontalOffset(m_mainHorizontalScrollBar.Value);
        }

        /// <summary>
        /// Wheel input over the inner viewer is redirected so that MainVerticalScrollBar handles
        /// the scrolling.
        /// </summary>
        private void m_verticalScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            //prevent vertical scrolling and send to main vertical scroll bar
            if (e.Handled == false
                && MainVerticalScrollBar != null
                && MainVerticalScrollBar.IsEnabled)
            {
                // Marking the original event handled stops the inner viewer from scrolling itself.
                e.Handled = true;

                // A fresh event with the same device, timestamp and delta is raised on the main
                // bar, with the inner viewer as its source.
                RoutedEventArgs previewMouseWheelRoutedEvent = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = UIElement.PreviewMouseWheelEvent,
                    Source = sender
                };
                MainVerticalScrollBar.RaiseEvent(previewMouseWheelRoutedEvent);
            }
        }

        /// <summary>
        /// Keeps the names viewer and all five statistic viewers at the same horizontal offset; the
        /// null-conditional calls skip any viewer that is absent.
        /// </summary>
        private void SetScrollViewersHorizontalOffset(double offset)
        {
            MetricNamesScrollViewer?.ScrollToHorizontalOffset(offset);
            MinimumValuesScrollViewer?.ScrollToHorizontalOffset(offset);
            MaximumValuesScrollViewer?.ScrollToHorizontalOffset(offset);
            AverageValuesScrollViewer?.ScrollToHorizontalOffset(offset);
            MeanValuesScrollViewer?.ScrollToHorizontalOffset(offset);
            TotalValuesScrollViewer?.ScrollToHorizontalOffset(offset);
        }

        /// <summary>
        /// Vertical scrolling moves only the single inner viewer, which holds all the rows.
        /// </summary>
        protected override void SetScrollViewersVerticalOffset(double offset)
        {
            m_verticalScrollViewer?.ScrollToVerticalOffset(offset);
        }

        /// <summary>
        /// Statistics are shown only when EnableDataSelectionStats is on, a table exists and that
        /// table enables the particular statistic; the callback passes each resulting visibility
        /// back into the matching *Visible property.
        /// </summary>
        protected override void UpdateStatisticsVisibility()
        {
            MetricTable metricTable = MetricTable;
            bool useStats = (EnableDataSelectionStats && metricTable != null);
            m_minimumValuesGrid.SetIsVisible(useStats && metricTable.ShowMinimum, b => MinimumValuesVisible = b);
            m_maximumValuesGrid.SetIsVisible(useStats && metricTable.ShowMaximum, b => MaximumValuesVisible = b);
            m_averageValuesGrid.SetIsVisible(useStats && metricTable.ShowAverage, b => AverageValuesVisible = b);
            m_meanValuesGrid.SetIsVisible(useStats && metricTable.ShowMean, b => MeanValuesVisible = b);
            m_totalValuesGrid.SetIsVisible(useStats && metricTable.ShowTotal, b => TotalValuesVisible = b);
        }

        #endregion
        #region Report Item Methods

        /// <summary>
        /// Scrolls so that a row of the given child sits at the top. It takes the child's Y
        /// position within the inner viewer's content, adds index × 16.5, and sets
        /// MainVerticalScrollBar to that sum; for example, a child at 200 with index 3 gives 249.5.
        /// Indexes at or past the row count are ignored.
        /// </summary>
        public void ScrollToTimeRegion(TimeRegionsMetricsVerticalControl timeRegionsMetricsControl, int timeRegionIndex)
        {
            int rowCount = timeRegionsMetricsControl.TimeRegionNames.Count;
            if (rowCount > 0
                && rowCount > timeRegionIndex)
            {
                double rowYOffset = timeRegionIndex * s_metricOverviewReportRowHeight;

                try
                {
                    // TransformToAncestor throws ArgumentException when the content is not a
                    // Visual, and InvalidOperationException when the child is not under it; both
                    // cases are caught below and leave the scroll position unchanged.
                    GeneralTransform generalTransform = timeRegionsMetricsControl.TransformToAncestor(m_verticalScrollViewer.Content as Visual);
                    double controlYOffset = generalTransform.Transform(new Point()).Y;

                    MainVerticalScrollBar.Value = controlYOffset + rowYOffset;
                }
                catch (ArgumentException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }
        }
        #endregion
    }
}
