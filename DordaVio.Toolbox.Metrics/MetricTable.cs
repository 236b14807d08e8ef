using Qualefen.UI;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays;
using DordaVio.Toolbox.Metrics.Export;
using DordaVio.Toolbox.Metrics.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Threading;

namespace DordaVio.Toolbox.Metrics
{
    /// <summary>
    /// Subclasses supply FixedRowCount, FixedColumnCount, the two header sub-row counts,
    /// RegionDescriptions, OutingLayout and CreateDataSelectionItem, and can enable local pause by
    /// overriding SupportsLocalPause. Metric index i sits at row FirstMetricRow + i, and labels,
    /// format parameters and item values are all looked up by that same index.
    /// </summary>
    public abstract class MetricTable : IDisposable, INotifyPropertyChanged, IMetricSingleConfiguration, IMetricSettings
    {
        /// <summary>
        /// Pairs a metric's display name with the unit text shown after it; MetricLabels builds one
        /// per metric, and both CellText and ToExportTable read it by metric index.
        /// </summary>
        protected class MetricLabel
        {
            internal MetricLabel(string name, string unit)
            {
                Name = name;
                Unit = unit;
            }

            public string Name { get; }

            public string Unit { get; }
        }


        /// <summary>
        /// Holds how one metric is formatted: its quantity, the unit chosen in its property set and
        /// its decimal places, plus the format string and rounding step derived from them once in
        /// the constructor. FormatParameters builds one per metric and caches the array until the
        /// metric list or a metric's property set changes.
        /// </summary>
        private sealed class FormatParameter
        {
            public FormatParameter(Quantity quantity, Unit unit, int decimalPlaces)
            {
                Quantity = quantity;
                Unit = unit;
                DecimalPlaces = decimalPlaces;

                // A negative decimal-place count falls back to plain {0} formatting; otherwise the
                // pattern shows exactly that many decimals, so 2 gives {0:0.00}.
                FormatString = decimalPlaces < 0 ? "{0}" : "{0:0." + new string('0', decimalPlaces) + "}";
                // Rounding step used by Format: 10 to the power of minus decimalPlaces, so 2 gives
                // 0.01 and 0 gives 1. A negative count gives a step above one, for example -1
                // gives 10, so values are rounded to tens while being printed with {0}.
                SmallestPrecision = Math.Pow(10.0, decimalPlaces * -1);
            }

            public Quantity Quantity { get; }
            public Unit Unit { get; }
            public int DecimalPlaces { get; }
            public string FormatString { get; }
            public double SmallestPrecision { get; }

            /// <summary>
            /// Turns a value into cell text. NaN becomes an empty string when exporting and
            /// Resources.NoValue on screen, and never gets the delta prefix. Time values in
            /// seconds, minutes or hours are read as a count of seconds and rendered by the
            /// TimeSpan helpers with DecimalPlaces; every other case is converted when needed,
            /// rounded to SmallestPrecision and printed with FormatString. The delta flag only
            /// prepends Resources.DeltaSymbol to the finished text.
            /// </summary>
            internal string Format(double value, bool delta, bool isInDisplayUnit, bool isExporting)
            {
                string result = null;
                if (double.IsNaN(value))
                {
                    result = isExporting ? string.Empty : Resources.NoValue;
                }
                else
                {
                    // Only Quantity.Time gets special text; a time metric in any other unit, such
                    // as Unit.SI, leaves result null and takes the numeric path below. The time
                    // branch does not look at isInDisplayUnit and passes the value straight to
                    // TimeSpan.FromSeconds.
                    switch (Quantity)
                    {
                        case Quantity.Time:
                            {
                                switch (Unit)
                                {
                                    case Unit.Second:
                                        result = TimeSpan.FromSeconds(value).ToSecondsString(DecimalPlaces);
                                        break;
                                    case Unit.Minute:
                                        result = TimeSpan.FromSeconds(value).ToMinutesAndSecondsString(DecimalPlaces);
                                        break;
                                    case Unit.Hour:
                                        result = TimeSpan.FromSeconds(value).ToHoursMinutesAndSecondsString(DecimalPlaces);
                                        break;
                                }
                                break;
                            }
                    }

                    // Null here means no time text was produced, so the value is rounded and
                    // printed as a plain number.
                    if (result == null)
                    {
                        double roundingValue;
                        if (!isInDisplayUnit && Quantity != Quantity.None && Unit != Unit.SI)
                        {
                            // Values arrive in the base unit (Unit.SI) unless isInDisplayUnit is
                            // set, so they are converted to the chosen unit before rounding.
                            // Quantity.None or Unit.SI values are used as they are.
                            roundingValue = s_unitsDatabase.Convert(value, Quantity, Unit.SI, Unit);
                        }
                        else
                        {
                            roundingValue = value;
                        }

                        // Rounds to the nearest multiple of SmallestPrecision by scaling up,
                        // rounding to a whole number and scaling back. Midpoints go away from
                        // zero: with 0 decimals the step is 1, so 2.5 becomes 3 and -2.5 becomes
                        // -3, where the default banker's rounding would give 2 and -2.
                        roundingValue /= SmallestPrecision;
                        roundingValue = Math.Round(roundingValue, MidpointRounding.AwayFromZero);
                        roundingValue *= SmallestPrecision;
                        result = string.Format(FormatString, roundingValue);
                    }

                    // The prefix is added after rounding and also to time strings, so a delta
                    // shows as the delta symbol followed by the same text a plain value would
                    // have.
                    if (delta)
                    {
                        result = Resources.DeltaSymbol + result;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Maximum number of metric names the configuration holds, passed to SingleConfiguration by
        /// both constructors.
        /// </summary>
        private const int s_metricLimit = 64;
        /// <summary>
        /// Written by GetObjectData; the deserializing constructor rejects data saved with a higher
        /// number and reads SingleDataSelectionMode from saves newer than version 2.
        /// </summary>
        private const int s_currentVersion = 3;
        /// <summary>
        /// Keys under which settings are saved and read back, so changing any string stops existing
        /// saved data from loading under it. Some keys differ from the property they hold:
        /// InvertAxes holds whether the layout is vertical and ShowConnectedOuting holds
        /// SingleDataSelectionMode.
        /// </summary>
        private const string s_persistFileVersion = "MetricDisplayFileVersion";
        private const string s_persistMetricPropertyFactory = "MetricProperties";
        private const string s_persistIsVerticalLayout = "InvertAxes";
        private const string s_persistShowMin = "ShowMin";
        private const string s_persistShowMean = "ShowMean";
        private const string s_persistShowMax = "ShowMax";
        private const string s_persistShowTotal = "ShowTotal";
        private const string s_persistShowGrid = "ShowGrid";
        private const string s_persistShowAverage = "ShowAverage";
        private const string s_persistMetricCount = "Metric List Count";
        /// <summary>
        /// Formatted with the metric's position, giving one key per name: Metric 0, Metric 1 and so
        /// on up to the saved count minus one.
        /// </summary>
        private const string s_persistMetricFormatString = "Metric {0}";
        private const string s_persistSortOrder = "SortOrder";
        private const string s_persistSingleDataSelectionMode = "ShowConnectedOuting";

        /// <summary>
        /// One units database shared by every table, used to convert SI values to a metric's chosen
        /// unit and to look up unit abbreviations for labels.
        /// </summary>
        private static readonly UnitsDatabase s_unitsDatabase = new UnitsDatabase();

        /// <summary>
        /// Display names of the standard metric properties, used as keys into each metric's
        /// PropertySet when building labels and format parameters.
        /// </summary>
        private static readonly string s_decimalPlacesPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DecimalPlaces);
        private static readonly string s_displayNamePropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DisplayName);
        private static readonly string s_unitPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Unit);
        private static readonly string s_userUnitPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.UserUnit);
        /// <summary>
        /// Event argument instances created once and reused for every notification of the named
        /// property.
        /// </summary>
        private static readonly PropertyChangedEventArgs s_namesPropertyChangedEventArgs = new PropertyChangedEventArgs("Names");
        private static readonly PropertyChangedEventArgs s_showMinimumPropertyChangedEventArgs = new PropertyChangedEventArgs("ShowMinimum");
        private static readonly PropertyChangedEventArgs s_showMeanPropertyChangedEventArgs = new PropertyChangedEventArgs("ShowMean");
        private static readonly PropertyChangedEventArgs s_showMaximumPropertyChangedEventArgs = new PropertyChangedEventArgs("ShowMaximum");
        private static readonly PropertyChangedEventArgs s_showAveragePropertyChangedEventArgs = new PropertyChangedEventArgs("ShowAverage");
        private static readonly PropertyChangedEventArgs s_showTotalPropertyChangedEventArgs = new PropertyChangedEventArgs("ShowTotal");
        private static readonly PropertyChangedEventArgs s_gridColorPropertyChangedEventArgs = new PropertyChangedEventArgs("GridColor");
        private static readonly PropertyChangedEventArgs s_singleDataSelectionChanged = new PropertyChangedEventArgs("SingleDataSelectionMode");
        private static readonly PropertyChangedEventArgs s_layoutModePropertyChangedEventArgs = new PropertyChangedEventArgs("LayoutMode");
        private static readonly PropertyChangedEventArgs s_showGridPropertyChangedEventArgs = new PropertyChangedEventArgs("ShowGrid");
        private static readonly PropertyChangedEventArgs s_metricPropertyFactoryPropertyChangedEventArgs = new PropertyChangedEventArgs("MetricPropertyFactory");
        private static readonly PropertyChangedEventArgs s_isGlobalPausePropertyChangedEventArgs = new PropertyChangedEventArgs("IsGlobalPause");
        private static readonly PropertyChangedEventArgs s_isRealTimePropertyChangedEventArgs = new PropertyChangedEventArgs("IsRealTime");
        private static readonly PropertyChangedEventArgs s_canLocalPausePropertyChangedEventArgs = new PropertyChangedEventArgs("CanLocalPause");
        private static readonly PropertyChangedEventArgs s_isLocalPausePropertyChangedEventArgs = new PropertyChangedEventArgs("IsLocalPause");


        private LayoutMode m_layout;
        private bool m_showGrid = true;
        /// <summary>
        /// Starts as Color.Empty until GridColor is assigned.
        /// </summary>
        private Color m_gridColour = Color.Empty;

        /// <summary>
        /// Source of the ADM and task; only changed through SetTaskSource, which keeps the event
        /// subscriptions in step with it.
        /// </summary>
        private ITaskSource m_taskSource;

        /// <summary>
        /// Per-table metric property overrides. Created on the first connection to a source or
        /// restored from saved data, then parented to the source's metric properties; this class
        /// hooks its events and disposes it.
        /// </summary>
        private MetricPropertyFactory m_metricPropertyFactory;
        /// <summary>
        /// True only while the factory has a non-null parent; until then the MetricPropertyFactory
        /// property returns null.
        /// </summary>
        private bool m_isParentFactoryInitialized = false;
        /// <summary>
        /// ADM currently hooked, and below it the task whose events are subscribed; m_task is null
        /// whenever no task is hooked.
        /// </summary>
        private ADM m_adm;
        private Task m_task;
        /// <summary>
        /// Cached count of statistic columns shown, from 0 to 5. -1 means stale; the Show setters
        /// reset it and VisibleStatisticsCount recomputes it on the next call.
        /// </summary>
        private int m_visibleStatistics = -1;

        /// <summary>
        /// Set when the task source also implements ISingleDataSelectionSource; it then drives
        /// SingleDataSelection, IsRealTime and each item's IsConnected flag.
        /// </summary>
        private ISingleDataSelectionSource m_singleDataSelectionSource;

        /// <summary>
        /// Pause state: IsRealTime follows the items, IsGlobalPause follows the task's AutoMove
        /// while real-time, and CanLocalPause and IsLocalPause are forced false when the others
        /// rule them out.
        /// </summary>
        private bool m_isGlobalPause;

        private bool m_isRealTime;
        private bool m_canLocalPause;
        private bool m_isLocalPause;

        /// <summary>
        /// Holds all metric names, which ones are displayed and their order; readonly, so each
        /// constructor must assign it.
        /// </summary>
        private readonly SingleConfiguration<QuantifiedName> m_singleConfiguration;
        /// <summary>
        /// Snapshot of DisplayedNames taken on the first read of Metrics. While it is non-null each
        /// listed metric's property set has MetricPropertyFactory_PropertySet_Changed attached, so
        /// UnhookMetrics can detach from exactly the same sets.
        /// </summary>
        private QuantifiedName[] m_metrics;
        /// <summary>
        /// True while a batched metrics notification is queued on the dispatcher.
        /// </summary>
        private bool m_metricsChangedPending;
        /// <summary>
        /// Lazily built caches in the same order as m_metrics; set to null whenever the metrics or
        /// any of their property sets change, then rebuilt on the next read.
        /// </summary>
        private MetricLabel[] m_metricLabels;
        private FormatParameter[] m_formatParameters;
        /// <summary>
        /// Items in display order, one per data selection shown. Null after unhooking; the
        /// DataSelectionItems property replaces null with an empty list.
        /// </summary>
        private List<DataSelectionItem> m_dataSelectionItems;

        /// <summary>
        /// Cached order of data selection indices, cleared at the start of each
        /// HookupDataSelections so it is read again from the task.
        /// </summary>
        private ReadOnlyCollection<int> m_sortOrder;

        /// <summary>
        /// Whether only the selection from m_singleDataSelectionSource is shown rather than every
        /// selection in the task.
        /// </summary>
        private bool m_singleDataSelectionMode;
        private bool m_showMinimum;
        private bool m_showMean;
        private bool m_showAverage;
        private bool m_showMaximum;
        private bool m_showTotal;

        /// <summary>
        /// Starts with an empty configuration limited to s_metricLimit names and listens for order
        /// changes so metric updates are batched onto the dispatcher.
        /// </summary>
        protected MetricTable()
        {
            m_singleConfiguration = new SingleConfiguration<QuantifiedName>(s_metricLimit);
            m_singleConfiguration.Ordering.OrderChanged += m_singleConfiguration_Ordering_OrderChanged;
        }


        /// <summary>
        /// Restores saved settings in a fixed order. The version check comes first, so data from a
        /// newer format throws PersistenceVersionTooNewException before any other key is read.
        /// Settings are applied through their property setters, which raise change events; the
        /// factory restored here has no parent, and MetricPropertyFactory returns null, until a
        /// task source is connected and HookupTask parents it.
        /// </summary>
        protected MetricTable(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            int versionSaved = info.GetInt32(s_persistFileVersion);

            if (versionSaved > s_currentVersion)
            {
                throw new PersistenceVersionTooNewException();
            }

            // Saved data may hold no factory; one is then created when a source is first
            // connected.
            m_metricPropertyFactory = (MetricPropertyFactory)info.GetValue(s_persistMetricPropertyFactory, typeof(MetricPropertyFactory));

            if (m_metricPropertyFactory != null)
            {
                m_metricPropertyFactory.Changed += m_metricPropertyFactory_Changed;
                m_metricPropertyFactory.PropertyChanged += m_metricPropertyFactory_PropertyChanged;
            }

            bool layoutIsVertical = info.GetBoolean(s_persistIsVerticalLayout);
            LayoutMode = layoutIsVertical ? LayoutMode.Vertical : LayoutMode.Horizontal;

            ShowMinimum = info.GetBoolean(s_persistShowMin);
            ShowMean = info.GetBoolean(s_persistShowMean);
            ShowMaximum = info.GetBoolean(s_persistShowMax);
            ShowTotal = info.GetBoolean(s_persistShowTotal);
            ShowGrid = info.GetBoolean(s_persistShowGrid);
            ShowAverage = info.GetBoolean(s_persistShowAverage);

            // Names are rebuilt from the strings GetObjectData wrote with ToString, read by index
            // from 0 to count - 1.
            int count = info.GetInt32(s_persistMetricCount);
            List<QuantifiedName> metricNames = new List<QuantifiedName>(count);

            for (int i = 0; i < count; i++)
            {
                metricNames.Add(new QuantifiedName(info.GetString(string.Format(s_persistMetricFormatString, i))));
            }

            // Older data may lack the sort order key; SerializationInfo.GetInt32 then throws
            // SerializationException, which leaves order null. The fallback below uses ascending
            // order and sorts the names so they match it.
            SortOrder? order = null;

            try
            {
                order = (SortOrder)info.GetInt32(s_persistSortOrder);
            }
            catch (SerializationException)
            {

            }

            if (!order.HasValue)
            {
                order = DordaVio.DataAnalysis.SortOrder.Ascending;
                metricNames.Sort();
            }

            // The configuration is built only now, once names and order are known, and its order
            // events are hooked as in the default constructor.
            m_singleConfiguration = new SingleConfiguration<QuantifiedName>(s_metricLimit, metricNames, order.Value);
            m_singleConfiguration.Ordering.OrderChanged += m_singleConfiguration_Ordering_OrderChanged;

            // The selection mode key is read for saves newer than version 2, and for
            // BetweenEventsMetricTable and TimeRegionsMetricTable at any version; otherwise the
            // mode stays false. The setter calls HookupDataSelections, which with no task source
            // yet just clears the items and raises DataSelectionItemsChanged.
            if (versionSaved > 2 || this is BetweenEventsMetricTable || this is TimeRegionsMetricTable)
            {
                SingleDataSelectionMode = info.GetBoolean(s_persistSingleDataSelectionMode);
            }
        }


        /// <summary>
        /// Dispose pattern: releases subscriptions and owned objects through Dispose(true) and
        /// skips finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clearing TaskSource first detaches the source events and, through ADM, unhooks the task
        /// and disposes every item. UnhookMetrics must run before the factory is disposed and the
        /// parent flag cleared, because it reaches each property set through the
        /// MetricPropertyFactory property, which returns null once that flag is false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                TaskSource = null;
                m_singleConfiguration.Ordering.OrderChanged -= m_singleConfiguration_Ordering_OrderChanged;
                UnhookMetrics();

                if (m_metricPropertyFactory != null)
                {
                    m_metricPropertyFactory.Changed -= m_metricPropertyFactory_Changed;
                    m_metricPropertyFactory.PropertyChanged -= m_metricPropertyFactory_PropertyChanged;
                    m_metricPropertyFactory.Dispose();
                    m_metricPropertyFactory = null;
                    m_isParentFactoryInitialized = false;
                }
            }
        }


        /// <summary>
        /// Writes the keys the deserializing constructor reads, always under the current version
        /// number. Names holds every configured name, not only the displayed ones, and the factory
        /// is written even when it is null.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            info.AddValue(s_persistFileVersion, s_currentVersion);
            info.AddValue(s_persistMetricPropertyFactory, m_metricPropertyFactory);
            info.AddValue(s_persistIsVerticalLayout, LayoutMode == LayoutMode.Vertical);
            info.AddValue(s_persistShowMin, ShowMinimum);
            info.AddValue(s_persistShowMean, ShowMean);
            info.AddValue(s_persistShowMax, ShowMaximum);
            info.AddValue(s_persistShowTotal, ShowTotal);
            info.AddValue(s_persistShowGrid, ShowGrid);
            info.AddValue(s_persistShowAverage, ShowAverage);

            IList<QuantifiedName> metricNames = m_singleConfiguration.Names;
            int count = metricNames.Count;
            info.AddValue(s_persistMetricCount, count);

            for (int i = 0; i < count; i++)
            {
                info.AddValue(string.Format(s_persistMetricFormatString, i), metricNames[i].ToString());
            }

            // Ascending is saved unless the ordering exposes a default sort order through
            // IDefaultOrdering.
            SortOrder order = DordaVio.DataAnalysis.SortOrder.Ascending;

            if (m_singleConfiguration.Ordering is IDefaultOrdering ordering)
            {
                order = ordering.DefaultSortOrder;
            }

            info.AddValue(s_persistSortOrder, (int)order);

            // Always written, which is what lets the constructor read it back from saves newer
            // than version 2.
            info.AddValue(s_persistSingleDataSelectionMode, SingleDataSelectionMode);
        }


        /// <summary>
        /// Raises PropertyChanged and then LayoutModeChanged, only on an actual change. Saving
        /// stores just whether the mode is Vertical, so anything else loads back as Horizontal.
        /// </summary>
        public LayoutMode LayoutMode
        {
            get { return m_layout; }
            set
            {
                if (value != m_layout)
                {
                    m_layout = value;
                    OnPropertyChanged(s_layoutModePropertyChangedEventArgs);
                    LayoutModeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler LayoutModeChanged;

        /// <summary>
        /// Set only from the task side: true while real-time with the task's AutoMove off. While
        /// real-time a change also recomputes CanLocalPause, so entering a global pause takes local
        /// pause away and leaving it gives local pause back when the subclass supports it.
        /// </summary>
        public bool IsGlobalPause
        {
            get { return m_isGlobalPause; }
            private set
            {
                if (m_isGlobalPause != value)
                {
                    m_isGlobalPause = value;

                    if (m_isRealTime)
                    {
                        CanLocalPause = SupportsLocalPause && !m_isGlobalPause;
                    }

                    OnPropertyChanged(s_isGlobalPausePropertyChangedEventArgs);
                    IsGlobalPauseChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler IsGlobalPauseChanged;

        /// <summary>
        /// Going real-time reads the global pause from the task and, if not paused, allows local
        /// pause when supported; leaving real-time clears the global pause and the local pause
        /// ability. The dependent flags are updated before IsRealTime's own notifications are
        /// raised.
        /// </summary>
        public bool IsRealTime
        {
            get { return m_isRealTime; }
            private set
            {
                if (m_isRealTime != value)
                {
                    m_isRealTime = value;

                    if (m_isRealTime)
                    {
                        // With no task the comparison is null == false, which is false, so there
                        // is no global pause.
                        IsGlobalPause = m_task?.AutoMove == false;

                        if (!m_isGlobalPause)
                        {
                            CanLocalPause = SupportsLocalPause;
                        }
                    }
                    else
                    {
                        IsGlobalPause = false;
                        CanLocalPause = false;
                    }

                    OnPropertyChanged(s_isRealTimePropertyChangedEventArgs);
                    IsRealTimeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler IsRealTimeChanged;

        /// <summary>
        /// Reports false whenever the subclass does not support local pause, whatever the stored
        /// flag holds.
        /// </summary>
        public bool CanLocalPause
        {
            get { return m_canLocalPause && SupportsLocalPause; }
            private set
            {
                if (m_canLocalPause != value)
                {
                    m_canLocalPause = value;

                    // Losing the ability to pause locally also ends any local pause, raising its
                    // notifications.
                    if (!m_canLocalPause)
                    {
                        IsLocalPause = false;
                    }

                    OnPropertyChanged(s_canLocalPausePropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// The setter does not check CanLocalPause; it raises PropertyChanged and
        /// IsLocalPauseChanged only on a real change.
        /// </summary>
        public bool IsLocalPause
        {
            get { return m_isLocalPause; }
            set
            {
                if (m_isLocalPause != value)
                {
                    m_isLocalPause = value;
                    OnPropertyChanged(s_isLocalPausePropertyChangedEventArgs);
                    IsLocalPauseChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler IsLocalPauseChanged;

        /// <summary>
        /// False here, so CanLocalPause stays false unless a subclass overrides this.
        /// </summary>
        protected virtual bool SupportsLocalPause => false;

        /// <summary>
        /// Besides its own notifications, a change marks the cached statistic count stale, as the
        /// Show statistic setters do.
        /// </summary>
        public virtual bool ShowGrid
        {
            get { return m_showGrid; }
            set
            {
                if (value != m_showGrid)
                {
                    m_showGrid = value;
                    m_visibleStatistics = -1;
                    OnPropertyChanged(s_showGridPropertyChangedEventArgs);
                    ShowGridChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ShowGridChanged;

        /// <summary>
        /// A change to the task's selections or to their sort order rebuilds the item list, reusing
        /// items whose selection is still present.
        /// </summary>
        private void m_task_DataSelectionsChanged(object sender, EventArgs e)
        {
            HookupDataSelections();
        }

        private void m_task_SortOrderChanged(object sender, EventArgs e)
        {
            HookupDataSelections();
        }

        /// <summary>
        /// Global pause applies only in real-time mode, when the task stops moving automatically.
        /// </summary>
        private void m_task_AutoMoveChanged(object sender, EventArgs e)
        {
            IsGlobalPause = m_isRealTime && !m_task.AutoMove;
        }

        /// <summary>
        /// A terminating task is dropped along with its items; the ADM stays set.
        /// </summary>
        private void m_task_Terminating(object sender, EventArgs e)
        {
            UnhookTask();
        }

        /// <summary>
        /// Assigning ADM rehooks the task when the source object changed. The explicit rebuild
        /// afterwards also covers an unchanged source, and the factory is re-parented to the
        /// source's metric properties, or left without a parent when the source is now null.
        /// </summary>
        private void m_taskSource_SourceChanged(object sender, EventArgs e)
        {
            ADM = m_taskSource?.Source;
            HookupDataSelections();

            if (m_metricPropertyFactory != null)
            {
                SetMetricPropertyFactoryParentFactory(m_taskSource.Source?.MetricProperties);
            }
        }

        /// <summary>
        /// A new task on the same source rehooks everything task-related, including a fresh build
        /// of the items.
        /// </summary>
        private void m_taskSource_TaskChanged(object sender, EventArgs e)
        {
            HookupTask();
        }

        /// <summary>
        /// A new single selection rebuilds the items so the single item and the connected flags
        /// follow it.
        /// </summary>
        private void m_singleDataSelectionSource_DataSelectionChanged(object sender, EventArgs e)
        {
            HookupDataSelections();
        }

        /// <summary>
        /// Swapping the ADM unhooks the old task before storing the new value, then hooks the task
        /// source's current task; assigning the same object does nothing and assigning null only
        /// unhooks.
        /// </summary>
        protected virtual ADM ADM
        {
            get { return m_adm; }
            set
            {
                if (value != m_adm)
                {
                    if (m_adm != null)
                    {
                        UnhookTask();
                    }

                    m_adm = value;

                    if (m_adm != null)
                    {
                        HookupTask();
                    }
                }
            }
        }


        /// <summary>
        /// Setting goes through SetTaskSource, which does nothing for the same reference.
        /// </summary>
        public ITaskSource TaskSource
        {
            get { return m_taskSource; }
            set { SetTaskSource(value); }
        }

        /// <summary>
        /// Returns null until the factory has a parent, so code that indexes it, such as Metrics,
        /// MetricLabels, FormatParameters and UnhookMetrics, needs a connected source with metric
        /// properties first.
        /// </summary>
        public MetricPropertyFactory MetricPropertyFactory
        {
            get
            {
                if (!m_isParentFactoryInitialized)
                {
                    return null;
                }

                return m_metricPropertyFactory;
            }
        }

        public event EventHandler MetricPropertyFactoryChanged;

        /// <summary>
        /// Raised by SetMetricPropertyFactoryParentFactory when the factory gains or loses its
        /// parent, so listeners see MetricPropertyFactory switch between null and the factory.
        /// </summary>
        protected virtual void OnMetricPropertyFactoryChanged()
        {
            MetricPropertyFactoryChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Null unless the task source implements ISingleDataSelectionSource; otherwise its current
        /// selection, which may itself be null.
        /// </summary>
        [Browsable(false)]
        public DataSelection SingleDataSelection
        {
            get
            {
                DataSelection result = null;

                if (m_singleDataSelectionSource != null)
                {
                    result = m_singleDataSelectionSource.DataSelection;
                }

                return result;
            }
        }

        /// <summary>
        /// Each statistic toggle marks the cached visible statistic count stale, then raises
        /// PropertyChanged and its own event; nothing is rebuilt, so cell geometry picks up the
        /// change on the next layout query.
        /// </summary>
        public bool ShowMinimum
        {
            get { return m_showMinimum; }
            set
            {
                if (m_showMinimum != value)
                {
                    m_showMinimum = value;
                    m_visibleStatistics = -1;
                    OnPropertyChanged(s_showMinimumPropertyChangedEventArgs);
                    ShowMinimumChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ShowMinimumChanged;

        /// <summary>
        /// Mean and Average are separate statistics with separate columns, fetched as
        /// SummaryStatistic.Mean and SummaryStatistic.Average.
        /// </summary>
        public bool ShowMean
        {
            get { return m_showMean; }
            set
            {
                if (m_showMean != value)
                {
                    m_showMean = value;
                    m_visibleStatistics = -1;
                    OnPropertyChanged(s_showMeanPropertyChangedEventArgs);
                    ShowMeanChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ShowMeanChanged;

        public bool ShowMaximum
        {
            get { return m_showMaximum; }
            set
            {
                if (m_showMaximum != value)
                {
                    m_showMaximum = value;
                    m_visibleStatistics = -1;
                    OnPropertyChanged(s_showMaximumPropertyChangedEventArgs);
                    ShowMaximumChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ShowMaximumChanged;

        public bool ShowAverage
        {
            get { return m_showAverage; }
            set
            {
                if (m_showAverage != value)
                {
                    m_showAverage = value;
                    m_visibleStatistics = -1;
                    OnPropertyChanged(s_showAveragePropertyChangedEventArgs);
                    ShowAverageChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ShowAverageChanged;

        /// <summary>
        /// Total cells are fetched already in the display unit and formatted without unit
        /// conversion, unlike the other statistics.
        /// </summary>
        public bool ShowTotal
        {
            get { return m_showTotal; }
            set
            {
                if (m_showTotal != value)
                {
                    m_showTotal = value;
                    m_visibleStatistics = -1;
                    OnPropertyChanged(s_showTotalPropertyChangedEventArgs);
                    ShowTotalChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ShowTotalChanged;

        /// <summary>
        /// Only raises PropertyChanged; there is no GridColorChanged event and GetObjectData does
        /// not save the colour.
        /// </summary>
        public Color GridColor
        {
            get { return m_gridColour; }
            set
            {
                if (m_gridColour != value)
                {
                    m_gridColour = value;
                    OnPropertyChanged(s_gridColorPropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// The item list is rebuilt before the notifications, so listeners already see the new
        /// items. In single mode only the selection from the single selection source is shown, with
        /// a sort order holding just index 0.
        /// </summary>
        public virtual bool SingleDataSelectionMode
        {
            get { return m_singleDataSelectionMode; }
            set
            {
                if (value != m_singleDataSelectionMode)
                {
                    m_singleDataSelectionMode = value;
                    HookupDataSelections();
                    OnPropertyChanged(s_singleDataSelectionChanged);
                    SingleDataSelectionModeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler SingleDataSelectionModeChanged;

        /// <summary>
        /// Taken lazily from DisplayedNames and kept until the next batched order change. On first
        /// read each metric's property set gets a Changed handler that drops the label and format
        /// caches, so this must not be read before the factory has a parent.
        /// </summary>
        public QuantifiedName[] Metrics
        {
            get
            {
                if (m_metrics == null)
                {
                    m_metrics = DisplayedNames.ToArray();

                    foreach (QuantifiedName metric in m_metrics)
                    {
                        MetricPropertyFactory[metric].Changed += MetricPropertyFactory_PropertySet_Changed;
                    }
                }

                return m_metrics;
            }
        }


        public event EventHandler MetricsChanged;
        /// <summary>
        /// UnhookMetrics nulls the snapshot and detaches the old handlers, then the label and
        /// format caches are dropped; reading Metrics for the first item takes a fresh snapshot and
        /// rehooks it, and every item receives that same array before MetricsChanged is raised.
        /// </summary>
        private void OnMetricsChanged()
        {
            UnhookMetrics();
            m_metricLabels = null;
            m_formatParameters = null;

            if (m_dataSelectionItems != null)
            {
                foreach (DataSelectionItem dsi in m_dataSelectionItems)
                {
                    dsi.SetMetrics(Metrics);
                }
            }
            MetricsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A metric's unit, decimal places or name may have changed, so both caches are dropped and
        /// rebuilt on the next read.
        /// </summary>
        private void MetricPropertyFactory_PropertySet_Changed(object sender, EventArgs e)
        {
            m_formatParameters = null;
            m_metricLabels = null;
        }

        /// <summary>
        /// One label per metric in Metrics order. A metric with Quantity.None uses the free-text
        /// user unit from its property set; any other quantity uses the abbreviation the units
        /// database gives for the chosen Unit.
        /// </summary>
        protected MetricLabel[] MetricLabels
        {
            get
            {
                if (m_metricLabels == null)
                {
                    List<MetricLabel> labels = new List<MetricLabel>();

                    foreach (QuantifiedName quantifiedName in Metrics)
                    {
                        PropertySet properties = MetricPropertyFactory[quantifiedName];
                        string name = (string)(properties[s_displayNamePropertyName].Value);
                        string units;

                        if (quantifiedName.Quantity == Quantity.None)
                        {
                            units = (string)(properties[s_userUnitPropertyName].Value);
                        }
                        else
                        {
                            Unit unit = (Unit)(properties[s_unitPropertyName].Value);
                            units = s_unitsDatabase.UnitAbbr(quantifiedName.Quantity, unit);
                        }
                        labels.Add(new MetricLabel(name, units));
                    }
                    m_metricLabels = labels.ToArray();
                }
                return m_metricLabels;
            }
        }

        /// <summary>
        /// One FormatParameter per metric in Metrics order, reading the chosen Unit and
        /// DecimalPlaces from each property set; FormatValue and its variants index it by metric
        /// row.
        /// </summary>
        private FormatParameter[] FormatParameters
        {
            get
            {
                if (m_formatParameters == null)
                {
                    List<FormatParameter> parameters = new List<FormatParameter>();

                    foreach (QuantifiedName quantifiedName in Metrics)
                    {
                        PropertySet properties = MetricPropertyFactory[quantifiedName];
                        Unit unit = (Unit)(properties[s_unitPropertyName].Value);
                        int decimalPlaces = (int)(properties[s_decimalPlacesPropertyName].Value);
                        FormatParameter param = new FormatParameter(quantifiedName.Quantity, unit, decimalPlaces);
                        parameters.Add(param);
                    }
                    m_formatParameters = parameters.ToArray();
                }
                return m_formatParameters;
            }
        }

        /// <summary>
        /// Maps display positions to indices into the task's DataSelections. It is computed only
        /// once a source is present and then cached until HookupDataSelections resets it; it is
        /// null with no source, and also null without a task in multi-selection mode.
        /// </summary>
        public ReadOnlyCollection<int> SortOrder
        {
            get
            {
                if (m_sortOrder == null && TaskSource != null && TaskSource.Source != null)
                {
                    if (m_singleDataSelectionMode)
                    {
                        // A one-element array holds 0, the only position needed when one selection
                        // is shown.
                        m_sortOrder = new ReadOnlyCollection<int>(new int[1]);
                    }
                    else
                    {
                        m_sortOrder = TaskSource.Task?.SortOrder;
                    }
                }

                return m_sortOrder;
            }
        }


        /// <summary>
        /// Never returns null, since a missing list is replaced with an empty one. The wrapper
        /// reflects later changes to the same list, but a rebuild swaps in a new list that an
        /// earlier wrapper does not see.
        /// </summary>
        public ReadOnlyCollection<DataSelectionItem> DataSelectionItems
        {
            get
            {
                if (m_dataSelectionItems == null)
                {
                    m_dataSelectionItems = new List<DataSelectionItem>();
                }

                return m_dataSelectionItems.AsReadOnly();
            }
        }

        public event EventHandler DataSelectionItemsChanged;

        protected virtual void OnDataSelectionItemsChanged()
        {
            DataSelectionItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Ordering of the metric names; its OrderChanged event drives the batched metrics update.
        /// </summary>
        public IOrdering<QuantifiedName> MetricOrdering
        {
            get { return m_singleConfiguration.Ordering; }
        }

        /// <summary>
        /// Raised whenever any item reports new data or a changed outing caption.
        /// </summary>
        public event EventHandler DataChanged;

        /// <summary>
        /// Metric rows start right after the fixed header rows, so metric index = row -
        /// FirstMetricRow.
        /// </summary>
        internal int FirstMetricRow
        {
            get { return FixedRowCount; }
        }

        public abstract int FixedRowCount { get; }

        public abstract int FixedColumnCount { get; }


        /// <summary>
        /// Passed only to the export MetricsTable; the on-screen cell geometry here does not use
        /// it.
        /// </summary>
        protected abstract int OutingHeaderSubRowCount { get; }


        /// <summary>
        /// Number of sub-rows in the row-1 header cells of column 0 and of each time region column.
        /// </summary>
        protected abstract int RegionHeaderSubRowCount { get; }


        /// <summary>
        /// Read in column 0 of row 1, one entry per sub-row, so it needs at least
        /// RegionHeaderSubRowCount entries.
        /// </summary>
        protected abstract string[] RegionDescriptions { get; }


        /// <summary>
        /// Chooses how wide each outing header is in the exported table.
        /// </summary>
        protected abstract OutingLayout OutingLayout { get; }

        /// <summary>
        /// Row 0 has one cell per item after the fixed columns; every other row has one column per
        /// time region and per shown statistic for each item. With one fixed column, two items of 3
        /// and 2 regions and 2 statistics shown, row 0 has 1 + 2 = 3 cells and other rows have 1 +
        /// (3 + 2) + (2 + 2) = 10.
        /// </summary>
        protected virtual int ColumnCount(int row)
        {
            int columnCount = FixedColumnCount;

            if (row == 0)
            {
                //Top row
                columnCount += DataSelectionItems.Count;
            }
            else
            {
                int visibleStatisticsCount = VisibleStatisticsCount();

                foreach (DataSelectionItem dataSelectionItem in DataSelectionItems)
                {
                    columnCount += dataSelectionItem.TimeRegions.Length;
                    columnCount += visibleStatisticsCount;
                }
            }
            return columnCount;
        }


        /// <summary>
        /// In row 0 an outing caption spans all columns of its item, region columns plus shown
        /// statistics, and at least one; column c maps to item c - 1, which matches a single fixed
        /// column. With 3 regions and 2 statistics the span is 5, with no regions and no statistics
        /// it is 1. All other cells span one column.
        /// </summary>
        protected virtual int CellSpan(int column, int row)
        {
            int result;

            if (row == 0 && column > 0)
            {
                result = DataSelectionItems[column - 1].TimeRegions.Length + VisibleStatisticsCount();

                if (result == 0)
                {
                    result = 1;
                }
            }
            else
            {
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Only row 1 has more than one sub-row: column 0 and the time region columns get
        /// RegionHeaderSubRowCount, while statistic label columns get one. With one fixed column
        /// and a first item of 3 regions plus 2 statistics, columns 1 to 3 are region headers, 4
        /// and 5 are statistics, and the next item starts at 6.
        /// </summary>
        protected virtual int CellSubRows(int column, int row)
        {
            int result = 1;

            if (row == 1)
            {
                if (column > 0)
                {
                    //Time region headers only for actual time regions columns NOT for stat summaries            
                    ReadOnlyCollection<DataSelectionItem> dataSelections = DataSelectionItems;
                    int dataSelectionCount = dataSelections.Count;
                    int colStart = FixedColumnCount;
                    int visibleStatisticsCount = VisibleStatisticsCount();

                    for (int i = 0; i < dataSelectionCount; i++)
                    {
                        int regionCount = dataSelections[i].TimeRegions.Length;
                        int outingColumnCount = regionCount + visibleStatisticsCount;

                        if (column >= colStart && column < colStart + regionCount)
                        {
                            result = RegionHeaderSubRowCount;
                            break;
                        }
                        colStart += outingColumnCount;
                    }
                }
                else
                {
                    result = RegionHeaderSubRowCount;
                }
            }
            return result;
        }

        /// <summary>
        /// The tallest cell in the row sets how many sub-rows the export uses; a row with no
        /// columns yields 0 and so adds no rows.
        /// </summary>
        private int SubRowCount(int row, int columnCount)
        {
            int maxSubRows = 0;

            for (int column = 0; column < columnCount; column++)
            {
                int subRowCount = CellSubRows(column, row);

                if (subRowCount > maxSubRows)
                {
                    maxSubRows = subRowCount;
                }
            }

            return maxSubRows;
        }

        /// <summary>
        /// Returns the text and alignment of one cell, using the same geometry as ColumnCount,
        /// CellSpan and CellSubRows. Column 0 holds labels: blank in row 0, a region description
        /// per sub-row in row 1, and Name (Unit) in metric rows. Other columns hold the outing
        /// caption in row 0, region names or statistic labels in row 1, and formatted values below.
        /// The background is always transparent here.
        /// </summary>
        protected virtual string CellText(int column, int row, int subRow, bool exporting, out StringAlignment align, out Color backgroundColor)
        {
            backgroundColor = Color.Transparent;
            string output;

            if (column == 0)
            {
                //Left col
                align = StringAlignment.Far;

                if (row == 0)
                {
                    output = string.Empty;
                }
                else if (row == 1)
                {
                    output = RegionDescriptions[subRow];
                }
                else
                {
                    //Metric rows
                    MetricLabel metricLabel = MetricLabels[row - FirstMetricRow];
                    output = metricLabel.Name + " (" + metricLabel.Unit + ")";
                }
            }
            else if (column <= ColumnCount(row))
            {
                // Reads the field rather than DataSelectionItems so drawing does not create an
                // empty list; with no items the cell is blank.
                if (m_dataSelectionItems != null)
                {
                    if (row == 0)
                    {
                        //Top header row                        
                        output = m_dataSelectionItems[column - 1].OutingCaption;
                        align = StringAlignment.Center;
                    }
                    else
                    {
                        // Walks the items accumulating each one's start column; the item is reset
                        // to null after each miss, so a column past the last item leaves it null
                        // and the cell blank.
                        DataSelectionItem dataSelectionItem = null;
                        int colStart = FixedColumnCount;
                        int visibleStatisticsCount = VisibleStatisticsCount();
                        int regionCount = 0;

                        for (int i = 0, count = m_dataSelectionItems.Count; i < count; i++)
                        {
                            dataSelectionItem = m_dataSelectionItems[i];
                            regionCount = dataSelectionItem.TimeRegions.Length;
                            int outingColumnCount = regionCount + visibleStatisticsCount;

                            if (column >= colStart && column < colStart + outingColumnCount)
                            {
                                break;
                            }
                            colStart += outingColumnCount;
                            dataSelectionItem = null;
                        }

                        if (dataSelectionItem != null)
                        {
                            // Statistic columns follow the item's region columns in a fixed order,
                            // Min, Mean, Avg, Max, Total, each taking the next column only when
                            // shown and -1 when hidden. With the item starting at column 1, 3
                            // regions and only Minimum and Maximum shown, regions are columns 1 to
                            // 3, Min is 4 and Max is 5.
                            int relativeColumn = column - colStart;
                            int colIndex = colStart + regionCount;
                            int minimumPos = ShowMinimum ? colIndex++ : -1;
                            int meanPos = ShowMean ? colIndex++ : -1;
                            int averagePos = ShowAverage ? colIndex++ : -1;
                            int maximumPos = ShowMaximum ? colIndex++ : -1;
                            int totalPos = ShowTotal ? colIndex++ : -1;

                            if (row == 1)
                            {
                                //Middle header row
                                align = StringAlignment.Center;

                                // Region headers come from a two-dimensional name table indexed by
                                // region and sub-row.
                                if (column < colStart + regionCount)
                                {
                                    output = dataSelectionItem.RegionNames[relativeColumn, subRow];
                                }
                                else if (column == minimumPos)
                                {
                                    output = "Min";
                                }
                                else if (column == meanPos)
                                {
                                    output = "Mean";
                                }
                                else if (column == averagePos)
                                {
                                    output = "Avg";
                                }
                                else if (column == maximumPos)
                                {
                                    output = "Max";
                                }
                                else if (column == totalPos)
                                {
                                    output = "Total";
                                }
                                else
                                {
                                    output = string.Empty;
                                }
                            }
                            else
                            {
                                align = StringAlignment.Far;
                                // Only the Total column supplies a value already in the display
                                // unit; the others are formatted as SI values and converted.
                                bool isDisplayUnit = false;
                                double value;

                                if (column < colStart + regionCount)
                                {
                                    // Value for this metric in this time region; relativeColumn is
                                    // the region index within the item.
                                    value = dataSelectionItem.GetMetricValue(row - FirstMetricRow, relativeColumn);
                                }
                                else if (column == minimumPos)
                                {
                                    value = dataSelectionItem.GetStatistic(SummaryStatistic.Min, row - FirstMetricRow);
                                }
                                else if (column == meanPos)
                                {
                                    value = dataSelectionItem.GetStatistic(SummaryStatistic.Mean, row - FirstMetricRow);
                                }
                                else if (column == averagePos)
                                {
                                    value = dataSelectionItem.GetStatistic(SummaryStatistic.Average, row - FirstMetricRow);
                                }
                                else if (column == maximumPos)
                                {
                                    value = dataSelectionItem.GetStatistic(SummaryStatistic.Max, row - FirstMetricRow);
                                }
                                else if (column == totalPos)
                                {
                                    value = dataSelectionItem.GetStatisticInDisplayUnit(SummaryStatistic.Total, row - FirstMetricRow);
                                    isDisplayUnit = true;
                                }
                                else
                                {
                                    // A column in the item's range that matches no shown statistic
                                    // gets NaN, which formats as no value, or as an empty string
                                    // when exporting.
                                    value = double.NaN;
                                }

                                output = isDisplayUnit
                                    ? FormatDisplayUnitValue(row - FirstMetricRow, value, exporting)
                                    : FormatValue(row - FirstMetricRow, value, exporting);
                            }
                        }
                        else
                        {
                            output = string.Empty;
                            align = StringAlignment.Center;
                        }
                    }
                }
                else
                {
                    output = string.Empty;
                    align = StringAlignment.Near;
                }
            }
            else
            {
                // Columns past ColumnCount(row) yield the text Error.
                output = "Error";
                align = StringAlignment.Near;
            }
            return output;
        }

        /// <summary>
        /// Builds the export table by walking every row and sub-row through ColumnCount,
        /// SubRowCount, CellSubRows, CellSpan and CellText with exporting set, so screen and export
        /// share one layout. Metric name cells become MetricNameCell so name and unit stay
        /// separate; every other cell is a TableCell.
        /// </summary>
        public Table ToExportTable()
        {
            int visibleStatistics = VisibleStatisticsCount();
            MetricOuting[] outings;

            switch (OutingLayout)
            {
                case OutingLayout.GroupedColumns:
                    // In GroupedColumns layout an outing header is as wide as its region columns plus
                    // the shown statistics. The other layouts give each outing a width of one.
                    outings = DataSelectionItems.Select(ds => new MetricOuting(ds.OutingCaption, (ds.TimeRegions.Length + visibleStatistics))).ToArray();
                    break;

                case OutingLayout.SingleColumns:
                case OutingLayout.GroupedRows:
                    outings = DataSelectionItems.Select(ds => new MetricOuting(ds.OutingCaption, 1)).ToArray();
                    break;

                default:
                    // No table is built for a layout value outside the three handled here.
                    throw new UnexpectedEnumValueException(nameof(OutingLayout), (int)OutingLayout, typeof(OutingLayout));
            }

            // The horizontal layout is passed as a flag, together with the fixed column count,
            // layout, header sub-row counts and outing widths.
            MetricsTable resultTable = new MetricsTable(
                "Metric Data",
                LayoutMode == LayoutMode.Horizontal,
                FixedColumnCount,
                OutingLayout,
                OutingHeaderSubRowCount,
                outings,
                RegionHeaderSubRowCount);

            // Fixed header rows plus one row per metric; reading Metrics here can take a new
            // snapshot.
            int rowCount = FixedRowCount + Metrics.Length;
            int firstMetricRow = FirstMetricRow;

            for (int row = 0; row < rowCount; row++)
            {
                int columnCount = ColumnCount(row);
                int maxSubRows = SubRowCount(row, columnCount);

                for (int subRow = 0; subRow < maxSubRows; subRow++)
                {
                    TableRow resultRow = new TableRow();

                    for (int col = 0; col < columnCount; col++)
                    {
                        // A cell with fewer sub-rows than its row gets null in the extra ones:
                        // with RegionHeaderSubRowCount 2, a statistic label in row 1 has text in
                        // sub-row 0 and null in sub-row 1.
                        if (subRow < CellSubRows(col, row))
                        {
                            int span = CellSpan(col, row);
                            string text = CellText(col, row, subRow, true, out StringAlignment align, out Color ignore);

                            if (col == 0 && row >= firstMetricRow)
                            {
                                MetricLabel metricLabel = MetricLabels[row - firstMetricRow];
                                resultRow.Add(new MetricNameCell(metricLabel.Name, metricLabel.Unit, text, span, align));
                            }
                            else
                            {
                                resultRow.Add(new TableCell(text, span, align));
                            }

                            // A spanning cell is followed by span - 1 nulls so each row has as
                            // many entries as the grid is wide. With one fixed column and outing
                            // spans of 5 and 4, row 0 gives 1 + 5 + 4 = 10 entries, matching the
                            // 10 columns of the rows below.
                            for (int i = 1; i < span; i++)
                            {
                                resultRow.Add(null);
                            }
                        }
                        else
                        {
                            resultRow.Add(null);
                        }
                    }
                    resultTable.Add(resultRow);
                }
            }

            return resultTable;
        }

        /// <summary>
        /// Builds one info table per item in display order: the outing's caption and source, then
        /// one row per outing property under its standard display name. Titles are numbered from 1
        /// only when more than one item is shown. A missing outing gives empty caption and source,
        /// and a null property value gives a null cell text.
        /// </summary>
        public IEnumerable<Table> ToOutingInfoTables()
        {
            List<Table> outingInfoTables = new List<Table>();
            int outingLabel = 1;
            bool showOutingLabel = DataSelectionItems.Count > 1;

            foreach (DataSelectionItem dataSelectionItem in DataSelectionItems)
            {
                DataSelection dataSelection = dataSelectionItem.DataSelection;
                Outing outing = dataSelection.Outing;
                OutingInfoTable outingInfoTable = new OutingInfoTable(showOutingLabel ? $"Outing Information {outingLabel}" : "Outing Information");

                TableRow row = new TableRow();
                row.Add(new TableCell("Caption", 1, StringAlignment.Far));
                row.Add(new TableCell(outing?.Caption ?? string.Empty, 1, StringAlignment.Near));
                outingInfoTable.Add(row);

                row = new TableRow();
                row.Add(new TableCell("Source", 1, StringAlignment.Far));
                row.Add(new TableCell(outing?.Source ?? string.Empty, 1, StringAlignment.Near));
                outingInfoTable.Add(row);

                foreach (var entry in dataSelection.OutingProperties)
                {
                    row = new TableRow();
                    row.Add(new TableCell(OutingProperties.GetStandardPropertyDisplayName(entry.Key), 1, StringAlignment.Far));
                    row.Add(new TableCell(entry.Value?.ToString(), 1, StringAlignment.Near));
                    outingInfoTable.Add(row);
                }

                outingInfoTables.Add(outingInfoTable);
                outingLabel++;
            }
            return outingInfoTables;
        }

        /// <summary>
        /// Treats the value as SI and converts it to the metric's chosen unit before rounding. A
        /// negative row returns the no-value text even when exporting, where NaN would give an
        /// empty string.
        /// </summary>
        public string FormatValue(int metricRow, double value, bool isExporting = false)
        {
            if (metricRow < 0)
            {
                return Resources.NoValue;
            }

            return FormatParameters[metricRow].Format(value, false, false, isExporting);
        }

        /// <summary>
        /// For values already in the chosen unit, such as totals, so no conversion is applied.
        /// </summary>
        public string FormatDisplayUnitValue(int metricRow, double value, bool isExporting = false)
        {
            if (metricRow < 0)
            {
                return Resources.NoValue;
            }

            return FormatParameters[metricRow].Format(value, false, true, isExporting);
        }

        /// <summary>
        /// Same as FormatValue but with the delta symbol in front of any non-NaN result.
        /// </summary>
        public string FormatDeltaValue(int metricRow, double value, bool isExporting = false)
        {
            if (metricRow < 0)
            {
                return Resources.NoValue;
            }

            return FormatParameters[metricRow].Format(value, true, false, isExporting);
        }

        /// <summary>
        /// Delta form for values already in the chosen unit.
        /// </summary>
        public string FormatDisplayUnitDeltaValue(int metricRow, double value, bool isExporting = false)
        {
            if (metricRow < 0)
            {
                return Resources.NoValue;
            }

            return FormatParameters[metricRow].Format(value, true, true, isExporting);
        }

        /// <summary>
        /// Counts the shown statistics, 0 to 5, and caches the result until a setter marks it
        /// stale; it is the number of statistic columns each item adds after its regions.
        /// </summary>
        protected int VisibleStatisticsCount()
        {
            if (m_visibleStatistics < 0)
            {
                int cnt = 0;

                if (ShowMinimum)
                {
                    cnt++;
                }

                if (ShowMean)
                {
                    cnt++;
                }

                if (ShowAverage)
                {
                    cnt++;
                }

                if (ShowMaximum)
                {
                    cnt++;
                }

                if (ShowTotal)
                {
                    cnt++;
                }
                m_visibleStatistics = cnt;
            }

            return m_visibleStatistics;
        }

        /// <summary>
        /// Called by HookupDataSelections for each selection with no existing item; the base then
        /// subscribes to the item's events and disposes it when it is dropped.
        /// </summary>
        protected abstract DataSelectionItem CreateDataSelectionItem(DataSelection dataSelection);

        /// <summary>
        /// Asks each item to add its metrics' states to the shared dictionary and reports whether
        /// all are available. With no items the result is true and the dictionary empty.
        /// </summary>
        public bool AreAllMetricsAvailable(out Dictionary<QuantifiedName, DataState> states)
        {
            bool result = true;
            states = new Dictionary<QuantifiedName, DataState>();

            if (m_dataSelectionItems != null)
            {
                foreach (DataSelectionItem item in m_dataSelectionItems)
                {
                    // &= does not short-circuit, so every item fills in its states even after one
                    // reports false.
                    result &= item.AreAllMetricsAvailable(states);
                }
            }
            return result;
        }

        /// <summary>
        /// Rebuilds the item list from the task. Items are matched to selections by reference, so
        /// an unchanged selection keeps its item and loaded data, new selections get new items, and
        /// leftovers are unsubscribed and disposed. Without a source or without task selections all
        /// items are dropped. DataSelectionItemsChanged is raised on every path.
        /// </summary>
        private void HookupDataSelections()
        {
            // Cleared first so SortOrder below reads the task's current order.
            m_sortOrder = null;

            if (TaskSource?.Source != null)
            {
                if (TaskSource.Task?.DataSelections != null)
                {
                    DataSelections dataSelections = TaskSource.Task.DataSelections;
                    List<DataSelectionItem> oldDataSelectionItems = m_dataSelectionItems;
                    m_dataSelectionItems = new List<DataSelectionItem>();
                    // Single mode builds at most one item, from SingleDataSelection; otherwise one
                    // item per task selection.
                    int outingItems = m_singleDataSelectionMode ? 1 : dataSelections.Count;

                    for (int i = 0; i < outingItems; i++)
                    {
                        // SortOrder maps position to selection index: with order 2, 0, 1 the first
                        // item shows dataSelections[2].
                        DataSelection dataSelection = m_singleDataSelectionMode ? SingleDataSelection : dataSelections[SortOrder[i]];

                        // Missing selections are skipped, so in single mode with nothing selected
                        // the list ends up empty.
                        if (dataSelection != null)
                        {
                            DataSelectionItem dataSelectionItem = null;

                            if (oldDataSelectionItems != null)
                            {
                                foreach (DataSelectionItem dsi in oldDataSelectionItems)
                                {
                                    if (dsi.DataSelection == dataSelection)
                                    {
                                        dataSelectionItem = dsi;
                                        // Removing while enumerating works only because the loop
                                        // breaks straight after; removal also keeps the reused
                                        // item from being disposed below.
                                        oldDataSelectionItems.Remove(dsi);
                                        break;
                                    }
                                }
                            }

                            // Only new items are subscribed here; reused items keep the handlers
                            // they already have.
                            if (dataSelectionItem == null)
                            {
                                dataSelectionItem = CreateDataSelectionItem(dataSelection);
                                dataSelectionItem.DataChanged += dataSelectionItem_DataChanged;
                                dataSelectionItem.OutingCaptionChanged += dataSelectionItem_OutingCaptionChanged;
                                dataSelectionItem.IsRealTimeChanged += dataSelectionItem_IsRealTimeChanged;
                            }

                            m_dataSelectionItems.Add(dataSelectionItem);
                        }
                    }

                    if (oldDataSelectionItems != null)
                    {
                        foreach (DataSelectionItem dsi in oldDataSelectionItems)
                        {
                            dsi.DataChanged -= dataSelectionItem_DataChanged;
                            dsi.OutingCaptionChanged -= dataSelectionItem_OutingCaptionChanged;
                            dsi.IsRealTimeChanged -= dataSelectionItem_IsRealTimeChanged;
                            dsi.Dispose();
                        }
                    }

                    // With a single selection source, real-time follows that selection and only
                    // the item showing it is marked connected; otherwise the table is real-time
                    // when any item is.
                    if (m_singleDataSelectionSource != null)
                    {
                        IsRealTime = m_singleDataSelectionSource.DataSelection?.RealTime == true;
                        DataSelection selection = SingleDataSelection;

                        foreach (DataSelectionItem item in m_dataSelectionItems)
                        {
                            if (selection != null && item.DataSelection == selection)
                            {
                                item.IsConnected = true;
                            }
                            else
                            {
                                item.IsConnected = false;
                            }
                        }
                    }
                    else
                    {
                        IsRealTime = m_dataSelectionItems.Any(d => d.IsRealTime);
                    }
                }
                else
                {
                    UnhookDataSelections();
                }
            }
            else
            {
                UnhookDataSelections();
            }
            OnDataSelectionItemsChanged();
        }

        /// <summary>
        /// Unsubscribes and disposes every item and leaves the list null.
        /// </summary>
        private void UnhookDataSelections()
        {
            if (m_dataSelectionItems != null)
            {
                foreach (DataSelectionItem dsi in m_dataSelectionItems)
                {
                    dsi.DataChanged -= dataSelectionItem_DataChanged;
                    dsi.OutingCaptionChanged -= dataSelectionItem_OutingCaptionChanged;
                    dsi.IsRealTimeChanged -= dataSelectionItem_IsRealTimeChanged;
                    dsi.Dispose();
                }
                m_dataSelectionItems = null;
            }
        }

        /// <summary>
        /// Asks every current item to load its data; with no items nothing happens.
        /// </summary>
        public void LoadData()
        {
            foreach (DataSelectionItem dataSelectionItem in DataSelectionItems)
            {
                dataSelectionItem.LoadData();
            }
        }

        /// <summary>
        /// Both item events are forwarded as DataChanged with this table as sender, so a caption
        /// change refreshes the view like new data.
        /// </summary>
        private void dataSelectionItem_DataChanged(object sender, EventArgs e)
        {
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        private void dataSelectionItem_OutingCaptionChanged(object sender, EventArgs e)
        {
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Recomputes real-time with the same rule as HookupDataSelections.
        /// </summary>
        private void dataSelectionItem_IsRealTimeChanged(object sender, EventArgs e)
        {
            if (m_singleDataSelectionSource != null)
            {
                IsRealTime = m_singleDataSelectionSource.DataSelection?.RealTime == true;
            }
            else
            {
                IsRealTime = m_dataSelectionItems.Any(d => d.IsRealTime);
            }
        }

        /// <summary>
        /// Detaches from the property set of every metric in the snapshot and clears it; does
        /// nothing when no snapshot was taken.
        /// </summary>
        private void UnhookMetrics()
        {
            if (m_metrics != null)
            {
                foreach (QuantifiedName metric in m_metrics)
                {
                    MetricPropertyFactory[metric].Changed -= MetricPropertyFactory_PropertySet_Changed;
                }
                m_metrics = null;
            }
        }

        /// <summary>
        /// Drops all items first, then detaches the four task handlers; the ADM and task source
        /// stay hooked.
        /// </summary>
        private void UnhookTask()
        {
            UnhookDataSelections();

            if (m_task != null)
            {
                m_task.Terminating -= m_task_Terminating;
                m_task.DataSelectionsChanged -= m_task_DataSelectionsChanged;
                m_task.SortOrderChanged -= m_task_SortOrderChanged;
                m_task.AutoMoveChanged -= m_task_AutoMoveChanged;
                m_task = null;
            }
        }

        /// <summary>
        /// Unhooks the old task and detaches the factory from its parent, then, with a source,
        /// creates the factory on first use, parents it to the source's metric properties, and
        /// hooks and builds from the source's current task. A reconnect therefore makes
        /// MetricPropertyFactory turn null and back, raising MetricPropertyFactoryChanged on each
        /// switch.
        /// </summary>
        private void HookupTask()
        {
            UnhookTask();

            if (m_metricPropertyFactory != null)
            {
                SetMetricPropertyFactoryParentFactory((MetricPropertyFactory)null);
            }

            if (m_taskSource?.Source != null)
            {
                if (m_metricPropertyFactory == null)
                {
                    m_metricPropertyFactory = new MetricPropertyFactory(m_taskSource.Source.MetricProperties);
                    m_metricPropertyFactory.Changed += m_metricPropertyFactory_Changed;
                    m_metricPropertyFactory.PropertyChanged += m_metricPropertyFactory_PropertyChanged;
                }

                SetMetricPropertyFactoryParentFactory(m_taskSource.Source.MetricProperties);
                m_task = m_taskSource.Task;

                if (m_task != null)
                {
                    m_task.Terminating += m_task_Terminating;
                    m_task.DataSelectionsChanged += m_task_DataSelectionsChanged;
                    m_task.SortOrderChanged += m_task_SortOrderChanged;
                    m_task.AutoMoveChanged += m_task_AutoMoveChanged;
                    HookupDataSelections();
                    // Set after the items are built because HookupDataSelections updates
                    // IsRealTime, which the global pause depends on.
                    IsGlobalPause = m_isRealTime && !m_task.AutoMove;
                }
            }
        }

        /// <summary>
        /// Does nothing for the same reference. Otherwise detaches the old source, its single
        /// selection source and, by clearing ADM, its task and items, then attaches the new one;
        /// assigning ADM last hooks the new task and builds the items.
        /// </summary>
        private void SetTaskSource(ITaskSource taskSource)
        {
            if (taskSource != m_taskSource)
            {
                if (m_taskSource != null)
                {
                    m_taskSource.TaskChanged -= m_taskSource_TaskChanged;
                    m_taskSource.SourceChanged -= m_taskSource_SourceChanged;

                    if (m_singleDataSelectionSource != null)
                    {
                        m_singleDataSelectionSource.DataSelectionChanged -= m_singleDataSelectionSource_DataSelectionChanged;
                        m_singleDataSelectionSource = null;
                    }
                    ADM = null;
                }
                m_taskSource = taskSource;

                if (m_taskSource != null)
                {
                    m_taskSource.TaskChanged += m_taskSource_TaskChanged;
                    m_taskSource.SourceChanged += m_taskSource_SourceChanged;

                    // A task source that also tracks one selection enables single selection mode
                    // and the connected flags.
                    if (m_taskSource is ISingleDataSelectionSource source)
                    {
                        m_singleDataSelectionSource = source;
                        m_singleDataSelectionSource.DataSelectionChanged += m_singleDataSelectionSource_DataSelectionChanged;
                    }
                    ADM = m_taskSource.Source;
                }
            }
        }

        /// <summary>
        /// Only a change to a displayed metric's properties matters; it raises PropertyChanged with
        /// a null name, which by the INotifyPropertyChanged convention tells listeners every
        /// property may have changed.
        /// </summary>
        private void m_metricPropertyFactory_Changed(object sender, PropertyFactoryItemChangedEventArgs<QuantifiedName> e)
        {
            if (Array.IndexOf(Metrics, e.Key) >= 0)
            {
                OnPropertyChanged(new PropertyChangedEventArgs(null));
            }
        }

        /// <summary>
        /// Any property change on the factory itself is reported as a MetricPropertyFactory change.
        /// </summary>
        private void m_metricPropertyFactory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(s_metricPropertyFactoryPropertyChangedEventArgs);
        }

        protected virtual void Connect()
        {
            SetTaskSource(TaskSource);
        }

        /// <summary>
        /// Passes the parent, or null, to the factory and tracks whether one is set; notifications
        /// go out only when that state flips.
        /// </summary>
        private void SetMetricPropertyFactoryParentFactory(DordaVio.DataAnalysis.MetricPropertyFactory parent)
        {
            m_metricPropertyFactory.Initialise(parent);
            bool isInitialized = parent != null;

            if (m_isParentFactoryInitialized != isInitialized)
            {
                m_isParentFactoryInitialized = isInitialized;
                OnPropertyChanged(s_metricPropertyFactoryPropertyChangedEventArgs);
                OnMetricPropertyFactoryChanged();
            }
        }

        private void m_singleConfiguration_Ordering_OrderChanged(object sender, EventArgs e)
        {
            if (!m_metricsChangedPending)
            {
                m_metricsChangedPending = true;

                // Several order changes in one dispatcher pass result in one Names and
                // MetricsChanged notification. The work is queued on the raising thread's
                // dispatcher, so that thread must run a dispatcher loop. (Normal is the priority of
                // the overload without one, which Mono's WindowsBase does not implement.)
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // Names is announced before OnMetricsChanged replaces the snapshot and pushes
                    // the new metrics to the items.
                    OnPropertyChanged(s_namesPropertyChangedEventArgs);
                    OnMetricsChanged();
                    // The flag is cleared last, so order changes raised from inside these handlers
                    // do not queue another pass.
                    m_metricsChangedPending = false;
                }));
            }
        }

        #region IMetricSingleConfiguration Members

        /// <summary>
        /// The members below expose the single configuration; the event accessors attach handlers
        /// directly to the configuration's own events.
        /// </summary>
        public QuantifiedName Active
        {
            get { return m_singleConfiguration.Active; }
        }

        public event EventHandler ActiveNameChanged
        {
            add { m_singleConfiguration.ActiveNameChanged += value; }
            remove { m_singleConfiguration.ActiveNameChanged -= value; }
        }

        public bool IsDisplayed(QuantifiedName key)
        {
            return m_singleConfiguration.IsDisplayed(key);
        }

        /// <summary>
        /// Reports the configuration's limit; both constructors create it with s_metricLimit.
        /// </summary>
        public int Limit
        {
            get { return m_singleConfiguration.Limit; }
        }

        /// <summary>
        /// All configured names; this is the list GetObjectData saves.
        /// </summary>
        public IList<QuantifiedName> Names
        {
            get { return m_singleConfiguration.Names; }
        }

        /// <summary>
        /// Only the displayed names; Metrics snapshots this list.
        /// </summary>
        public IList<QuantifiedName> DisplayedNames
        {
            get { return m_singleConfiguration.DisplayedNames; }
        }

        public event EventHandler NamesChanged
        {
            add { m_singleConfiguration.NamesChanged += value; }
            remove { m_singleConfiguration.NamesChanged -= value; }
        }

        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every notification in this class goes through here, so a subclass override sees all of
        /// them.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
        #endregion
    }
}
