/*
 * Lays out metric statistics side by side. A names list and up to five statistic lists (minimum,
 * maximum, average, mean, total) sit inside one horizontal scroll viewer, and a single main
 * vertical scroll bar stands in for all of them. OnApplyTemplate looks up the template parts and
 * wires size, scroll, visibility and mouse handlers. Those handlers feed a few helpers that keep
 * the viewer's height, the bottom spacing and the main scroll bar's range in step with the names
 * list's inner scroll viewer. Mode, stats and descriptor changes mark columns dirty through
 * SetDirty, and UpdateColumnsOrRows then resizes every column.
 */
using DordaVio.Toolbox.Displays.Utility;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace DordaVio.Toolbox.Displays.Metrics.Controls {
    /// <summary>
    /// Each part is looked up with an as-cast, so a template that lacks a part or gives it another
    /// type leaves the matching field null rather than throwing.
    /// </summary>
    [TemplatePart(Name = PART_HorizontalScrollViewer, Type = typeof(ScrollViewer))]
    [TemplatePart(Name = PART_NamesColumn, Type = typeof(GridViewColumn))]
    [TemplatePart(Name = PART_MinimumValuesColumn, Type = typeof(GridViewColumn))]
    [TemplatePart(Name = PART_MaximumValuesColumn, Type = typeof(GridViewColumn))]
    [TemplatePart(Name = PART_AverageValuesColumn, Type = typeof(GridViewColumn))]
    [TemplatePart(Name = PART_MeanValuesColumn, Type = typeof(GridViewColumn))]
    [TemplatePart(Name = PART_TotalValuesColumn, Type = typeof(GridViewColumn))]
    public class DataSelectionsMetricsHorizontalControl : DataSelectionsMetricsControlBase {
        #region Private Members

        /// <summary>
        /// Set in OnApplyTemplate. ScrollToTimeRegion, UpdateHorizontalScrollViewerHeight,
        /// UpdateBottomSpacing and UpdateScrollBarEnabledState all read it without a null check, so
        /// they need a template that supplies it.
        /// </summary>
        private ScrollViewer m_horizontalScrollViewer;
        /// <summary>
        /// Found by name inside the horizontal viewer's own template, not this control's. Its
        /// Height sets the bottom spacing and its IsEnabled is switched in
        /// UpdateScrollBarEnabledState.
        /// </summary>
        private ScrollBar m_horizontalScrollViewerScrollBar;
        /// <summary>
        /// The names column is resized both when the names list changes size and in
        /// UpdateColumnsOrRows; the five statistic columns are resized only in UpdateColumnsOrRows.
        /// </summary>
        private GridViewColumn m_namesColumn;
        private GridViewColumn m_minimumValuesColumn;
        private GridViewColumn m_maximumValuesColumn;
        private GridViewColumn m_averageValuesColumn;
        private GridViewColumn m_meanValuesColumn;
        private GridViewColumn m_totalValuesColumn;

        #endregion Private Members

        #region Fields

        /// <summary>
        /// Registered with empty metadata, so its default is null and no change callback runs;
        /// nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty RegionsHeaderStyleProperty = DependencyProperty.Register(
                "RegionsHeaderStyle",
                typeof(Style),
                typeof(DataSelectionsMetricsHorizontalControl),
                new FrameworkPropertyMetadata());

        #endregion Fields

        #region template related

        /// <summary>
        /// These strings must equal the element names in the control template, because a mismatch
        /// makes GetTemplateChild return null without any error.
        /// </summary>
        private const string PART_HorizontalScrollViewer = "PART_HorizontalScrollViewer";
        private const string PART_NamesColumn = "PART_NamesColumn";

        private const string PART_MinimumValuesColumn = "PART_MinimumValuesColumn";
        private const string PART_MaximumValuesColumn = "PART_MaximumValuesColumn";
        private const string PART_AverageValuesColumn = "PART_AverageValuesColumn";
        private const string PART_MeanValuesColumn = "PART_MeanValuesColumn";
        private const string PART_TotalValuesColumn = "PART_TotalValuesColumn";

        static DataSelectionsMetricsHorizontalControl() {
            // This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            // This style is defined in themes\generic.xaml
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DataSelectionsMetricsHorizontalControl), new FrameworkPropertyMetadata(typeof(DataSelectionsMetricsHorizontalControl)));
        }

        #endregion template related

        #region Properties

        public Style RegionsHeaderStyle {
            get { return (Style)GetValue(RegionsHeaderStyleProperty); }
            set { SetValue(RegionsHeaderStyleProperty, value); }
        }

        protected override bool IsHorizontal {
            get { return true; }
        }

        #endregion Properties

        /// <summary>
        /// The target offset is the time-regions control's X position inside the horizontal
        /// viewer's content, plus the index times the first column's width, so every column is
        /// taken to be as wide as the first. For example, with the control at X 200, a first column
        /// of 80 and index 3, the viewer scrolls to 200 + 240 = 440. An empty collection or an
        /// index of at least Count does nothing.
        /// </summary>
        public void ScrollToTimeRegion(TimeRegionsMetricsHorizontalControl timeRegionsMetricsControl, GridViewColumnCollection columns, int timeRegionIndex) {
            if (columns.Count > 0 && columns.Count > timeRegionIndex) {
                double width = timeRegionIndex * columns[0].ActualWidth;
                try {
                    // If Content is not a Visual the argument is null, and the resulting
                    // ArgumentNullException derives from ArgumentException, so it is caught below
                    // and no scrolling happens.
                    GeneralTransform transform = timeRegionsMetricsControl.TransformToAncestor(m_horizontalScrollViewer.Content as Visual);
                    Point positionOfSelectedRegionsControl = transform.Transform(new Point());
                    m_horizontalScrollViewer.ScrollToHorizontalOffset(positionOfSelectedRegionsControl.X + width);
                }
                catch (ArgumentException) {
                    //occurs when calling TransformToAncestor: indicates that the controls are not in the same visible tree
                } catch (InvalidOperationException) {
                    //occurs when calling TransformToAncestor: indicates that the controls do not have a common ancestor within the visual tree
                }
            }
        }

        #region Overrides of MetricsControl

        public override void OnApplyTemplate() {
            // The base call comes first because the base parts used below (TopLevelBorder, the
            // list views and their scroll viewers) are read right after it.
            base.OnApplyTemplate();

            if (TopLevelBorder != null) {
                TopLevelBorder.SizeChanged += TopLevelBorder_SizeChanged;
            }

            if (MetricNamesListView != null) {
                MetricNamesListView.SizeChanged += MetricNamesListView_SizeChanged;
                MetricNamesListView.PreviewMouseWheel += MetricNamesListView_PreviewMouseWheel;
            }

            if (MetricNamesScrollViewer != null) {
                MetricNamesScrollViewer.ScrollChanged += MetricNamesScrollViewer_ScrollChanged;

                if (MetricNamesScrollBar != null) {
                    MetricNamesScrollBar.SizeChanged += MetricsNamesScrollBar_SizeChanged;
                }
            }

            m_horizontalScrollViewer = GetTemplateChild(PART_HorizontalScrollViewer) as ScrollViewer;

            if (m_horizontalScrollViewer != null) {
                // Forces the viewer's own template to build now, so the FindName below can find
                // its scroll bar before the first layout pass.
                m_horizontalScrollViewer.ApplyTemplate();

                m_horizontalScrollViewerScrollBar =
                    m_horizontalScrollViewer.Template.FindName("PART_HorizontalScrollBar", m_horizontalScrollViewer) as
                    ScrollBar;

                if (m_horizontalScrollViewerScrollBar != null) {
                    m_horizontalScrollViewerScrollBar.IsVisibleChanged += m_horizontalScrollViewerScrollBar_IsVisibleChanged;
                }
            }

            // get our columns and viewers
            m_namesColumn = GetTemplateChild(PART_NamesColumn) as GridViewColumn;

            if (MinimumValuesListView != null) {
                MinimumValuesListView.PreviewMouseWheel += MinimumValuesListView_PreviewMouseWheel;
                MinimumValuesListView.PreviewMouseDown += MinimumValuesListView_PreviewMouseDown;
            }

            m_minimumValuesColumn = GetTemplateChild(PART_MinimumValuesColumn) as GridViewColumn;
            
            if (MaximumValuesListView != null) {
                MaximumValuesListView.PreviewMouseWheel += MaximumValuesListView_PreviewMouseWheel;
                MaximumValuesListView.PreviewMouseDown += MaximumValuesListView_PreviewMouseDown;
            }

            m_maximumValuesColumn = GetTemplateChild(PART_MaximumValuesColumn) as GridViewColumn;

            if (AverageValuesListView != null) {
                AverageValuesListView.PreviewMouseWheel += AverageValuesListView_PreviewMouseWheel;
                AverageValuesListView.PreviewMouseDown += AverageValuesListView_PreviewMouseDown;
            }

            m_averageValuesColumn = GetTemplateChild(PART_AverageValuesColumn) as GridViewColumn;

            if (MeanValuesListView != null) {
                MeanValuesListView.PreviewMouseWheel += MeanValuesListView_PreviewMouseWheel;
                MeanValuesListView.PreviewMouseDown += MeanValuesListView_PreviewMouseDown;
            }

            m_meanValuesColumn = GetTemplateChild(PART_MeanValuesColumn) as GridViewColumn;


            if (TotalValuesListView != null) {
                TotalValuesListView.PreviewMouseWheel += TotalValuesListView_PreviewMouseWheel;
                TotalValuesListView.PreviewMouseDown += TotalValuesListView_PreviewMouseDown;
            }

            m_totalValuesColumn = GetTemplateChild(PART_TotalValuesColumn) as GridViewColumn;

            if (MainVerticalScrollBar != null) {
                MainVerticalScrollBar.IsVisibleChanged += MainVerticalScrollBar_IsVisibleChanged;
            }

            // Column sizing is queued only when the names list exists, because UpdateColumnsOrRows
            // resizes the names column first.
            if (MetricNamesListView != null) {
                SetDirty(DirtyFlags.ColumnsOrRows);
            }
        }

        /// <summary>
        /// These three overrides queue a column update first and then run the base handling, so the
        /// base sees the dirty flag already set.
        /// </summary>
        protected override void OnSingleDataSelectionModeChanged() {
            SetDirty(DirtyFlags.ColumnsOrRows);

            base.OnSingleDataSelectionModeChanged();
        }

        protected override void OnShowLapPerformanceChanged() {
            SetDirty(DirtyFlags.ColumnsOrRows);

            base.OnShowLapPerformanceChanged();
        }

        protected override void OnEnableDataSelectionStatsChanged() {
            SetDirty(DirtyFlags.ColumnsOrRows);

            base.OnEnableDataSelectionStatsChanged();
        }

        /// <summary>
        /// Needs both the horizontal viewer and its scroll bar to have been found. When scrolling
        /// is disabled, the viewer first jumps to its right end, so the rightmost columns stay in
        /// view while the user cannot scroll.
        /// </summary>
        protected override void UpdateScrollBarEnabledState(bool enable) {
            m_horizontalScrollViewerScrollBar.IsEnabled = enable;

            if (!enable)
                m_horizontalScrollViewer.ScrollToRightEnd();
        }

        #endregion Overrides of MetricsControl

        #region Event handler
        /// <summary>
        /// A resized outer border changes the upper limit on the horizontal viewer's height.
        /// </summary>
        private void TopLevelBorder_SizeChanged(object sender, SizeChangedEventArgs e) {
            UpdateHorizontalScrollViewerHeight();
        }

        private void MetricNamesListView_SizeChanged(object sender, SizeChangedEventArgs e) {
            UpdateHorizontalScrollViewerHeight();

            // we want to resize the column to fit the content
            // because of style indirections can't rely simply on resize - setting a new width triggers a modification
            // which triggers a sizechanged event - simply setting to auto is not enough either as it will get
            // confused with columns of changing sizes
            m_namesColumn.Resize();
        }

        /// <summary>
        /// Both this handler and MetricsNamesScrollBar_SizeChanged copy the inner names scroll
        /// bar's range onto the main vertical scroll bar.
        /// </summary>
        private void MetricNamesScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) {
            UpdateVerticalScrollBarProperties();
        }

        private void MetricNamesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            HandlePreviewMouseWheel(sender, e);
        }

        private void MinimumValuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            HandlePreviewMouseWheel(sender, e);
        }

        /// <summary>
        /// The five statistic lists share one mouse-down helper; the names list gets no mouse-down
        /// hook here.
        /// </summary>
        private void MinimumValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            HandlePreviewMouseDown(e);
        }

        private void MaximumValuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            HandlePreviewMouseWheel(sender, e);
        }

        private void MaximumValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            HandlePreviewMouseDown(e);
        }

        private void AverageValuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            HandlePreviewMouseWheel(sender, e);
        }

        private void AverageValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            HandlePreviewMouseDown(e);
        }

        private void MeanValuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            HandlePreviewMouseWheel(sender, e);
        }

        private void MeanValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            HandlePreviewMouseDown(e);
        }

        private void TotalValuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            HandlePreviewMouseWheel(sender, e);
        }

        private void TotalValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            HandlePreviewMouseDown(e);
        }

        /// <summary>
        /// Marking the wheel event handled stops the list's own scroll viewer from scrolling by
        /// itself. The copy is raised on the main vertical scroll bar with the original list as
        /// Source. Events already handled are skipped, and nothing is forwarded when the main
        /// scroll bar is missing.
        /// </summary>
        private void HandlePreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            if (!e.Handled && MainVerticalScrollBar != null) {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice,
                    e.Timestamp,
                    e.Delta) { RoutedEvent = UIElement.PreviewMouseWheelEvent, Source = sender };
                MainVerticalScrollBar.RaiseEvent(eventArg);
            }
        }

        /// <summary>
        /// Showing or hiding either scroll bar changes whether bottom spacing is needed.
        /// </summary>
        private void m_horizontalScrollViewerScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            UpdateBottomSpacing();
        }

        private void MetricsNamesScrollBar_SizeChanged(object sender, SizeChangedEventArgs e) {
            UpdateVerticalScrollBarProperties();
        }
        private void MainVerticalScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            UpdateBottomSpacing();
        }
        #endregion
        
        /// <summary>
        /// Takes the smaller of the two heights: a list of 300 inside a border of 250 gives 250. If
        /// the list's Height is unset (NaN), the comparison is false and the border's Height is
        /// used.
        /// </summary>
        private void UpdateHorizontalScrollViewerHeight() {
            m_horizontalScrollViewer.Height = MetricNamesListView.Height < TopLevelBorder.Height ? MetricNamesListView.Height : TopLevelBorder.Height;
        }
        /// <summary>
        /// Padding is added only when both scroll bars show and the horizontal bar has a numeric
        /// Height. The names list's bottom padding and the main vertical bar's bottom margin then
        /// match that height (17 gives Thickness(0,0,0,17)), so the last row and the bar end above
        /// the horizontal bar. Otherwise the padding returns to zero and the bar keeps a 2-unit
        /// bottom margin.
        /// </summary>
        private void UpdateBottomSpacing()
        {
            // Bottom spacing account for horizontal scroll bar
            if (MainVerticalScrollBar.Visibility == Visibility.Visible &&
                    m_horizontalScrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible &&
                    !Double.IsNaN(m_horizontalScrollViewerScrollBar.Height))
            {
                var spacing = new Thickness(0, 0, 0, m_horizontalScrollViewerScrollBar.Height);
                MetricNamesListView.Padding = spacing;
                MainVerticalScrollBar.Margin = spacing;
            }
            else
            {
                MetricNamesListView.Padding = new Thickness(0);
                MainVerticalScrollBar.Margin = new Thickness(0, 0, 0, 2);
            }
        }

        /// <summary>
        /// The main scroll bar takes its viewport, minimum and maximum from the names list's inner
        /// bar. It is visible only when the content is taller than the viewport: an extent of 400
        /// in a viewport of 500 hides it. Hidden, not Collapsed, keeps its layout space.
        /// </summary>
        private void UpdateVerticalScrollBarProperties() {
            //set the properties of the main scroll bar to the ones from the inner scroll bar (this is needed to calculate the scrolling behaviour)
            if (MetricNamesScrollViewer != null && MainVerticalScrollBar != null) {
                MainVerticalScrollBar.ViewportSize = MetricNamesScrollBar.ViewportSize;
                MainVerticalScrollBar.Minimum = MetricNamesScrollBar.Minimum;
                MainVerticalScrollBar.Maximum = MetricNamesScrollBar.Maximum;
                Visibility newVisibility = MetricNamesScrollViewer.ExtentHeight > MetricNamesScrollViewer.ViewportHeight ? Visibility.Visible : Visibility.Hidden;
                MainVerticalScrollBar.Visibility = newVisibility;

                //reset scroll value whenever visibility is changed
                if (newVisibility != Visibility.Visible) {
                    // Once hidden, the bar can no longer be scrolled, so its value goes back to 0
                    // and every list returns to the top together.
                    MainVerticalScrollBar.Value = 0;
                    SetScrollViewersVerticalOffset(MainVerticalScrollBar.Value);
                }
            }
        }

        /// <summary>
        /// Sends one offset to every list's scroll viewer so their rows stay aligned; the
        /// null-conditional calls skip any viewer that is missing.
        /// </summary>
        protected override void SetScrollViewersVerticalOffset(double offset) {
            MetricNamesScrollViewer?.ScrollToVerticalOffset(offset);

            MinimumValuesScrollViewer?.ScrollToVerticalOffset(offset);

            MaximumValuesScrollViewer?.ScrollToVerticalOffset(offset);

            AverageValuesScrollViewer?.ScrollToVerticalOffset(offset);

            MeanValuesScrollViewer?.ScrollToVerticalOffset(offset);

            TotalValuesScrollViewer?.ScrollToVerticalOffset(offset);
        }

        #region Overriden database related UI updates

        /// <summary>
        /// Every column field must have been found in OnApplyTemplate, since each one is resized
        /// without a null check.
        /// </summary>
        protected override void UpdateColumnsOrRows() {
            m_namesColumn.Resize();
            m_minimumValuesColumn.Resize();
            m_maximumValuesColumn.Resize();
            m_averageValuesColumn.Resize();
            m_meanValuesColumn.Resize();
            m_totalValuesColumn.Resize();
        }

        protected override void UpdateStatisticsVisibility() {
            DordaVio.Toolbox.Metrics.MetricTable lTable = MetricTable;
            // Because && stops early when lTable is null, the lines below never read lTable's
            // flags unless the table exists. Each list is shown only when stats are enabled and
            // the table's flag for that statistic is set.
            bool show = EnableDataSelectionStats && lTable != null;
            // The lambda passed along writes the chosen visibility into the matching
            // ...ValuesVisible property.
            MinimumValuesListView.SetIsVisible(show && lTable.ShowMinimum, b => MinimumValuesVisible = b);
            MaximumValuesListView.SetIsVisible(show && lTable.ShowMaximum, b => MaximumValuesVisible = b);
            AverageValuesListView.SetIsVisible(show && lTable.ShowAverage, b => AverageValuesVisible = b);
            MeanValuesListView.SetIsVisible(show && lTable.ShowMean, b => MeanValuesVisible = b);
            TotalValuesListView.SetIsVisible(show && lTable.ShowTotal, b => TotalValuesVisible = b);
        }

        /// <summary>
        /// The base decides whether the descriptor changed. Only a true result queues a column
        /// update, and that result is returned unchanged.
        /// </summary>
        protected override bool UpdateDescriptor(DordaVio.DataAnalysis.QuantifiedName key) {
            bool retVal = base.UpdateDescriptor(key);

            if (retVal) {
                SetDirty(DirtyFlags.ColumnsOrRows);
            }

            return retVal;
        }

        #endregion
    }
}
