/*
 * Exposes the values of the metrics named by an IMetricSettings object for one DataSelection,
 * split into time regions, together with summary statistics over those regions. The constructor
 * subscribes to the selection's events. Its handlers copy caption, color, start time and real-time
 * flag, rebuild the metric list, or mark the regions dirty. Subclasses supply the regions through
 * CalculateNamesAndRegions, which runs lazily on the first read of RegionNames or TimeRegions
 * while they are dirty. Metric values are cached in SI units in metric-by-region arrays and
 * statistics in metric-by-statistic arrays; metric events clear or invalidate them and raise
 * DataChanged. Dispose, or the selection terminating, unsubscribes every handler and empties the
 * metric list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DordaVio.DataAnalysis;
using DordaVio;

namespace DordaVio.Toolbox.Metrics
{
    public abstract class DataSelectionItem : IDisposable
    {
        /// <summary>
        /// Carries the indices of the regions whose cached values were invalidated. Empty leaves
        /// ChangedRegions null, which signals a general change with no region list.
        /// </summary>
        public class DataSelectionItemDataChangedEventArgs : EventArgs
        {
            internal DataSelectionItemDataChangedEventArgs(IEnumerable<int> changedRegions)
            {
                this.ChangedRegions = changedRegions;
            }

            public static DataSelectionItemDataChangedEventArgs Empty { get; } = new DataSelectionItemDataChangedEventArgs();

            private DataSelectionItemDataChangedEventArgs()
            {

            }

            public IEnumerable<int> ChangedRegions { get; }
        }

        /// <summary>
        /// StateChanged starts true and GetMetricValue clears it after every read attempt.
        /// metric_StateChanged raises DataChanged only while it is false, so several state changes
        /// between two reads give one notification.
        /// </summary>
        private class MetricInfo
        {
            public MetricInfo(Metric metric)
            {
                this.Metric = metric;
            }

            public Metric Metric { get; }
            public bool StateChanged { get; set; } = true;
        }

        /// <summary>
        /// The return value becomes HaveRegions, and GetMetricValue returns NaN while it is false.
        /// The length of regions sets the region dimension of the value cache.
        /// </summary>
        protected abstract bool CalculateNamesAndRegions(out string[,] names, out TimeRegion[] regions);

        /// <summary>
        /// settings is checked for null, but dataSelection is dereferenced below without a check,
        /// so it must not be null either.
        /// </summary>
        protected DataSelectionItem(DataSelection dataSelection, IMetricSettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            m_metricSettings = settings;
            m_dataSelection = dataSelection;

            // The same eight handlers are removed again in CleanUp.
            m_dataSelection.Terminating += this.OnDataSelectionTerminating;
            m_dataSelection.CaptionChanged += this.OnDataSelectionCaptionChanged;
            m_dataSelection.ColorChanged += this.OnDataSelectionColorChanged;
            m_dataSelection.MetricsChanged += this.OnDataSelectionMetricsChanged;
            m_dataSelection.OutingChanged += this.OnDataSelectionOutingChanged;
            m_dataSelection.OutingProperties.PropertiesChanged += this.OnDataSelectionOutingPropertiesChanged;
            m_dataSelection.TimeRegionsChanged += this.OnDataSelectionTimeRegionsChanged;
            m_dataSelection.TimesChanged += this.OnDataSelectionTimesChanged;

            m_color = dataSelection.Color;
            m_isRealTime = dataSelection.RealTime;
            this.StartTime = dataSelection.StartTime;
            // Runs last because SetMetrics needs m_dataSelection to look up the metrics. It only
            // clears the cache, so the subclass's CalculateNamesAndRegions is not called from the
            // constructor.
            this.SetMetrics(settings.Metrics);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only managed cleanup happens here; the work is the unsubscription in CleanUp.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                this.CleanUp();
        }

        public static bool ShowRegions => false;

        private DataSelection m_dataSelection;
        public DataSelection DataSelection => m_dataSelection;

        private bool m_isConnected;
        /// <summary>
        /// The setter is internal and raises IsConnectedChanged only when the value actually
        /// changes.
        /// </summary>
        public bool IsConnected
        {
            get { return m_isConnected; }
            internal set
            {
                if (m_isConnected != value)
                {
                    m_isConnected = value;
                    this.OnIsConnectedChanged();
                }
            }
        }
        public event EventHandler IsConnectedChanged;
        protected virtual void OnIsConnectedChanged()
        {
            this.IsConnectedChanged?.Invoke(this, EventArgs.Empty);
        }

        private bool m_isRealTime;
        /// <summary>
        /// Refreshed from DataSelection.RealTime by OnDataSelectionOutingChanged; the event fires
        /// only on a real change.
        /// </summary>
        public bool IsRealTime
        {
            get { return m_isRealTime; }
            private set
            {
                if (m_isRealTime != value)
                {
                    m_isRealTime = value;
                    this.OnIsRealTimeChanged();
                }
            }
        }
        public event EventHandler IsRealTimeChanged;
        protected virtual void OnIsRealTimeChanged()
        {
            this.IsRealTimeChanged?.Invoke(this, EventArgs.Empty);
        }

        private readonly IMetricSettings m_metricSettings;

        /// <summary>
        /// Set while GetMetricValue reads metric data, so that metric_DataChanged ignores any data
        /// change raised from inside that read.
        /// </summary>
        private bool m_gettingMetricValue;

        private string m_outingCaption;
        /// <summary>
        /// Cached lazily and reset to null by the caption and outing handlers so that the next read
        /// reloads it. When the selection or its outing is null, the caption is an empty string.
        /// </summary>
        public string OutingCaption
        {
            get
            {
                if (m_outingCaption == null)
                    m_outingCaption = m_dataSelection?.Outing?.Caption ?? string.Empty;
                return m_outingCaption;
            }
        }
        public event EventHandler OutingCaptionChanged;
        protected virtual void OnOutingCaptionChanged()
        {
            this.OutingCaptionChanged?.Invoke(this, EventArgs.Empty);
        }

        private Color m_color;
        public Color Color => m_color;
        public event EventHandler ColorChanged;
        protected virtual void OnColorChanged()
        {
            this.ColorChanged?.Invoke(this, EventArgs.Empty);
        }

        private string[,] m_regionNames;
        /// <summary>
        /// Names and regions are recomputed together, so reading either property makes both
        /// current. The value caches are dropped because their region dimension may change.
        /// </summary>
        public string[,] RegionNames
        {
            get
            {
                if (m_regionsDirty)
                {
                    m_haveRegions = this.CalculateNamesAndRegions(out m_regionNames, out m_regions);
                    this.ClearCache();
                    m_regionsDirty = false;
                }
                return m_regionNames;
            }
        }

        private TimeRegion[] m_regions;
        /// <summary>
        /// Same lazy recomputation as RegionNames; most value and statistic methods read this
        /// property first, which forces the regions to be computed before m_regions is used.
        /// </summary>
        public TimeRegion[] TimeRegions
        {
            get
            {
                if (m_regionsDirty)
                {
                    m_haveRegions = this.CalculateNamesAndRegions(out m_regionNames, out m_regions);
                    this.ClearCache();
                    m_regionsDirty = false;
                }
                return m_regions;
            }
        }

        private bool m_haveRegions;
        public bool HaveRegions => m_haveRegions;

        public event EventHandler RegionsChanged;

        /// <summary>
        /// Every region change also raises DataChanged with the Empty args.
        /// </summary>
        protected virtual void OnRegionsChanged()
        {
            this.RegionsChanged?.Invoke(this, EventArgs.Empty);
            this.OnDataChanged(DataSelectionItemDataChangedEventArgs.Empty);
        }

        public event EventHandler<DataSelectionItemDataChangedEventArgs> DataChanged;

        protected virtual void OnDataChanged(DataSelectionItemDataChangedEventArgs e)
        {
            this.DataChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Copied from the selection at construction and again whenever the selection's times
        /// change.
        /// </summary>
        public long StartTime { get; private set; }
        public event EventHandler StartTimeChanged;
        protected virtual void OnStartTimeChanged()
        {
            this.StartTimeChanged?.Invoke(this, EventArgs.Empty);
        }

        private readonly List<MetricInfo> m_metrics = new List<MetricInfo>();

        /// <summary>
        /// Replaces the whole list. Old metrics are unsubscribed without notification, and names
        /// for which the selection returns no metric are skipped, so metric indices follow only the
        /// names that resolved. The cache is then cleared because its metric dimension changes, and
        /// SelectedMetricsChanged is raised once.
        /// </summary>
        public void SetMetrics(IEnumerable<QuantifiedName> metrics)
        {
            this.ClearMetrics(false);
            if (m_dataSelection != null && metrics != null)
            {
                foreach (var name in metrics)
                {
                    var metric = m_dataSelection.GetMetric(name);
                    if (metric != null)
                    {
                        m_metrics.Add(new MetricInfo(metric));
                        metric.Terminating += this.metric_Terminating;
                        metric.StateChanged += this.metric_StateChanged;
                        metric.DataChanged += this.metric_DataChanged;
                    }
                }
            }
            this.ClearCache();
            this.OnSelectedMetricsChanged();
        }

        public event EventHandler SelectedMetricsChanged;
        protected virtual void OnSelectedMetricsChanged()
        {
            this.SelectedMetricsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fills a dictionary that callers can share between several items. A name already in it is
        /// skipped and does not affect this item's result, so only newly recorded metrics count. An
        /// empty metric list returns true.
        /// </summary>
        internal bool AreAllMetricsAvailable(Dictionary<QuantifiedName, DataState> states)
        {
            var retVal = true;
            foreach (var metricInfo in m_metrics)
            {
                var metric = metricInfo.Metric;
                if (!states.ContainsKey(metric.Name))
                {
                    states.Add(metric.Name, metric.State);
                    retVal &= metric.State == DataState.Available;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Pre-fills the value cache for every region of each metric whose availability is not
        /// Unavailable. Reading TimeRegions here can trigger region recomputation.
        /// </summary>
        internal void LoadData()
        {
            for (int mIndex = 0; mIndex < m_metrics.Count; mIndex++)
            {
                if (m_metrics[mIndex].Metric.Availability != DataAvailability.Unavailable)
                {
                    for (int rIndex = 0; rIndex < this.TimeRegions.Length; rIndex++)
                        this.GetMetricValue(mIndex, rIndex);
                }
            }
        }

        /// <summary>
        /// The metric is matched by reference; a metric not in this item's list gives NaN.
        /// </summary>
        public double GetStatistic(SummaryStatistic summaryStatistics, Metric metric)
        {
            double value = double.NaN;
            int metricIndex = this.GetIndexOfMetric(metric);
            if (metricIndex != -1)
                value = this.GetStatistic(summaryStatistics, metricIndex);
            return value;
        }

        /// <summary>
        /// Converts using the metric's own Quantity and Unit.
        /// </summary>
        public double GetStatisticInDisplayUnit(SummaryStatistic summaryStatistics, Metric metric)
        {
            double value = double.NaN;
            int metricIndex = this.GetIndexOfMetric(metric);
            if (metricIndex != -1)
                value = this.GetStatisticInProvidedUnit(summaryStatistics, metricIndex, metric.Quantity, metric.Unit);
            return value;
        }

        /// <summary>
        /// Unlike GetStatistic, this overload checks the index and returns NaN when it is out of
        /// range.
        /// </summary>
        public double GetStatisticInDisplayUnit(SummaryStatistic statistic, int metricIndex)
        {
            double value = double.NaN;
            if (metricIndex >= 0 && metricIndex < m_metrics.Count)
            {
                var metric = m_metrics[metricIndex].Metric;
                value = this.GetStatisticInProvidedUnit(statistic, metricIndex, metric.Quantity, metric.Unit);
            }
            return value;
        }

        /// <summary>
        /// Width of the statistic cache. Columns are indexed by (int)statistic, so every
        /// SummaryStatistic value must lie below this count.
        /// </summary>
        private static readonly int s_statsCount = Enum.GetValues(typeof(SummaryStatistic)).Length;

        /// <summary>
        /// metricIndex is not range-checked, so a bad index throws from the cache arrays. Each
        /// result is cached until the cache is cleared or metric_DataChanged invalidates that
        /// metric.
        /// </summary>
        public double GetStatistic(SummaryStatistic statistic, int metricIndex)
        {
            this.CreateCache();
            int index = (int)statistic;
            if (!m_statValid[metricIndex, index])
            {
                int count = this.TimeRegions.Length;
                switch (statistic)
                {
                    case SummaryStatistic.Min:
                        // NaN readings never compare lower, so they are skipped. If every region
                        // gives NaN, or there are no regions, the sentinel is left and becomes
                        // NaN. For example, readings 3, NaN, 5 give a Min of 3 and a Max of 5.
                        double minMetricValue = double.MaxValue;
                        for (int rIndex = 0; rIndex < count; rIndex++)
                        {
                            double val = this.GetMetricValue(metricIndex, rIndex);
                            if (val < minMetricValue)
                                minMetricValue = val;
                        }
                        if (minMetricValue == double.MaxValue)
                            minMetricValue = double.NaN;
                        m_statValues[metricIndex, index] = minMetricValue;
                        break;
                    case SummaryStatistic.Max:
                        double maxMetricValue = double.MinValue;
                        for (int rIndex = 0; rIndex < count; rIndex++)
                        {
                            double val = this.GetMetricValue(metricIndex, rIndex);
                            if (val > maxMetricValue)
                                maxMetricValue = val;
                        }
                        if (maxMetricValue == double.MinValue)
                            maxMetricValue = double.NaN;
                        m_statValues[metricIndex, index] = maxMetricValue;
                        break;
                    case SummaryStatistic.Average:
                        // A single NaN region makes Average and Total NaN. With zero regions,
                        // Average is 0/0, which is NaN.
                        double avgSum = 0;
                        for (int rIndex = 0; rIndex < count; rIndex++)
                            avgSum += this.GetMetricValue(metricIndex, rIndex);
                        m_statValues[metricIndex, index] = avgSum / count;
                        break;
                    case SummaryStatistic.Total:
                        double totalSum = 0;
                        for (int rIndex = 0; rIndex < count; rIndex++)
                            totalSum += this.GetMetricValue(metricIndex, rIndex);
                        m_statValues[metricIndex, index] = totalSum;
                        break;
                    case SummaryStatistic.Mean:
                        // The Mean is weighted by region duration in seconds. For example, 10 s at
                        // a value of 2 and 30 s at a value of 4 give (20 + 120) / 40 = 3.5. With
                        // no regions, or zero total duration, the result is NaN.
                        double mSum = 0;
                        double mSumX = 0;
                        for (int rIndex = 0; rIndex < count; rIndex++)
                        {
                            double duration = Time.ToSeconds(m_regions[rIndex].End - m_regions[rIndex].Start);
                            mSum += this.GetMetricValue(metricIndex, rIndex) * duration;
                            mSumX += duration;
                        }
                        m_statValues[metricIndex, index] = mSum / mSumX;
                        break;
                    case SummaryStatistic.Duration:
                        // Ignores metric values and sums the region lengths in seconds.
                        double tdSum = 0;
                        for (int rIndex = 0; rIndex < count; rIndex++)
                        {
                            double duration = Time.ToSeconds(m_regions[rIndex].End - m_regions[rIndex].Start);
                            tdSum += duration;
                        }
                        m_statValues[metricIndex, index] = tdSum;
                        break;
                }
                m_statValid[metricIndex, index] = true;
            }
            return m_statValues[metricIndex, index];
        }

        private static readonly UnitsDatabase s_unitsDatabase = new UnitsDatabase();

        /// <summary>
        /// Min, Max, Mean and Average are aggregated in SI units and converted afterwards. Total
        /// bypasses the statistic cache and converts each region value before adding it, so it is
        /// recomputed on every call. A statistic not listed here returns NaN.
        /// </summary>
        public double GetStatisticInProvidedUnit(SummaryStatistic statistic, int metricIndex, Quantity quantity, Unit unit)
        {
            double value = double.NaN;
            int count = this.TimeRegions.Length;
            switch (statistic)
            {
                case SummaryStatistic.Min:
                case SummaryStatistic.Max:
                case SummaryStatistic.Mean:
                case SummaryStatistic.Average:
                case SummaryStatistic.Duration:
                    double statValue = this.GetStatistic(statistic, metricIndex);
                    // Values are stored in base units (Unit.SI) and only converted here when
                    // both quantity and unit are set; a duration stays in seconds.
                    if (statistic != SummaryStatistic.Duration && quantity != Quantity.None && unit != Unit.SI)
                        value = s_unitsDatabase.Convert(statValue, quantity, Unit.SI, unit);
                    else
                        value = statValue;
                    break;
                case SummaryStatistic.Total:
                    double sum = 0;
                    if (quantity != Quantity.None && unit != Unit.SI)
                    {
                        for (int rIndex = 0; rIndex < count; rIndex++)
                        {
                            double val = this.GetMetricValue(metricIndex, rIndex);
                            sum += s_unitsDatabase.Convert(val, quantity, Unit.SI, unit);
                        }
                    }
                    else
                    {
                        for (int rIndex = 0; rIndex < count; rIndex++)
                            sum += this.GetMetricValue(metricIndex, rIndex);
                    }
                    value = sum;
                    break;
            }
            return value;
        }

        /// <summary>
        /// Returns NaN when the metric index is out of range, there are no regions, the metric is
        /// not Available, it has no data, or GetValue fails. regionIndex is not range-checked. A
        /// failed read leaves the cell invalid, so the next call tries again.
        /// </summary>
        public double GetMetricValue(int metricIndex, int regionIndex)
        {
            this.CreateCache();
            double value = double.NaN;
            if (metricIndex >= 0 && metricIndex < m_metrics.Count && m_haveRegions)
            {
                if (!m_valid[metricIndex, regionIndex])
                {
                    m_gettingMetricValue = true;
                    bool gotValue = false;
                    var metricInfo = m_metrics[metricIndex];
                    var metric = metricInfo.Metric;
                    if (metric.State == DataState.Available)
                    {
                        // Each read takes a fresh Data object, points it at the region, and
                        // disposes it afterwards.
                        using (var data = metric.Data)
                        {
                            if (data != null)
                            {
                                data.TimeRegion = m_regions[regionIndex];
                                double readValue = double.NaN;
                                gotValue = data.GetValue(ref readValue);
                                if (gotValue)
                                    value = readValue;
                            }
                        }
                    }
                    // A metric state change raised during the read clears the cache through
                    // metric_StateChanged. Recreating the arrays here keeps the writes below from
                    // hitting null arrays.
                    this.CreateCache();
                    // Cleared after every attempt, so the metric's next state change raises
                    // DataChanged again.
                    metricInfo.StateChanged = false;
                    if (gotValue)
                    {
                        m_siValues[metricIndex, regionIndex] = value;
                        m_valid[metricIndex, regionIndex] = true;
                    }
                    m_gettingMetricValue = false;
                }
                else
                    value = m_siValues[metricIndex, regionIndex];
            }
            return value;
        }

        /// <summary>
        /// Converts from SI to the metric's unit only when it has a quantity and a unit other than
        /// SI. NaN and out-of-range indices are passed through unchanged.
        /// </summary>
        public double GetMetricValueInDisplayUnit(int metricIndex, int regionIndex)
        {
            var value = this.GetMetricValue(metricIndex, regionIndex);
            double retVal = double.NaN;
            if (!double.IsNaN(value) && metricIndex >= 0 && metricIndex < m_metrics.Count && m_haveRegions)
            {
                var metric = m_metrics[metricIndex].Metric;
                if (metric.Quantity != Quantity.None && metric.Unit != Unit.SI)
                {
                    retVal = s_unitsDatabase.Convert(value, metric.Quantity, Unit.SI, metric.Unit);
                }
                else
                {
                    retVal = value;
                }
            }
            else
            {
                retVal = value;
            }
            return retVal;
        }

        /// <summary>
        /// m_siValues and m_valid are metric-by-region, m_statValues and m_statValid are
        /// metric-by-statistic. All four are created together in CreateCache and dropped together
        /// in ClearCache, and a null m_siValues means there is no cache.
        /// </summary>
        private double[,] m_siValues;
        private bool[,] m_valid;
        private double[,] m_statValues;
        private bool[,] m_statValid;

        /// <summary>
        /// After CleanUp m_dataSelection is null, which makes the handlers below do nothing.
        /// </summary>
        protected virtual void OnDataSelectionTerminating(object sender, EventArgs e)
        {
            this.CleanUp();
        }

        /// <summary>
        /// The caption is re-read lazily on the next OutingCaption access.
        /// </summary>
        protected virtual void OnDataSelectionCaptionChanged(object sender, EventArgs e)
        {
            if (m_dataSelection != null)
            {
                m_outingCaption = null;
                this.OnOutingCaptionChanged();
            }
        }

        protected virtual void OnDataSelectionColorChanged(object sender, EventArgs e)
        {
            if (m_dataSelection != null)
            {
                m_color = m_dataSelection.Color;
                this.OnColorChanged();
            }
        }

        protected virtual void OnDataSelectionTimeRegionsChanged(object sender, EventArgs e)
        {
            if (m_dataSelection != null)
                this.MarkRegionsDirty();
        }

        protected virtual void OnDataSelectionTimesChanged(object sender, EventArgs e)
        {
            if (m_dataSelection != null)
            {
                this.StartTime = m_dataSelection.StartTime;
                this.OnStartTimeChanged();
            }
        }

        /// <summary>
        /// Resets the caption, refreshes the real-time flag and raises a general DataChanged with
        /// no region list.
        /// </summary>
        protected virtual void OnDataSelectionOutingChanged(object sender, EventArgs e)
        {
            if (m_dataSelection != null)
            {
                m_outingCaption = null;
                this.IsRealTime = m_dataSelection.RealTime;
                this.OnDataChanged(DataSelectionItemDataChangedEventArgs.Empty);
            }
        }

        protected virtual void OnDataSelectionOutingPropertiesChanged(object sender, EventArgs e)
        {
            if (m_dataSelection != null)
                this.OnDataChanged(DataSelectionItemDataChangedEventArgs.Empty);
        }

        /// <summary>
        /// The settings object, not the selection, decides which names are selected.
        /// </summary>
        protected virtual void OnDataSelectionMetricsChanged(object sender, EventArgs e)
        {
            if (m_dataSelection != null)
                this.SetMetrics(m_metricSettings.Metrics);
        }

        /// <summary>
        /// The recomputation is deferred to the next RegionNames or TimeRegions read, which
        /// RegionsChanged and DataChanged listeners will typically trigger.
        /// </summary>
        protected void MarkRegionsDirty()
        {
            this.ClearCache();
            m_regionsDirty = true;
            this.OnRegionsChanged();
        }

        /// <summary>
        /// Starts true so that the first read computes the regions.
        /// </summary>
        private bool m_regionsDirty = true;

        private void ClearCache()
        {
            m_siValues = null;
            m_valid = null;
            m_statValues = null;
            m_statValid = null;
        }

        /// <summary>
        /// The sizes come from TimeRegions, so this call can compute the regions first. Freshly
        /// created cells are all invalid.
        /// </summary>
        private void CreateCache()
        {
            if (m_siValues == null)
            {
                int regionCount = this.TimeRegions.Length;
                int metricCount = m_metrics?.Count ?? 0;
                m_siValues = new double[metricCount, regionCount];
                m_valid = new bool[metricCount, regionCount];
                m_statValues = new double[metricCount, s_statsCount];
                m_statValid = new bool[metricCount, s_statsCount];
            }
        }

        /// <summary>
        /// SetMetrics passes false because it raises SelectedMetricsChanged itself once the new
        /// list is built.
        /// </summary>
        private void ClearMetrics(bool notify)
        {
            foreach (var info in m_metrics)
            {
                var metric = info.Metric;
                if (metric != null)
                {
                    metric.Terminating -= this.metric_Terminating;
                    metric.StateChanged -= this.metric_StateChanged;
                    metric.DataChanged -= this.metric_DataChanged;
                }
            }
            m_metrics.Clear();
            if (notify)
                this.OnSelectedMetricsChanged();
        }

        /// <summary>
        /// Any one metric terminating drops all metrics of this item, not only that one.
        /// </summary>
        private void metric_Terminating(object sender, EventArgs e)
        {
            this.ClearMetrics(true);
        }

        /// <summary>
        /// Matching is by reference, not by name; -1 means the metric is not present.
        /// </summary>
        public int GetIndexOfMetric(Metric metric)
        {
            var index = -1;
            for (int mIndex = 0; mIndex < m_metrics.Count; mIndex++)
            {
                if (ReferenceEquals(m_metrics[mIndex].Metric, metric))
                {
                    index = mIndex;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Matches by name with Equals and returns the first hit, or null.
        /// </summary>
        public Metric GetMetric(QuantifiedName name)
        {
            return m_metrics.FirstOrDefault(m => m.Metric.Name.Equals(name))?.Metric;
        }

        /// <summary>
        /// Ignored when no cache exists or while a value is being read. Only cells of regions that
        /// intersect e.Region are invalidated. For example, a change that overlaps only region 1
        /// sends [1], and no event is raised if nothing overlaps. All statistics of that metric are
        /// invalidated because they depend on every region.
        /// </summary>
        private void metric_DataChanged(object sender, DataChangedEventArgs e)
        {
            if (!m_gettingMetricValue && m_siValues != null)
            {
                var metric = (Metric)sender;
                var index = this.GetIndexOfMetric(metric);
                if (index >= 0)
                {
                    var regions = new List<int>();
                    int count = this.TimeRegions.Length;
                    var region = e.Region;
                    for (int rIndex = 0; rIndex < count; rIndex++)
                    {
                        if (region.Intersects(m_regions[rIndex]))
                        {
                            m_valid[index, rIndex] = false;
                            regions.Add(rIndex);
                        }
                    }
                    if (regions.Any())
                    {
                        for (int i = 0; i < s_statsCount; i++)
                            m_statValid[index, i] = false;

                        this.OnDataChanged(new DataSelectionItemDataChangedEventArgs(regions));
                    }
                }
            }
        }

        /// <summary>
        /// Any state change drops the cached values of all metrics.
        /// </summary>
        private void metric_StateChanged(object sender, StateChangedEventArgs e)
        {
            this.ClearCache();
            var metric = (Metric)sender;
            var index = this.GetIndexOfMetric(metric);
            if (index != -1)
            {
                if (!m_metrics[index].StateChanged)
                {
                    m_metrics[index].StateChanged = true;
                    this.OnDataChanged(DataSelectionItemDataChangedEventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Reached from Dispose and from the selection terminating. A second call finds
        /// m_dataSelection null, so it only empties the already empty list and raises
        /// SelectedMetricsChanged again.
        /// </summary>
        private void CleanUp()
        {
            this.ClearMetrics(true);
            if (m_dataSelection != null)
            {
                m_dataSelection.Terminating -= this.OnDataSelectionTerminating;
                m_dataSelection.CaptionChanged -= this.OnDataSelectionCaptionChanged;
                m_dataSelection.ColorChanged -= this.OnDataSelectionColorChanged;
                m_dataSelection.MetricsChanged -= this.OnDataSelectionMetricsChanged;
                m_dataSelection.OutingChanged -= this.OnDataSelectionOutingChanged;
                m_dataSelection.OutingProperties.PropertiesChanged -= this.OnDataSelectionOutingPropertiesChanged;
                m_dataSelection.TimeRegionsChanged -= this.OnDataSelectionTimeRegionsChanged;
                m_dataSelection.TimesChanged -= this.OnDataSelectionTimesChanged;

                // From here on, OutingCaption falls back to an empty string once its cache is
                // cleared, and the selection handlers do nothing.
                m_dataSelection = null;
            }
        }
    }
}
