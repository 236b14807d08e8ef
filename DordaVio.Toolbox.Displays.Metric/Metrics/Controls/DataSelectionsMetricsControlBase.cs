/*
 * Shows per-metric summary rows (minimum, maximum, average, duration-weighted mean and total) in
 * an abstract WPF control, computed across the data selections in ItemsSource. Changes from the
 * task, the metric table, the data selection items, fonts and the property factory never refresh
 * the view directly. Each one marks bits in a DirtyFlags set through SetDirty, which queues a
 * single UpdateControl call on the dispatcher. UpdateControl then runs the marked steps in a fixed
 * order: descriptors, statistics visibility, columns or rows, statistics, and scroll bar state.
 * Derived controls supply the layout work through three abstract update methods and may extend the
 * virtual change hooks.
 */
namespace DordaVio.Toolbox.Displays.Metrics.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using DordaVio.DataAnalysis;
    using DordaVio.Toolbox.Displays.Utility;
    using DordaVio.Toolbox.Displays.ViewModels;
    using DordaVio.Toolbox.Integration;
    using DordaVio.Toolbox.Metrics;

    /// <summary>
    /// The template may supply a ListView under this name. If it is absent, OnApplyTemplate gets
    /// null and skips the mouse hook, and the rest of the control still works.
    /// </summary>
    [TemplatePart(Name = "PART_TimeRegionsControlsListView", Type = typeof(ListView))]
    public abstract class DataSelectionsMetricsControlBase : MetricsControlBase
    {
        /// <summary>
        /// Each instance gets its own collections here rather than through metadata defaults. A
        /// reference-type default in WPF metadata would be one collection shared by every instance.
        /// </summary>
        protected DataSelectionsMetricsControlBase()
        {
            MinimumValues = new ObservableCollection<string>();
            MaximumValues = new ObservableCollection<string>();
            AverageValues = new ObservableCollection<string>();
            MeanValues = new ObservableCollection<string>();
            TotalValues = new ObservableCollection<string>();
        }

        /// <summary>
        /// Some members overlap on purpose. A member that contains several bits tests true in
        /// HasFlag only when all of its bits are set.
        /// </summary>
        [Flags]
        protected enum DirtyFlags
        {
            None = 0,
            /// <summary>
            /// Descriptors covers bits 1, 4 and 8, so marking it also marks ColumnsOrRows and
            /// Statistics. A descriptor change therefore rebuilds the layout and recomputes the
            /// statistics in the same pass.
            /// </summary>
            Descriptors = 1 | 4 | 8,
            /// <summary>
            /// Covers bits 2 and 8, so showing or hiding statistic rows also recomputes the
            /// Statistics values. Marking Statistics alone (8) does not satisfy this flag.
            /// </summary>
            StatisticsVisibility = 2 | 8,
            ColumnsOrRows = 4,
            Statistics = 8,
            ScrollBarEnabledState = 16,
        }

        public static readonly DependencyProperty ShowRegionHeadersProperty =
            DependencyProperty.Register(nameof(ShowRegionHeaders), typeof(bool), typeof(DataSelectionsMetricsControlBase), new FrameworkPropertyMetadata());

        /// <summary>
        /// The key is needed to write the read-only property; the private setters below use it, and
        /// bindings read MinimumValuesProperty.
        /// </summary>
        public static readonly DependencyPropertyKey MinimumValuesPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(MinimumValues), typeof(ObservableCollection<string>), typeof(DataSelectionsMetricsControlBase), new PropertyMetadata());
        public static readonly DependencyProperty MinimumValuesProperty = MinimumValuesPropertyKey.DependencyProperty;

        public static readonly DependencyPropertyKey MaximumValuesPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(MaximumValues), typeof(ObservableCollection<string>), typeof(DataSelectionsMetricsControlBase), new PropertyMetadata());
        public static readonly DependencyProperty MaximumValuesProperty = MaximumValuesPropertyKey.DependencyProperty;

        public static readonly DependencyPropertyKey AverageValuesPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(AverageValues), typeof(ObservableCollection<string>), typeof(DataSelectionsMetricsControlBase), new PropertyMetadata());
        public static readonly DependencyProperty AverageValuesProperty = AverageValuesPropertyKey.DependencyProperty;

        public static readonly DependencyPropertyKey MeanValuesPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(MeanValues), typeof(ObservableCollection<string>), typeof(DataSelectionsMetricsControlBase), new PropertyMetadata());
        public static readonly DependencyProperty MeanValuesProperty = MeanValuesPropertyKey.DependencyProperty;

        public static readonly DependencyPropertyKey TotalValuesPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(TotalValues), typeof(ObservableCollection<string>), typeof(DataSelectionsMetricsControlBase), new PropertyMetadata());
        public static readonly DependencyProperty TotalValuesProperty = TotalValuesPropertyKey.DependencyProperty;

        public static readonly DependencyProperty RegionsHeaderTemplateProperty = DependencyProperty.Register(nameof(RegionsHeaderTemplate), typeof(DataTemplate), typeof(DataSelectionsMetricsControlBase), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty NoRegionsHeaderTemplateProperty = DependencyProperty.Register(nameof(NoRegionsHeaderTemplate), typeof(DataTemplate), typeof(DataSelectionsMetricsControlBase), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty EnableDataSelectionStatsProperty =
            DependencyProperty.Register(nameof(EnableDataSelectionStats), typeof(bool), typeof(DataSelectionsMetricsControlBase), new FrameworkPropertyMetadata(OnEnableDataSelectionStatsChanged));

        public static readonly DependencyProperty EnableAutoScrollingProperty =
            DependencyProperty.Register(nameof(EnableAutoScrolling), typeof(bool), typeof(DataSelectionsMetricsControlBase), new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty MetricHeaderTextProperty =
            DependencyProperty.Register(nameof(MetricHeaderText), typeof(IEnumerable<string>), typeof(DataSelectionsMetricsControlBase), new FrameworkPropertyMetadata());
        public static readonly DependencyProperty UseDoubleRowHeightProperty =
            DependencyProperty.Register(nameof(UseDoubleRowHeight), typeof(bool), typeof(DataSelectionsMetricsControlBase), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The setter moves the DataSelectionsChanged and time format handlers from the old task to
        /// the new one, so only the current task can mark this control dirty. Assigning the same
        /// task again does nothing.
        /// </summary>
        protected override DordaVio.DataAnalysis.Task Task
        {
            get => m_task;
            set
            {
                if (value != m_task)
                {
                    if (m_task != null)
                    {
                        m_task.DataSelectionsChanged -= m_task_DataSelectionsChanged;
                        // The handler is removed from the ADM of the old task, the same object it
                        // was added to when that task was assigned.
                        m_task.ADM.TimeFormatChanged -= m_task_ADM_TimeFormatChanged;
                    }

                    m_task = value;

                    if (m_task != null)
                    {
                        m_task.DataSelectionsChanged += m_task_DataSelectionsChanged;
                        m_task.ADM.TimeFormatChanged += m_task_ADM_TimeFormatChanged;
                    }

                    // New task data can change names and formats, so the full Descriptors set is
                    // marked, which also redoes columns and statistics.
                    SetDirty(DirtyFlags.Descriptors);
                }
            }
        }

        /// <summary>
        /// Read from the metric table rather than stored. It is false for any table that is not a
        /// TimeRegionsMetricTable, and also when no table is set.
        /// </summary>
        public bool ShowLapPerformance
        {
            get
            {
                if (m_metricTable is TimeRegionsMetricTable timeRegionsMetricTable)
                    return timeRegionsMetricTable.ShowLapPerformance;
                else
                    return false;
            }
        }
        /// <summary>
        /// The value is not a dependency property, so bindings learn of changes only through this
        /// notification, raised on table events and on table replacement.
        /// </summary>
        protected virtual void OnShowLapPerformanceChanged() { OnPropertyChanged(nameof(ShowLapPerformance)); }

        /// <summary>
        /// Null for any table that is not a TimeRegionsMetricTable; notified through
        /// OnLapPerformanceBrandedTextChanged like ShowLapPerformance.
        /// </summary>
        public string LapPerformanceBrandedText
        {
            get
            {
                if (m_metricTable is TimeRegionsMetricTable timeRegionsMetricTable)
                    return timeRegionsMetricTable.LapPerformanceBrandedText;
                else
                    return null;
            }
        }

        protected virtual void OnLapPerformanceBrandedTextChanged() { OnPropertyChanged(nameof(LapPerformanceBrandedText)); }

        public bool ShowRegionHeaders
        {
            get => (bool)GetValue(ShowRegionHeadersProperty);
            set => SetValue(ShowRegionHeadersProperty, value);
        }

        public ObservableCollection<string> MinimumValues
        {
            get => GetValue(MinimumValuesProperty) as ObservableCollection<string>;
            private set => SetValue(MinimumValuesPropertyKey, value);
        }

        public ObservableCollection<string> MaximumValues
        {
            get => GetValue(MaximumValuesProperty) as ObservableCollection<string>;
            private set => SetValue(MaximumValuesPropertyKey, value);
        }

        public ObservableCollection<string> AverageValues
        {
            get => GetValue(AverageValuesProperty) as ObservableCollection<string>;
            private set => SetValue(AverageValuesPropertyKey, value);
        }

        public ObservableCollection<string> MeanValues
        {
            get => GetValue(MeanValuesProperty) as ObservableCollection<string>;
            private set => SetValue(MeanValuesPropertyKey, value);
        }

        public ObservableCollection<string> TotalValues
        {
            get => GetValue(TotalValuesProperty) as ObservableCollection<string>;
            private set => SetValue(TotalValuesPropertyKey, value);
        }

        public DataTemplate RegionsHeaderTemplate
        {
            get => (DataTemplate)GetValue(RegionsHeaderTemplateProperty);
            set => SetValue(RegionsHeaderTemplateProperty, value);
        }

        public DataTemplate NoRegionsHeaderTemplate
        {
            get => (DataTemplate)GetValue(NoRegionsHeaderTemplateProperty);
            set => SetValue(NoRegionsHeaderTemplateProperty, value);
        }

        public bool EnableDataSelectionStats
        {
            get => (bool)GetValue(EnableDataSelectionStatsProperty);
            set => SetValue(EnableDataSelectionStatsProperty, value);
        }

        /// <summary>
        /// Static WPF callback that forwards to the instance hook so derived controls can override
        /// it.
        /// </summary>
        private static void OnEnableDataSelectionStatsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSelectionsMetricsControlBase control = (DataSelectionsMetricsControlBase)d;
            control.OnEnableDataSelectionStatsChanged();
        }

        /// <summary>
        /// Marks StatisticsVisibility, which also recomputes the values, so freshly enabled stats
        /// are filled in.
        /// </summary>
        protected virtual void OnEnableDataSelectionStatsChanged()
        {
            SetDirty(DirtyFlags.StatisticsVisibility);
        }

        public bool EnableAutoScrolling
        {
            get => (bool)GetValue(EnableAutoScrollingProperty);
            set => SetValue(EnableAutoScrollingProperty, value);
        }

        public IEnumerable<string> MetricHeaderText
        {
            get => (IEnumerable<string>)GetValue(MetricHeaderTextProperty);
            set => SetValue(MetricHeaderTextProperty, value);
        }

        public bool UseDoubleRowHeight
        {
            get => (bool)GetValue(UseDoubleRowHeightProperty);
            set => SetValue(UseDoubleRowHeightProperty, value);
        }

        /// <summary>
        /// Font changes affect only sizing, so only columns or rows are redone; descriptors and
        /// statistics stay as they are.
        /// </summary>
        protected override void OnFontPropertiesChanged()
        {
            SetDirty(DirtyFlags.ColumnsOrRows);

            base.OnFontPropertiesChanged();
        }

        /// <summary>
        /// Updates run only while the control is loaded, the display is visible and a metric table
        /// is cached. Otherwise flags accumulate in m_dirty until a later SetDirty or UpdateControl
        /// finds these conditions true.
        /// </summary>
        private bool CanUpdate => IsControlLoaded && IsDisplayVisible && m_metricTable != null;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // GetTemplateChild returns null when the template has no part with this name, and the
            // null check then leaves the list view unhooked.
            m_timeRegionsControlsListView = (ListView)GetTemplateChild(PART_TimeRegionsControlsListView);
            if (m_timeRegionsControlsListView != null)
            {
                m_timeRegionsControlsListView.PreviewMouseDown += m_timeRegionsControlsListView_PreviewMouseDown;
            }
        }

        /// <summary>
        /// Pause and real-time changes matter only for whether the user may scroll, so each marks
        /// only ScrollBarEnabledState.
        /// </summary>
        protected virtual void OnIsGlobalPauseChanged()
        {
            SetDirty(DirtyFlags.ScrollBarEnabledState);
        }

        protected virtual void OnIsRealTimeChanged()
        {
            SetDirty(DirtyFlags.ScrollBarEnabledState);
        }

        protected virtual void OnIsLocalPauseChanged()
        {
            SetDirty(DirtyFlags.ScrollBarEnabledState);
        }

        /// <summary>
        /// Handlers are removed from the previously cached table before the cache changes, so
        /// events from a replaced table stop marking this control dirty.
        /// </summary>
        protected override void OnMetricTableChanged(MetricTable newValue)
        {
            // Unsubscribe.
            if (m_metricTable != null)
            {
                m_metricTable.SingleDataSelectionModeChanged -= m_metricTable_SingleDataSelectionModeChanged;
                m_metricTable.IsGlobalPauseChanged -= m_metricTable_IsGlobalPauseChanged;
                m_metricTable.IsLocalPauseChanged -= m_metricTable_IsLocalPauseChanged;
                m_metricTable.IsRealTimeChanged -= m_metricTable_IsRealTimeChanged;

                if (m_metricTable is TimeRegionsMetricTable timeRegionsMetricTable)
                {
                    timeRegionsMetricTable.LapPerformanceBrandedTextChanged -= timeRegionsMetricTable_LapPerformanceBrandedTextChanged;
                    timeRegionsMetricTable.ShowLapPerformanceChanged -= timeRegionsMetricTable_ShowLapPerformanceChanged;
                }
            }

            // Take the new value.
            m_metricTable = MetricTable;
            // m_metricTable already holds the new table when the base runs. Anything the base
            // triggers therefore checks CanUpdate against the new table.
            base.OnMetricTableChanged(newValue);

            // Subscribe to the new value.
            if (m_metricTable != null)
            {
                m_metricTable.SingleDataSelectionModeChanged += m_metricTable_SingleDataSelectionModeChanged;
                m_metricTable.IsGlobalPauseChanged += m_metricTable_IsGlobalPauseChanged;
                m_metricTable.IsLocalPauseChanged += m_metricTable_IsLocalPauseChanged;
                m_metricTable.IsRealTimeChanged += m_metricTable_IsRealTimeChanged;

                if (m_metricTable is TimeRegionsMetricTable timeRegionsMetricTable)
                {
                    timeRegionsMetricTable.LapPerformanceBrandedTextChanged += timeRegionsMetricTable_LapPerformanceBrandedTextChanged;
                    timeRegionsMetricTable.ShowLapPerformanceChanged += timeRegionsMetricTable_ShowLapPerformanceChanged;
                }
            }

            // The lap performance values are computed from the table, so replacing the table may
            // change them without any table event.
            OnShowLapPerformanceChanged();
            OnLapPerformanceBrandedTextChanged();

            // A new table can change everything, so descriptors, which include columns and
            // statistics, are marked along with visibility and scroll state.
            SetDirty(DirtyFlags.Descriptors | DirtyFlags.StatisticsVisibility | DirtyFlags.ScrollBarEnabledState);
        }

        protected override void OnStatsVisibilityChanged()
        {
            SetDirty(DirtyFlags.StatisticsVisibility);

            base.OnStatsVisibilityChanged();
        }

        /// <summary>
        /// A different set of selections changes the aggregated values but not the descriptors, so
        /// only Statistics is marked.
        /// </summary>
        protected override void OnDataSelectionsChanged()
        {
            SetDirty(DirtyFlags.Statistics);

            base.OnDataSelectionsChanged();
        }

        protected override void OnMetricsChanged()
        {
            SetDirty(DirtyFlags.Descriptors);

            base.OnMetricsChanged();
        }

        protected override void OnMetricPropertyFactoryChanged()
        {
            SetDirty(DirtyFlags.Descriptors);

            base.OnMetricPropertyFactoryChanged();
        }

        /// <summary>
        /// Each item's data changes recompute only statistics, while a change of its selected
        /// metrics rebuilds descriptors. The matching removal happens in
        /// UnsubscribeDataSelectionItem.
        /// </summary>
        protected override void SubscribeDataSelectionItem(DataSelectionItem dataSelectionItem)
        {
            dataSelectionItem.DataChanged += dataSelectionItem_DataChanged;
            dataSelectionItem.SelectedMetricsChanged += dataSelectionItem_SelectedMetricsChanged;

            base.SubscribeDataSelectionItem(dataSelectionItem);
        }

        protected override void UnsubscribeDataSelectionItem(DataSelectionItem dataSelectionItem)
        {
            dataSelectionItem.DataChanged -= dataSelectionItem_DataChanged;
            dataSelectionItem.SelectedMetricsChanged -= dataSelectionItem_SelectedMetricsChanged;

            base.UnsubscribeDataSelectionItem(dataSelectionItem);
        }

        /// <summary>
        /// A property set change affects the values and their formatting, so only Statistics is
        /// marked; a factory property change below rebuilds descriptors.
        /// </summary>
        protected override void OnMetricPropertyFactoryPropertySetChanged(QuantifiedName key)
        {
            SetDirty(DirtyFlags.Statistics);

            base.OnMetricPropertyFactoryPropertySetChanged(key);
        }

        protected override void OnMetricPropertyFactoryPropertyChanged()
        {
            SetDirty(DirtyFlags.Descriptors);

            base.OnMetricPropertyFactoryPropertyChanged();
        }

        /// <summary>
        /// Empty hook for derived controls, called when the cached table raises
        /// SingleDataSelectionModeChanged.
        /// </summary>
        protected virtual void OnSingleDataSelectionModeChanged()
        {
        }

        /// <summary>
        /// The descriptor takes the metric's name and a display name and brush from the property
        /// set that the caller passes in.
        /// </summary>
        protected override MetricDescriptorViewModel CreateDescriptor(QuantifiedName metric, PropertySet propertySet)
        {
            return new MetricDescriptorViewModel(metric.Name)
            {
                DisplayName = propertySet.GetDisplayName(metric),
                MetricBrush = propertySet.GetBrush(),
            };
        }

        /// <summary>
        /// Flags accumulate with OR, so several changes before the dispatcher runs collapse into
        /// one UpdateControl. For example, Statistics followed by ColumnsOrRows leaves bits 4 and 8
        /// set, with a single queued call.
        /// </summary>
        protected void SetDirty(DirtyFlags flag)
        {
            m_dirty |= flag;

            // m_updatePending keeps at most one call queued. When CanUpdate is false, nothing is
            // queued and the flags wait in m_dirty.
            if (!m_updatePending && CanUpdate)
            {
                m_updatePending = true;
                Dispatcher.BeginInvoke(new Action(UpdateControl));
            }
        }

        protected bool IsDirty(DirtyFlags flag)
        {
            return m_dirty.HasFlag(flag);
        }

        /// <summary>
        /// The flags are read from a snapshot taken at the start. Clearing Descriptors also clears
        /// bits 4 and 8 in m_dirty, yet the snapshot still lets UpdateColumnsOrRows and
        /// UpdateStatistics run later in this pass.
        /// </summary>
        protected override void UpdateControl()
        {
            // The pending marker is reset before any work, so a SetDirty raised during this update
            // queues another pass instead of being dropped.
            m_updatePending = false;
            // If the control cannot update when the queued call runs, every flag stays set for a
            // later pass.
            if (CanUpdate)
            {
                var dirty = m_dirty;

                // The order matters: descriptors are rebuilt first, then visibility and layout, so
                // statistics are computed against the current displayed names and visible rows.
                if (dirty.HasFlag(DirtyFlags.Descriptors))
                {
                    UpdateDescriptors();
                    m_dirty &= ~DirtyFlags.Descriptors;
                }

                if (dirty.HasFlag(DirtyFlags.StatisticsVisibility))
                {
                    UpdateStatisticsVisibility();
                    m_dirty &= ~DirtyFlags.StatisticsVisibility;
                }

                if (dirty.HasFlag(DirtyFlags.ColumnsOrRows))
                {
                    UpdateColumnsOrRows();
                    m_dirty &= ~DirtyFlags.ColumnsOrRows;
                }

                if (dirty.HasFlag(DirtyFlags.Statistics))
                {
                    UpdateStatistics();
                    m_dirty &= ~DirtyFlags.Statistics;
                }

                if (dirty.HasFlag(DirtyFlags.ScrollBarEnabledState))
                {
                    // Scrolling is enabled when auto-scrolling is off, the table is not real-time,
                    // or either pause is on. With auto-scrolling on, real time and no pause,
                    // enable is false.
                    bool enable =
                        !EnableAutoScrolling ||
                        MetricTable?.IsRealTime == false || MetricTable.IsLocalPause || MetricTable.IsGlobalPause;

                    UpdateScrollBarEnabledState(enable);

                    m_dirty &= ~DirtyFlags.ScrollBarEnabledState;
                }
            }
        }

        /// <summary>
        /// Mouse handling lives in HandlePreviewMouseDown; this handler only forwards the list
        /// view's preview events to it.
        /// </summary>
        private void m_timeRegionsControlsListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        private void dataSelectionItem_DataChanged(object sender, EventArgs e)
        {
            SetDirty(DirtyFlags.Statistics);
        }

        private void dataSelectionItem_SelectedMetricsChanged(object sender, EventArgs e)
        {
            SetDirty(DirtyFlags.Descriptors);
        }

        private void m_task_DataSelectionsChanged(object sender, EventArgs e)
        {
            SetDirty(DirtyFlags.Descriptors);
        }

        private void m_task_ADM_TimeFormatChanged(object sender, EventArgs e)
        {
            SetDirty(DirtyFlags.Descriptors);
        }

        private void timeRegionsMetricTable_LapPerformanceBrandedTextChanged(object sender, EventArgs e)
        {
            OnLapPerformanceBrandedTextChanged();
        }

        private void timeRegionsMetricTable_ShowLapPerformanceChanged(object sender, EventArgs e)
        {
            OnShowLapPerformanceChanged();
        }

        private void m_metricTable_SingleDataSelectionModeChanged(object sender, EventArgs e)
        {
            OnSingleDataSelectionModeChanged();
        }

        private void m_metricTable_IsGlobalPauseChanged(object sender, EventArgs e)
        {
            OnIsGlobalPauseChanged();
        }

        private void m_metricTable_IsLocalPauseChanged(object sender, EventArgs e)
        {
            OnIsLocalPauseChanged();
        }

        private void m_metricTable_IsRealTimeChanged(object sender, EventArgs e)
        {
            OnIsRealTimeChanged();
        }

        /// <summary>
        /// Every collection is cleared first, so with stats disabled or no factory or table the
        /// rows end up empty. Otherwise one entry per visible statistic is added for each displayed
        /// metric that at least one selection carries. A metric that no selection has adds nothing,
        /// so a collection can hold fewer entries than DisplayedNames.
        /// </summary>
        private void UpdateStatistics()
        {
            MinimumValues.Clear();
            MaximumValues.Clear();
            AverageValues.Clear();
            MeanValues.Clear();
            TotalValues.Clear();

            if (EnableDataSelectionStats && MetricPropertyFactory != null && m_metricTable != null)
            {
                foreach (var metricName in m_metricTable.DisplayedNames)
                {
                    // Min and max start at opposite extremes so the first real value replaces
                    // them. The others start at NaN to mark that nothing has been summed yet.
                    double minValue = double.MaxValue;
                    double maxValue = double.MinValue;
                    double averageValue = double.NaN;
                    double meanValue = double.NaN;
                    double meanCount = double.NaN;
                    double totalValue = double.NaN;
                    // Counts the items that gave an average. The average is divided by this count.
                    int i = 0;

                    // Get the metric.
                    DordaVio.DataAnalysis.Metric metric = null;
                    MetricTable metricTable = null;

                    if (ItemsSource != null)
                    {
                        foreach (DataSelectionItem item in ItemsSource)
                        {
                            var dataSelection = item.DataSelection;
                            if (dataSelection != null)
                            {
                                // Compute the stats over the metric. An item without it keeps
                                // the metric of an earlier item for the formatting below.
                                var itemMetric = dataSelection.GetMetric(metricName);
                                if (itemMetric != null)
                                {
                                    metric = itemMetric;
                                    // Each item that has the metric is read as an
                                    // ITableDataSelectionItem to take its table. The table of the
                                    // last such item is used for formatting.
                                    metricTable = (item as ITableDataSelectionItem).Table;

                                    if (MinimumValuesVisible)
                                    {
                                        // NaN statistics are skipped. For example, item mins of 3,
                                        // NaN and 1 give 1.
                                        double tempValue = item.GetStatistic(SummaryStatistic.Min, metric);
                                        if (!double.IsNaN(tempValue) && tempValue < minValue)
                                        {
                                            minValue = tempValue;
                                        }
                                    }

                                    if (MaximumValuesVisible)
                                    {
                                        double tempValue = item.GetStatistic(SummaryStatistic.Max, metric);
                                        if (!double.IsNaN(tempValue) && tempValue > maxValue)
                                        {
                                            maxValue = tempValue;
                                        }
                                    }

                                    if (AverageValuesVisible)
                                    {
                                        // The average is the plain mean of the item averages, not
                                        // weighted. Averages of 4 and 8 give a sum of 12 over a
                                        // count of 2, which is 6.
                                        double tempValue = item.GetStatistic(SummaryStatistic.Average, metric);
                                        if (!double.IsNaN(tempValue))
                                        {
                                            if (double.IsNaN(averageValue))
                                            {
                                                averageValue = tempValue;
                                            }
                                            else
                                            {
                                                averageValue += tempValue;
                                            }
                                            i++;
                                        }
                                    }

                                    if (MeanValuesVisible)
                                    {
                                        double tempValue = item.GetStatistic(SummaryStatistic.Mean, metric);
                                        // The mean is weighted by duration. For example, mean 10
                                        // over 2 s and mean 20 over 3 s gives (20 + 60) / 5 = 16.
                                        double tempWeight = item.GetStatistic(SummaryStatistic.Duration, metric);

                                        if (!double.IsNaN(tempValue))
                                        {
                                            if (double.IsNaN(meanValue))
                                            {
                                                meanValue = tempValue * tempWeight;
                                                meanCount = tempWeight;
                                            }
                                            else
                                            {
                                                meanValue += tempValue * tempWeight;
                                                meanCount += tempWeight;
                                            }
                                        }
                                    }

                                    if (TotalValuesVisible)
                                    {
                                        // Totals are read already in display units and later
                                        // formatted with FormatDisplayUnitValue, unlike the other
                                        // statistics.
                                        double tempValue = item.GetStatisticInDisplayUnit(SummaryStatistic.Total, metric);

                                        if (!double.IsNaN(tempValue))
                                        {
                                            if (double.IsNaN(totalValue))
                                            {
                                                totalValue = tempValue;
                                            }
                                            else
                                            {
                                                totalValue += tempValue;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // A sentinel left unchanged means no item gave a value, so it becomes NaN for
                    // formatting.
                    if (minValue == double.MaxValue)
                    {
                        minValue = double.NaN;
                    }
                    if (maxValue == double.MinValue)
                    {
                        maxValue = double.NaN;
                    }

                    if (metric != null)
                    {
                        // The index is looked up in the metric list of the table that supplied the
                        // metric, and FormatValue uses it to pick that metric's formatting.
                        int metricIndex = Array.IndexOf(metricTable.Metrics, metric.Name);

                        if (MinimumValuesVisible)
                        {
                            MinimumValues.Add(metricTable.FormatValue(metricIndex, minValue, false));
                        }

                        if (MaximumValuesVisible)
                        {
                            MaximumValues.Add(metricTable.FormatValue(metricIndex, maxValue, false));
                        }

                        if (AverageValuesVisible)
                        {
                            // With no item averages, the count stays 0 and the result is NaN, so
                            // there is no division by zero.
                            double resultAverageValue = i > 0 ? (averageValue / i) : double.NaN;
                            AverageValues.Add(metricTable.FormatValue(metricIndex, resultAverageValue, false));
                        }

                        if (MeanValuesVisible)
                        {
                            // With no mean found, both parts are NaN and the result is NaN. The
                            // weighted example above gives 80 / 5 = 16.
                            double resultMeanValue = meanValue / meanCount;

                            MeanValues.Add(metricTable.FormatValue(metricIndex, resultMeanValue, false));
                        }

                        if (TotalValuesVisible)
                        {
                            TotalValues.Add(metricTable.FormatDisplayUnitValue(metricIndex, totalValue, false));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when the ColumnsOrRows bit is in the snapshot, which happens on font changes and
        /// on every Descriptors update.
        /// </summary>
        protected abstract void UpdateColumnsOrRows();

        protected abstract void UpdateStatisticsVisibility();

        /// <summary>
        /// Receives the flag computed in UpdateControl from auto-scrolling, real-time and pause
        /// state.
        /// </summary>
        protected abstract void UpdateScrollBarEnabledState(bool enable);

        private DordaVio.DataAnalysis.Task m_task;
        /// <summary>
        /// Pending update steps, set by SetDirty and cleared step by step in UpdateControl.
        /// </summary>
        private DirtyFlags m_dirty;
        /// <summary>
        /// True while an UpdateControl call is queued on the dispatcher.
        /// </summary>
        private bool m_updatePending;
        private const string PART_TimeRegionsControlsListView = "PART_TimeRegionsControlsListView";
        private ListView m_timeRegionsControlsListView;

        /// <summary>
        /// The table whose events are currently subscribed. OnMetricTableChanged needs it to
        /// unsubscribe when MetricTable is replaced.
        /// </summary>
        private MetricTable m_metricTable;
    }
}
