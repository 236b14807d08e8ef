/*
 * View model that turns one metric of a data selection item into one formatted value per time
 * region, plus summary statistics, for display in a grid. The constructor subscribes to the item,
 * to its DataSelection, to the resolved Metric and to that metric's Scalar. Those events drive
 * UpdateValues, either directly or, for data and availability changes, deferred onto the
 * dispatcher. Another instance may be set as the datum; values and statistics then become
 * differences from it, and the datum's ValuesChanged triggers recomputation. Dispose detaches all
 * these subscriptions and drops the metric.
 */
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.Metrics;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Handler = System.EventHandler;

namespace DordaVio.Toolbox.Displays.ViewModels
{
    public class TimeRegionsMetricViewModel : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Used only to convert a datum's baseline numbers into this metric's unit when comparing.
        /// </summary>
        static readonly UnitsDatabase s_unitsDatabase = new UnitsDatabase();

        Metric m_metric;
        DataSelectionItem m_dataSelectionItem;
        DataSelection m_dataSelection;
        Scalar m_scalar;
        Brush m_minValueBrush;
        Brush m_maxValueBrush;
        /// <summary>
        /// Unformatted number per time region, in region order, with NaN where there is none; when
        /// a datum is set, these are already differences from it.
        /// </summary>
        Collection<double> m_siValues = new Collection<double>();
        /// <summary>
        /// While false, UpdateValues does nothing; setting it back to true recomputes at once.
        /// </summary>
        bool m_allowDataRefreshing = true;
        /// <summary>
        /// Set when a dispatcher update is queued, so repeated change events queue at most one;
        /// cleared at the end of a completed UpdateValues pass.
        /// </summary>
        bool m_updateValuesPending;
        /// <summary>
        /// Blocks re-entry into UpdateValues. If the datum is this instance itself, assigning
        /// Values raises its own ValuesChanged, which calls UpdateValues again; this flag is still
        /// true at that moment and stops the recursion.
        /// </summary>
        bool m_updating;
        TimeRegionsMetricViewModel m_datumTimeRegionsMetricViewModel;
        bool m_isDataAvailable;
        Collection<MetricValueData> m_values = new Collection<MetricValueData>();
        
        internal TimeRegionsMetricViewModel(DataSelectionItem dataSelection, QuantifiedName quantifiedName, Brush minValueBrush = null, Brush maxValueBrush = null)
        {
            this.QuantifiedName = quantifiedName;
            // QuantifiedName is assigned before this check, but no event is hooked until the item
            // is known to be non-null.
            if (dataSelection == null)
                throw new ArgumentNullException(nameof(dataSelection));

            m_dataSelectionItem = dataSelection;
            m_dataSelectionItem.SelectedMetricsChanged += m_dataSelectionItem_SelectedMetricsChanged;
            m_dataSelectionItem.DataChanged += m_dataSelectionItem_DataChanged;            
            m_dataSelection = m_dataSelectionItem.DataSelection;
            m_dataSelection.Terminating += m_dataSelection_Terminating;
            m_dataSelection.TimeRegionsChanged += m_dataSelection_TimeRegionsChanged;

            // Metric & scalar properties are determined by the selected metric name.  Set the Metric property, which may alter the Scalar property.
            // If this is the case, the dependent properties' values will already have been updated.
            this.Metric = m_dataSelectionItem.GetMetric(quantifiedName);

            // The brushes go straight into the fields, so no PropertyChanged is raised during
            // construction.
            m_minValueBrush = minValueBrush;
            m_maxValueBrush = maxValueBrush;
            
            // Both steps read the metric resolved above, so they must follow the Metric
            // assignment; this also makes a new instance populated before any event arrives.
            UpdateAvailability();
            UpdateValues();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches from the data selection and its item, releases the metric and scalar, and
        /// unhooks the datum. Clearing the datum runs UpdateValues, which then finds no item and
        /// returns.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(disposing)
            {
                CleanUpDataSelection();
                DatumTimeRegionsMetricViewModel = null;                
            }
        }

        /// <summary>
        /// Cached once and shared by all instances, so raising the notification allocates no new
        /// event args.
        /// </summary>
        static readonly PropertyChangedEventArgs s_isDataAvailablePropertyChanged = new PropertyChangedEventArgs(nameof(IsDataAvailable));

        public QuantifiedName QuantifiedName { get; }

        public string Name => this.QuantifiedName.Name;

        /// <summary>
        /// Raises both the plain event and PropertyChanged, and does so only when the value
        /// actually changes.
        /// </summary>
        public bool IsDataAvailable
        {
            get => m_isDataAvailable;
            private set
            {
                if (value != m_isDataAvailable)
                {
                    m_isDataAvailable = value;
                    OnIsDataAvailableChanged();
                }
            }
        }

        public event Handler IsDataAvailableChanged;
        private void OnIsDataAvailableChanged()
        {
            this.IsDataAvailableChanged?.Invoke(this, EventArgs.Empty);
            this.OnPropertyChanged(s_isDataAvailablePropertyChanged);
        }

        public Scalar Scalar => m_scalar;

        public DataSelectionItem DataSelectionItem => m_dataSelectionItem;

        /// <summary>
        /// Formatted summary statistics, written by UpdateStatistics during UpdateValues; their
        /// setters raise no change notification of their own.
        /// </summary>
        public string MinimumValue { get; private set; }

        public string MaximumValue { get; private set; }

        public string AverageValue { get; private set; }

        public string MeanValue { get; private set; }
        
        public string TotalValue { get; private set; }

        /// <summary>
        /// UpdateValues always assigns a new collection rather than mutating this one, so each pass
        /// is one reference change that raises ValuesChanged and PropertyChanged.
        /// </summary>
        public Collection<MetricValueData> Values
        {
            get { return m_values; }
            private set
            {
                if (value != m_values)
                {
                    m_values = value;
                    this.OnValuesChanged();
                }
            }
        }

        static readonly PropertyChangedEventArgs s_valuesPropertyChanged = new PropertyChangedEventArgs(nameof(Values));
        public event Handler ValuesChanged;
        private void OnValuesChanged()
        {
            this.ValuesChanged?.Invoke(this, EventArgs.Empty);
            this.OnPropertyChanged(s_valuesPropertyChanged);
        }
        
        /// <summary>
        /// Private, yet read through the datum instance in UpdateValues, because access is granted
        /// per class.
        /// </summary>
        Collection<double> SIValues => m_siValues;

        public System.Collections.Generic.IEnumerable<TimeRegion> TimeRegions => this.DataSelectionItem.TimeRegions;

        /// <summary>
        /// Swapping moves the ValuesChanged subscription to the new datum and recomputes
        /// immediately; null turns comparison off. Assigning the instance itself keeps absolute
        /// values, because UpdateValues ignores a self-datum.
        /// </summary>
        public TimeRegionsMetricViewModel DatumTimeRegionsMetricViewModel
        {
            get => m_datumTimeRegionsMetricViewModel;
            set
            {
                if (value != m_datumTimeRegionsMetricViewModel)
                {
                    if (m_datumTimeRegionsMetricViewModel != null)
                        m_datumTimeRegionsMetricViewModel.ValuesChanged -= m_datumTimeRegionsMetricViewModel_ValuesChanged;

                    m_datumTimeRegionsMetricViewModel = value;

                    if (m_datumTimeRegionsMetricViewModel != null)
                        m_datumTimeRegionsMetricViewModel.ValuesChanged += m_datumTimeRegionsMetricViewModel_ValuesChanged;

                    this.UpdateValues();
                }
            }
        }

        /// <summary>
        /// Changing the metric first disposes the old scalar, then moves the Terminating and
        /// AvailabilityChanged subscriptions to the new metric. It takes the new metric's Data as
        /// the scalar and aligns the scalar's time region before listening for its termination.
        /// Assigning the same metric does nothing.
        /// </summary>
        Metric Metric
        {
            get => m_metric;

            set
            {
                if (value != m_metric)
                {
                    if (m_scalar != null)
                    {
                        m_scalar.Terminating -= m_scalar_Terminating;
                        m_scalar.Dispose();
                        m_scalar = null;
                    }

                    if (m_metric != null)
                    {
                        m_metric.AvailabilityChanged -= Metric_AvailabilityChanged;
                        m_metric.Terminating -= Metric_Terminating;
                    }

                    m_metric = value;

                    if (m_metric != null)
                    {
                        m_metric.Terminating += Metric_Terminating;
                        m_metric.AvailabilityChanged += Metric_AvailabilityChanged;

                        m_scalar = this.Metric.Data;
                        if (m_scalar != null)
                        {
                            this.UpdateScalarTimeRegion();
                            m_scalar.Terminating += m_scalar_Terminating;
                        }
                    }
                }
            }
        }

        public Brush MinValueBrush
        {
            get => m_minValueBrush;
            set
            {
                if (m_minValueBrush != value)
                {
                    m_minValueBrush = value;
                    this.OnPropertyChanged(nameof(this.MinValueBrush));
                }
            }
        }

        public Brush MaxValueBrush
        {
            get => m_maxValueBrush;
            set
            {
                if (m_maxValueBrush != value)
                {
                    m_maxValueBrush = value;
                    this.OnPropertyChanged(nameof(this.MaxValueBrush));
                }
            }
        }

        /// <summary>
        /// Turning it off suspends UpdateValues; turning it back on runs one update immediately to
        /// catch up on anything skipped.
        /// </summary>
        internal bool AllowDataRefreshing
        {
            set
            {
                if (value != m_allowDataRefreshing)
                {
                    m_allowDataRefreshing = value;
                    if (m_allowDataRefreshing)
                        this.UpdateValues();
                }
            }
            get => m_allowDataRefreshing;
        }

        /// <summary>
        /// Termination of the data selection releases every subscription except the datum's.
        /// </summary>
        void m_dataSelection_Terminating(object sender, EventArgs e)
        {
            CleanUpDataSelection();
        }

        /// <summary>
        /// Only re-spans the scalar; this handler starts no recomputation of values.
        /// </summary>
        void m_dataSelection_TimeRegionsChanged(object sender, EventArgs e)
        {
            this.UpdateScalarTimeRegion();
        }

        /// <summary>
        /// Clearing Metric disposes its scalar and unhooks both; values are not recomputed here.
        /// </summary>
        void Metric_Terminating(object sender, EventArgs e)
        {
            this.Metric = null;
        }

        /// <summary>
        /// Deferred through the dispatcher, so a burst of data changes collapses into one update.
        /// </summary>
        void m_dataSelectionItem_DataChanged(object sender, EventArgs e)
        {            
            this.BeginInvokeUpdateValues();
        }
        
        /// <summary>
        /// Availability is updated at once; values are updated later through the dispatcher.
        /// </summary>
        private void Metric_AvailabilityChanged(object sender, EventArgs e)
        {
            this.UpdateAvailability();
            this.BeginInvokeUpdateValues();
        }

        private void UpdateAvailability()
        {
            this.IsDataAvailable = this.Metric.Availability != DataAvailability.NotAvailable;
        }

        /// <summary>
        /// If the same metric resolves again, the setter does nothing and only the values are
        /// recomputed, synchronously.
        /// </summary>
        void m_dataSelectionItem_SelectedMetricsChanged(object sender, EventArgs e)
        {
            this.Metric = m_dataSelectionItem.GetMetric(this.QuantifiedName);
            this.UpdateValues();
        }

        /// <summary>
        /// Unlike the Metric setter, this drops the scalar without calling Dispose on it, then
        /// recomputes.
        /// </summary>
        private void m_scalar_Terminating(object sender, EventArgs e)
        {
            CleanupScalar();
            UpdateValues();
        }

        void m_datumTimeRegionsMetricViewModel_ValuesChanged(object sender, EventArgs e)
        {
            this.UpdateValues();
        }

        /// <summary>
        /// Queues on the application's dispatcher, so the update runs there whatever thread raised
        /// the event.
        /// </summary>
        void BeginInvokeUpdateValues()
        {
            if (!m_updateValuesPending)
            {
                m_updateValuesPending = true;
                Application.Current.Dispatcher.BeginInvoke(new Action(UpdateValues));
            }
        }

        /// <summary>
        /// Builds fresh collections with one entry per time region: the formatted text, with an
        /// optional highlight brush, in Values, and the unformatted number in m_siValues. Nothing
        /// runs while refreshing is off, after cleanup has cleared the item, or while a pass is
        /// already underway.
        /// </summary>
        public void UpdateValues()
        {
            if (this.m_allowDataRefreshing)
            {
                var dataSelection = this.DataSelectionItem;
                if (dataSelection != null)
                {
                    if (!m_updating)
                    {
                        m_updating = true;
                        var values = new Collection<MetricValueData>();
                        var siValues = new Collection<double>();

                        // The item must also implement ITableDataSelectionItem; otherwise the cast
                        // throws.
                        var table = ((ITableDataSelectionItem)dataSelection).Table;
                        int metricIndex = dataSelection.GetIndexOfMetric(this.Metric);
                        var timeEventsDataSelection = dataSelection as BetweenEventsDataSelectionItem;
                        // Values exist only when the metric is found in the item and, for a
                        // between-events item, events are defined. Otherwise every region gets the
                        // NoValue text and a NaN number.
                        bool hasProperties = metricIndex >= 0 && (timeEventsDataSelection == null || timeEventsDataSelection.AreEventsDefined);
                        if (dataSelection.TimeRegions != null)
                        {
                            int datumIndex = 0;
                            // Zero without a datum, so every comparison falls into the NaN branch
                            // below.
                            int datumCount = this.DatumTimeRegionsMetricViewModel?.SIValues.Count ?? 0;

                            bool useComparisonValues = this.DatumTimeRegionsMetricViewModel != null && this.DatumTimeRegionsMetricViewModel != this;
                            // Update the statistics, according as the regions are being compared or not.  If they are being compared,
                            // range/min/max statistics won't actually make much sense and so are replaced by the comparison values, rather
                            // than the true calculated value.
                            this.UpdateStatistics(useComparisonValues);

                            bool hasMultipleTimeRegions = dataSelection.TimeRegions.Length > 1;

                            foreach (var timeRegion in dataSelection.TimeRegions)
                            {

                                // datumIndex doubles as the region index, so region i is compared
                                // with the datum's i-th number.
                                double metricValue = hasProperties ? dataSelection.GetMetricValue(metricIndex, datumIndex) : double.NaN;
                                double displayUnitMinusBaselineMetricValue = double.NaN;

                                // Example: a value of 12 against a baseline of 10 stores 2. The
                                // display text instead uses this region's display-unit value minus
                                // 10 converted from default(Unit) into the metric's unit.
                                if (!double.IsNaN(metricValue) && useComparisonValues)
                                {
                                    if (datumIndex < datumCount)
                                    {
                                        double baselineValue = this.DatumTimeRegionsMetricViewModel.SIValues[datumIndex];
                                        metricValue -= baselineValue;
                                        displayUnitMinusBaselineMetricValue = dataSelection.GetMetricValueInDisplayUnit(metricIndex, datumIndex);
                                        double convertedBaselineValue = s_unitsDatabase.Convert(baselineValue, this.m_metric.Quantity, default(Unit), this.m_metric.Unit);
                                        displayUnitMinusBaselineMetricValue -= convertedBaselineValue;
                                    }
                                    else
                                    {
                                        // A region with no datum counterpart, such as the fourth
                                        // region against a datum holding three numbers, becomes
                                        // NaN.
                                        metricValue = double.NaN;
                                    }
                                }
                                if (hasProperties)
                                {
                                    // In comparison mode the text comes from the display-unit
                                    // difference, not from metricValue.
                                    string formattedValue = useComparisonValues ? table.FormatDisplayUnitDeltaValue(metricIndex, displayUnitMinusBaselineMetricValue, false) : table.FormatValue(metricIndex, metricValue, false);
                                    Brush metricValueBrush = null;
                                    // Highlighting applies only to absolute values across several
                                    // regions whose min and max differ. Matching is by formatted
                                    // text, so texts 3, 7, 5 with minimum 3 and maximum 7 colour
                                    // the first region with MinValueBrush and the second with
                                    // MaxValueBrush; ties all get the brush.
                                    if(!useComparisonValues && hasMultipleTimeRegions && !(MinimumValue == MaximumValue))
                                    {
                                        if(formattedValue == MinimumValue)
                                            metricValueBrush = MinValueBrush;
                                        else if(formattedValue == MaximumValue)
                                            metricValueBrush = MaxValueBrush;
                                    }
                                    values.Add(new MetricValueData(formattedValue, metricValueBrush));
                                }
                                else
                                {
                                    values.Add(new MetricValueData(Properties.Resources.NoValue, null));
                                }
                                // The number is stored even when NoValue text is shown, so those
                                // regions hold NaN here.
                                siValues.Add(metricValue);
                                ++datumIndex;
                            }
                        }
                        // m_siValues is replaced before Values is assigned, so ValuesChanged
                        // handlers, such as a view model that uses this one as its datum, read the
                        // new numbers.
                        m_siValues = siValues;
                        Values = values;
                        m_updating = false;
                        m_updateValuesPending = false;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when TimeRegions is an array. In comparison mode each statistic is this item's
        /// display-unit figure minus the datum item's figure for the datum's metric; when there is
        /// no datum item, the old strings stay. Otherwise Min, Max, Average and Mean are formatted
        /// from GetStatistic, while Total uses the display-unit statistic.
        /// </summary>
        void UpdateStatistics(bool useComparisonValues)
        {
            if (m_dataSelectionItem?.TimeRegions is TimeRegion[])
            {
                var table = ((ITableDataSelectionItem)m_dataSelectionItem).Table;
                // Found by name in the table's metric list; -1 when there is no metric or no
                // match.
                int metricIndex = this.Metric != null ? Array.IndexOf(table.Metrics, this.Metric.Name) : -1;
                if (useComparisonValues)
                {
                    var datum = DatumTimeRegionsMetricViewModel?.DataSelectionItem;
                    if (datum != null)
                    {
                        var datumMetric = DatumTimeRegionsMetricViewModel.Metric;
                        this.MinimumValue = table.FormatDisplayUnitDeltaValue(metricIndex, m_dataSelectionItem.GetStatisticInDisplayUnit(SummaryStatistic.Min, this.Metric) - datum.GetStatisticInDisplayUnit(SummaryStatistic.Min, datumMetric), false);
                        this.MaximumValue = table.FormatDisplayUnitDeltaValue(metricIndex, m_dataSelectionItem.GetStatisticInDisplayUnit(SummaryStatistic.Max, this.Metric) - datum.GetStatisticInDisplayUnit(SummaryStatistic.Max, datumMetric), false);
                        this.AverageValue = table.FormatDisplayUnitDeltaValue(metricIndex, m_dataSelectionItem.GetStatisticInDisplayUnit(SummaryStatistic.Average, this.Metric) - datum.GetStatisticInDisplayUnit(SummaryStatistic.Average, datumMetric), false);
                        this.MeanValue = table.FormatDisplayUnitDeltaValue(metricIndex, m_dataSelectionItem.GetStatisticInDisplayUnit(SummaryStatistic.Mean, this.Metric) - datum.GetStatisticInDisplayUnit(SummaryStatistic.Mean, datumMetric), false);
                        this.TotalValue = table.FormatDisplayUnitDeltaValue(metricIndex, m_dataSelectionItem.GetStatisticInDisplayUnit(SummaryStatistic.Total, this.Metric) - datum.GetStatisticInDisplayUnit(SummaryStatistic.Total, datumMetric), false);
                    }
                }
                else
                {
                    this.MinimumValue = table.FormatValue(metricIndex, m_dataSelectionItem.GetStatistic(SummaryStatistic.Min, this.Metric), false);
                    this.MaximumValue = table.FormatValue(metricIndex, m_dataSelectionItem.GetStatistic(SummaryStatistic.Max, this.Metric), false);
                    this.AverageValue = table.FormatValue(metricIndex, m_dataSelectionItem.GetStatistic(SummaryStatistic.Average, this.Metric), false);
                    this.MeanValue = table.FormatValue(metricIndex, m_dataSelectionItem.GetStatistic(SummaryStatistic.Mean, this.Metric), false);
                    this.TotalValue = table.FormatDisplayUnitValue(metricIndex, m_dataSelectionItem.GetStatisticInDisplayUnit(SummaryStatistic.Total, this.Metric), false);
                }
            }
        }

        /// <summary>
        /// Gives the scalar one region running from the first listed region's start to the last
        /// one's end; regions 2–5 and 8–9 give 2–9, gap included. With no regions, the old span is
        /// kept.
        /// </summary>
        void UpdateScalarTimeRegion()
        {
            if (m_scalar != null && m_dataSelection.TimeRegions.Any())
                m_scalar.TimeRegion = new TimeRegion(m_dataSelection.TimeRegions.First().Start, m_dataSelection.TimeRegions.Last().End);            
        }

        void CleanupScalar()
        {
            if (this.m_scalar != null)
            {
                this.m_scalar.Terminating -= m_scalar_Terminating;
                m_scalar = null;
            }
        }

        /// <summary>
        /// Each part is null-checked and then cleared, so a second call, such as Dispose after
        /// termination, finds nothing left to detach. It ends by clearing Metric, which disposes
        /// the scalar and unhooks the metric's events.
        /// </summary>
        void CleanUpDataSelection()
        {
            if (m_dataSelection != null)
            {
                m_dataSelection.Terminating -= m_dataSelection_Terminating;
                m_dataSelection.TimeRegionsChanged -= m_dataSelection_TimeRegionsChanged;
                m_dataSelection = null;
            }
            if(m_dataSelectionItem != null)
            {
                m_dataSelectionItem.DataChanged -= m_dataSelectionItem_DataChanged;
                m_dataSelectionItem.SelectedMetricsChanged -= m_dataSelectionItem_SelectedMetricsChanged;
                m_dataSelectionItem = null;
            }

            this.Metric = null;
        }
    }

    /// <summary>
    /// Immutable pair of display text and optional brush for one time region; the indexed
    /// converters read Value and ValueBrush from it.
    /// </summary>
    public class MetricValueData
    {
        internal MetricValueData(string value, Brush brush)
        {
            Value = value;
            ValueBrush = brush;
        }

        public string Value { get;}

        public Brush ValueBrush { get;}        
    }

}
