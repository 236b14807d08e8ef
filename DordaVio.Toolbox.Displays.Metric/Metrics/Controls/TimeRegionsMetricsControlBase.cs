/*
 * Provides a WPF control base that shows one data selection item's metric values broken down by
 * time region, with optional minimum, maximum, average, mean and total figures for each metric.
 * Inputs arrive through dependency properties and through events from the metric table, its
 * property factory, the data selection item, its data selection and the ADM's performance
 * settings. Most handlers only OR a DirtyFlags value into m_dirty through SetDirty. SetDirty posts
 * a single UpdateControl, which runs the pending stages in a fixed order (time regions, view
 * models, columns or rows, statistics, widths) while the control is loaded, visible and has a
 * metric table. Derived classes do the column or row layout, the width sizing and the scrolling
 * through abstract and virtual hooks.
 */
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.Displays.Utility;
using DordaVio.Toolbox.Displays.ViewModels;
using DordaVio.Toolbox.Metrics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Documents;

namespace DordaVio.Toolbox.Displays.Metrics.Controls
{
    /// <summary>
    /// Abstract base that keeps one TimeRegionsMetricViewModel per displayed metric in ViewModels,
    /// region header descriptors in TimeRegionNames, and five string collections of per-metric
    /// statistics whose order matches ViewModels. Derived classes must implement
    /// UpdateColumnsOrRows and ScrollDisplayToTimeRegion and may override UpdateColumnWidths.
    /// OnApplyTemplate looks up every part named in the attributes below by its exact name.
    /// </summary>
    [TemplatePart(Name = "PART_HeaderGrid", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_ListView", Type = typeof(ListView))]
    [TemplatePart(Name = "PART_MinimumValuesListView", Type = typeof(ListView))]
    [TemplatePart(Name = "PART_MaximumValuesListView", Type = typeof(ListView))]
    [TemplatePart(Name = "PART_AverageValuesListView", Type = typeof(ListView))]
    [TemplatePart(Name = "PART_MeanValuesListView", Type = typeof(ListView))]
    [TemplatePart(Name = "PART_TotalValuesListView", Type = typeof(ListView))]
    public abstract class TimeRegionsMetricsControlBase : ItemsControl, INotifyPropertyChanged, IDisposable
    {
        #region DependencyProperty and Fields

        /// <summary>
        /// Dependency property identifiers, all registered in the static constructor. The five
        /// statistics properties are registered read-only, so writes go through their keys rather
        /// than through these identifiers.
        /// </summary>
        public static readonly DependencyProperty IsDisplayVisibleProperty;
        public static readonly DependencyProperty DataSelectionNameProperty;
        public static readonly DependencyProperty DataSelectionColorProperty;
        public static readonly DependencyProperty DataSelectionItemProperty;
        public static readonly DependencyProperty MetricTableProperty;
        public static readonly DependencyPropertyKey MinimumValuesPropertyKey;
        public static readonly DependencyProperty MinimumValuesProperty;
        public static readonly DependencyPropertyKey MaximumValuesPropertyKey;
        public static readonly DependencyProperty MaximumValuesProperty;
        public static readonly DependencyPropertyKey AverageValuesPropertyKey;
        public static readonly DependencyProperty AverageValuesProperty;
        public static readonly DependencyPropertyKey MeanValuesPropertyKey;
        public static readonly DependencyProperty MeanValuesProperty;
        public static readonly DependencyPropertyKey TotalValuesPropertyKey;
        public static readonly DependencyProperty TotalValuesProperty;
        public static readonly DependencyProperty RegionsHeaderTemplateProperty;
        public static readonly DependencyProperty NoRegionsHeaderTemplateProperty;
        public static readonly DependencyProperty GridBrushProperty;
        public static readonly DependencyProperty ShowRegionHeadersProperty;
        public static readonly DependencyProperty EnableStatisticsProperty;
        public static readonly DependencyProperty EnableAutoScrollingProperty;

        /// <summary>
        /// Cached copy of the MetricTable property, kept so the old table's events can be
        /// unsubscribed when the property changes.
        /// </summary>
        private MetricTable m_metricTable;
        /// <summary>
        /// Source of each metric's min and max brushes; always assigned through the
        /// MetricPropertyFactory property so its Changed handler follows it.
        /// </summary>
        private MetricPropertyFactory m_metricPropertyFactory;
        /// <summary>
        /// Data selection of the current item, cached so its events and its ADM's events can be
        /// removed later; set to null on Terminating while the item itself stays.
        /// </summary>
        private DataSelection m_dataSelection;
        /// <summary>
        /// Stages still to run; each DirtyFlags value also carries the bits of every later stage.
        /// </summary>
        private DirtyFlags m_dirty;
        /// <summary>
        /// True from the moment SetDirty posts UpdateControl until that call starts, so a burst of
        /// changes queues only one update.
        /// </summary>
        private bool m_updatePending;
        /// <summary>
        /// Set when a time-region refresh was skipped because the table was locally paused; it is
        /// replayed as a TimeRegions stage when the pause ends.
        /// </summary>
        private bool m_timeRegionsUpdatedWhilstPaused;
        /// <summary>
        /// Maintained by Loaded, Unloaded and Dispose, and read by CanUpdate.
        /// </summary>
        private bool m_isLoaded;
        /// <summary>
        /// Mirror of the DataSelectionItem property that holds the item whose events are currently
        /// subscribed, so they can be removed when the property changes.
        /// </summary>
        private DataSelectionItem m_dataSelectionItem;
        /// <summary>
        /// Performance display settings copied from the data selection's ADM and refreshed by its
        /// change events; FormatTimeRegionPerformanceString reads them.
        /// </summary>
        private PerformanceFormat m_performanceFormat;
        private TimeFormat m_performanceTimeFormat;
        private short m_performanceTimePrecision;
        private Unit m_performanceSpeedUnit;
        private short m_performanceSpeedPrecision;

        /// <summary>
        /// Template part names; each must match a TemplatePart attribute on the class.
        /// </summary>
        private const string PART_HeaderGrid = "PART_HeaderGrid";
        private const string PART_ListView = "PART_ListView";
        private const string PART_MinimumValuesListView = "PART_MinimumValuesListView";
        private const string PART_MaximumValuesListView = "PART_MaximumValuesListView";
        private const string PART_AverageValuesListView = "PART_AverageValuesListView";
        private const string PART_MeanValuesListView = "PART_MeanValuesListView";
        private const string PART_TotalValuesListView = "PART_TotalValuesListView";

        /// <summary>
        /// Shared units database, used to convert region average speeds from km/h to the configured
        /// unit.
        /// </summary>
        private static readonly UnitsDatabase s_unitsDatabase;
        #endregion // DependencyProperty and Fields

        #region ctor

        /// <summary>
        /// Registers the dependency properties. Only IsDisplayVisible, DataSelectionName,
        /// DataSelectionItem, MetricTable and EnableStatistics have change callbacks; the others
        /// are plain values for the template to bind to.
        /// </summary>
        static TimeRegionsMetricsControlBase()
        {
            IsDisplayVisibleProperty = DependencyProperty.Register("IsDisplayVisible", typeof(bool),
            typeof(TimeRegionsMetricsControlBase), new FrameworkPropertyMetadata(OnIsDisplayVisibleChanged));

            DataSelectionNameProperty = DependencyProperty.Register("DataSelectionName", typeof(string),
                typeof(TimeRegionsMetricsControlBase), new FrameworkPropertyMetadata(OnDataSelectionNameChanged));

            // This default black brush is one instance, shared by every control that has not set
            // its own color.
            DataSelectionColorProperty = DependencyProperty.Register("DataSelectionColor", typeof(Brush),
                typeof(TimeRegionsMetricsControlBase), new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb(0, 0, 0))));

            DataSelectionItemProperty = DependencyProperty.Register("DataSelectionItem",
                typeof(DataSelectionItem), typeof(TimeRegionsMetricsControlBase), new FrameworkPropertyMetadata(OnDataSelectionItemChanged));

            MetricTableProperty = DependencyProperty.Register("MetricTable", typeof(MetricTable),
                typeof(TimeRegionsMetricsControlBase), new FrameworkPropertyMetadata(OnMetricTableChanged));

            // The statistics collections get no default here; the instance constructor gives each
            // control its own fresh collections, so no two controls share one.
            MinimumValuesPropertyKey = DependencyProperty.RegisterReadOnly("MinimumValues",
                typeof(ObservableCollection<string>), typeof(TimeRegionsMetricsControlBase),
                new PropertyMetadata());
            MinimumValuesProperty = MinimumValuesPropertyKey.DependencyProperty;

            MaximumValuesPropertyKey = DependencyProperty.RegisterReadOnly("MaximumValues",
                typeof(ObservableCollection<string>), typeof(TimeRegionsMetricsControlBase),
                new PropertyMetadata());
            MaximumValuesProperty = MaximumValuesPropertyKey.DependencyProperty;

            AverageValuesPropertyKey = DependencyProperty.RegisterReadOnly("AverageValues",
                typeof(ObservableCollection<string>), typeof(TimeRegionsMetricsControlBase),
                new PropertyMetadata());
            AverageValuesProperty = AverageValuesPropertyKey.DependencyProperty;

            MeanValuesPropertyKey = DependencyProperty.RegisterReadOnly("MeanValues",
                typeof(ObservableCollection<string>), typeof(TimeRegionsMetricsControlBase),
                new PropertyMetadata());
            MeanValuesProperty = MeanValuesPropertyKey.DependencyProperty;

            TotalValuesPropertyKey = DependencyProperty.RegisterReadOnly("TotalValues",
                typeof(ObservableCollection<string>), typeof(TimeRegionsMetricsControlBase),
                new PropertyMetadata());
            TotalValuesProperty = TotalValuesPropertyKey.DependencyProperty;

            RegionsHeaderTemplateProperty = DependencyProperty.Register("RegionsHeaderTemplate",
                typeof(DataTemplate), typeof(TimeRegionsMetricsControlBase), new FrameworkPropertyMetadata());

            NoRegionsHeaderTemplateProperty = DependencyProperty.Register("NoRegionsHeaderTemplate",
                typeof(DataTemplate), typeof(TimeRegionsMetricsControlBase), new FrameworkPropertyMetadata());

            GridBrushProperty = DependencyProperty.Register("GridBrush", typeof(SolidColorBrush),
                typeof(TimeRegionsMetricsControlBase), new FrameworkPropertyMetadata());

            ShowRegionHeadersProperty = DependencyProperty.Register("ShowRegionHeaders", typeof(bool),
                typeof(TimeRegionsMetricsControlBase), new FrameworkPropertyMetadata());

            EnableStatisticsProperty = DependencyProperty.Register("EnableStatistics", typeof(bool),
                typeof(TimeRegionsMetricsControlBase),
                new FrameworkPropertyMetadata(OnEnableStatisticsChanged));

            // Auto-scrolling stays on unless it is turned off; ScrollDisplayToSelectedTimeRegions
            // checks it before scrolling.
            EnableAutoScrollingProperty = DependencyProperty.Register("EnableAutoScrolling", typeof(bool),
                typeof(TimeRegionsMetricsControlBase), new FrameworkPropertyMetadata(true));

            s_unitsDatabase = UnitsDatabase.Instance;
            // Controls of this type, and derived types that do not override this metadata, look up
            // the default style keyed by this base type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeRegionsMetricsControlBase),
                new FrameworkPropertyMetadata(typeof(TimeRegionsMetricsControlBase)));
        }

        /// <summary>
        /// Once UpdateViewModels has run, holds one view model per metric in
        /// MetricTable.DisplayedNames order. It is the ItemsSource, so changes here reach the
        /// displayed items directly.
        /// </summary>
        public ObservableCollection<TimeRegionsMetricViewModel> ViewModels { get; } = new ObservableCollection<TimeRegionsMetricViewModel>();

        /// <summary>
        /// Decides whether each statistics collection is filled; when one is false,
        /// UpdateStatistics leaves the matching collection empty. A change takes effect on the next
        /// pass that includes the Statistics stage.
        /// </summary>
        protected bool MinimumValuesVisible { get; set; } = true;
        protected bool MaximumValuesVisible { get; set; } = true;
        protected bool AverageValuesVisible { get; set; } = true;
        protected bool MeanValuesVisible { get; set; } = true;
        protected bool TotalValuesVisible { get; set; } = true;

        /// <summary>
        /// Region header descriptors, one per row of the item's region names. UpdateTimeRegions
        /// replaces the whole list and never edits it in place, so the setter's reference check
        /// raises PropertyChanged.
        /// </summary>
        IList<RegionDescriptorViewModelBase> m_timeRegionNames = new List<RegionDescriptorViewModelBase>();

        protected TimeRegionsMetricsControlBase()
        {
            // Each control gets its own collections through the read-only keys. UpdateStatistics
            // later clears and refills these same instances, so bindings never need to rebind.
            MinimumValues = new ObservableCollection<string>();
            MaximumValues = new ObservableCollection<string>();
            AverageValues = new ObservableCollection<string>();
            MeanValues = new ObservableCollection<string>();
            TotalValues = new ObservableCollection<string>();

            // With ItemsSource bound to ViewModels, UpdateViewModels and CleanUpViewModels change
            // the displayed items directly.
            ItemsSource = ViewModels;

            // Control events.
            Loaded += TimeRegionsMetricsControlBase_Loaded;
            // The Loaded handler runs any work that built up while the control could not update.
            Unloaded += TimeRegionsMetricsControlBase_Unloaded;
        }
        #endregion // ctor

        #region IDisposable Members

        /// <summary>
        /// Update stages as cumulative bit masks over the bits 16, 8, 4, 2 and 1: Widths is 16,
        /// Statistics 24, ColumnsOrRows 28, TimeRegions 29 (28 plus 1) and ViewModels 30 (28 plus
        /// 2). HasFlag tests every bit of a value, so an earlier stage also satisfies each later
        /// one. For example, SetDirty(Statistics) sets 24, which passes the Statistics and Widths
        /// tests but fails ColumnsOrRows, which needs bit 4. TimeRegions alone passes every test
        /// except ViewModels.
        /// </summary>
        [Flags]
        protected enum DirtyFlags
        {
            None = 0,
            TimeRegions = 29, // requires updating the time regions, the columns or rows, the statistics and the column widths.
            ViewModels = 30, // requires rebuilding the view models, updating the columns or rows, the statistics and the column widths.
            ColumnsOrRows = 28, // requires updating the columns or rows, the statistics and the column widths.
            Statistics = 24, // requires updating the statistics and the column widths.
            Widths = 16, // requires updating the column widths.
        }


        /// <summary>
        /// Releases the control's data selection subscriptions and its view models through
        /// Dispose(true).
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Clearing m_isLoaded makes CanUpdate false, so an UpdateControl already queued on the
        /// dispatcher does nothing. Setting DataSelectionItem to null runs
        /// OnDataSelectionItemChanged, which unhooks the item, its data selection and the ADM and
        /// disposes every view model.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_isLoaded = false;
                Loaded -= TimeRegionsMetricsControlBase_Loaded;
                Unloaded -= TimeRegionsMetricsControlBase_Unloaded;
                DataSelectionItem = null;
            }
        }
        #endregion // IDisposable Members

        #region Dependency Properties

        public bool IsDisplayVisible
        {
            get { return (bool)GetValue(IsDisplayVisibleProperty); }
            set { SetValue(IsDisplayVisibleProperty, value); }
        }

        /// <summary>
        /// Each static callback of this shape casts the sender and forwards to the instance method
        /// of the same name.
        /// </summary>
        static void OnIsDisplayVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeRegionsMetricsControlBase control = (TimeRegionsMetricsControlBase)d;

            control.OnIsDisplayVisibleChanged();
        }

        /// <summary>
        /// Calling UpdateControl directly runs the pending stages at once when the control becomes
        /// visible. While it is hidden, CanUpdate is false, nothing runs and flags keep
        /// accumulating.
        /// </summary>
        void OnIsDisplayVisibleChanged()
        {
            UpdateControl(); // don't need to set dirty, because this is the same method it calls.
        }

        public string DataSelectionName
        {
            get { return GetValue(DataSelectionNameProperty) as string; }
            set { SetValue(DataSelectionNameProperty, value); }
        }

        static void OnDataSelectionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeRegionsMetricsControlBase control = (TimeRegionsMetricsControlBase)d;

            control.OnDataSelectionNameChanged();
        }

        void OnDataSelectionNameChanged()
        {
            // A name change redraws the columns or rows, which also reruns the statistics and
            // width stages.
            SetDirty(DirtyFlags.ColumnsOrRows);
        }

        public DataSelectionItem DataSelectionItem
        {
            get { return GetValue(DataSelectionItemProperty) as DataSelectionItem; }
            set { SetValue(DataSelectionItemProperty, value); }
        }

        static void OnDataSelectionItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeRegionsMetricsControlBase control = (TimeRegionsMetricsControlBase)d;

            control.OnDataSelectionItemChanged();
        }

        /// <summary>
        /// Moves every subscription from the old item to the new one. The teardown must run before
        /// m_dataSelection is cleared, because UnHookADMPerformanceProperties reaches the ADM
        /// through it. TimesChanged is removed only for a connected item because it is only ever
        /// added in that state; m_dataSelectionItem_IsConnectedChanged keeps the two in step.
        /// </summary>
        void OnDataSelectionItemChanged()
        {
            // Clean up the old selection data.
            if (m_dataSelectionItem != null)
            {
                m_dataSelectionItem.RegionsChanged -= m_dataSelectionItem_RegionsChanged;
                m_dataSelectionItem.IsConnectedChanged -= m_dataSelectionItem_IsConnectedChanged;

                if (m_dataSelection != null)
                {
                    UnHookADMPerformanceProperties();

                    m_dataSelection.CaptionChanged -= m_dataSelection_CaptionChanged;
                    m_dataSelection.ColorChanged -= m_dataSelection_ColorChanged;

                    if (m_dataSelectionItem.IsConnected)
                    {
                        m_dataSelection.TimesChanged -= m_dataSelection_TimesChanged;
                    }

                    // Kill the data selection.
                    m_dataSelection.Terminating -= m_dataSelection_Terminating;
                    m_dataSelection = null;
                }

                m_dataSelectionItem = null;
            }

            // Clean up old view models.  (They use the data selection item.)
            CleanUpViewModels();

            // From here on m_dataSelectionItem equals the property value, which UpdateTimeRegions
            // relies on when it reads DataSelectionItem.
            m_dataSelectionItem = DataSelectionItem;

            if (m_dataSelectionItem != null)
            {
                m_dataSelectionItem.RegionsChanged += m_dataSelectionItem_RegionsChanged;
                m_dataSelectionItem.IsConnectedChanged += m_dataSelectionItem_IsConnectedChanged;

                m_dataSelection = m_dataSelectionItem.DataSelection;

                if (m_dataSelection != null)
                {
                    // Hooks the ADM and copies its current performance settings before any region
                    // strings are built.
                    HookUpAndSetADMPerformanceProperties();

                    m_dataSelection.CaptionChanged += m_dataSelection_CaptionChanged;
                    m_dataSelection.ColorChanged += m_dataSelection_ColorChanged;
                    m_dataSelection.Terminating += m_dataSelection_Terminating;

                    // Only a connected item follows the data selection's times; it listens to
                    // TimesChanged and jumps to the regions that are currently selected.
                    if (m_dataSelectionItem.IsConnected)
                    {
                        m_dataSelection.TimesChanged += m_dataSelection_TimesChanged;

                        // Scroll to the times selected.
                        ScrollDisplayToSelectedTimeRegions();
                    }

                    // A null Outing leaves the name null. This setter also marks ColumnsOrRows
                    // dirty through OnDataSelectionNameChanged.
                    DataSelectionName = m_dataSelection.Outing?.Caption;
                    DataSelectionColor = m_dataSelectionItem.Color.ToBrush();
                }
            }

            // The two flags together give 31, so every stage runs on the next update.
            SetDirty(DirtyFlags.TimeRegions | DirtyFlags.ViewModels);
        }

        public MetricTable MetricTable
        {
            get { return GetValue(MetricTableProperty) as MetricTable; }
            set { SetValue(MetricTableProperty, value); }
        }

        static void OnMetricTableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeRegionsMetricsControlBase control = (TimeRegionsMetricsControlBase)d;

            control.OnMetricTableChanged((MetricTable)e.NewValue);
        }

        /// <summary>
        /// Moves all table subscriptions to the new table. Setting MetricPropertyFactory to null
        /// unhooks the old factory's Changed event and marks ViewModels dirty. The paused-refresh
        /// flag is reset so that a pause on the old table cannot trigger a time-region refresh on
        /// the new one.
        /// </summary>
        void OnMetricTableChanged(MetricTable newValue)
        {
            // Clean up the old metric table.
            if (m_metricTable != null)
            {
                m_metricTable.MetricsChanged -= m_metricTable_MetricsChanged;
                m_metricTable.IsLocalPauseChanged -= m_metricTable_IsLocalPauseChanged;
                m_metricTable.ShowMinimumChanged -= m_metricTable_ShowMinimumChanged;
                m_metricTable.ShowMaximumChanged -= m_metricTable_ShowMaximumChanged;
                m_metricTable.ShowMeanChanged -= m_metricTable_ShowMeanChanged;
                m_metricTable.ShowAverageChanged -= m_metricTable_ShowAverageChanged;
                m_metricTable.ShowTotalChanged -= m_metricTable_ShowTotalChanged;
                m_metricTable.MetricPropertyFactoryChanged -= m_metricTable_MetricPropertyFactoryChanged;

                // ShowLapPerformanceChanged exists only on TimeRegionsMetricTable, so other table
                // types skip this step.
                if (m_metricTable is TimeRegionsMetricTable timeRegionsMetricTable)
                {
                    timeRegionsMetricTable.ShowLapPerformanceChanged -= timeRegionsMetricTable_ShowLapPerformanceChanged;
                }

                MetricPropertyFactory = null;

                CleanUpViewModels();

                m_timeRegionsUpdatedWhilstPaused = false;
            }

            m_metricTable = newValue;

            // Setup the new metric table.
            if (m_metricTable != null)
            {
                m_metricTable.MetricsChanged += m_metricTable_MetricsChanged;
                m_metricTable.IsLocalPauseChanged += m_metricTable_IsLocalPauseChanged;
                m_metricTable.ShowMinimumChanged += m_metricTable_ShowMinimumChanged;
                m_metricTable.ShowMaximumChanged += m_metricTable_ShowMaximumChanged;
                m_metricTable.ShowMeanChanged += m_metricTable_ShowMeanChanged;
                m_metricTable.ShowAverageChanged += m_metricTable_ShowAverageChanged;
                m_metricTable.ShowTotalChanged += m_metricTable_ShowTotalChanged;
                m_metricTable.MetricPropertyFactoryChanged += m_metricTable_MetricPropertyFactoryChanged;

                if (m_metricTable is TimeRegionsMetricTable timeRegionsMetricTable)
                {
                    timeRegionsMetricTable.ShowLapPerformanceChanged += timeRegionsMetricTable_ShowLapPerformanceChanged;
                }

                // The new table's current factory is taken at once; later replacements arrive
                // through MetricPropertyFactoryChanged.
                MetricPropertyFactory = m_metricTable.MetricPropertyFactory;
            }

            // Raised after every table change, including changes to or from null, so bindings to
            // ShowLapPerformance read it again.
            OnShowLapPerformanceChanged();

            SetDirty(DirtyFlags.TimeRegions | DirtyFlags.ViewModels);
        }

        private void timeRegionsMetricTable_ShowLapPerformanceChanged(object sender, EventArgs e)
        {
            OnShowLapPerformanceChanged();
        }

        public bool ShowLapPerformance
        {
            // False when there is no table or the table is not a TimeRegionsMetricTable.
            get => (m_metricTable as TimeRegionsMetricTable)?.ShowLapPerformance ?? false;
        }

        /// <summary>
        /// Virtual so derived controls can react to the setting; the base class only raises
        /// PropertyChanged.
        /// </summary>
        protected virtual void OnShowLapPerformanceChanged()
        {
            OnPropertyChanged(nameof(ShowLapPerformance));
        }

        /// <summary>
        /// A change to the displayed metrics rebuilds the view models and runs every later stage.
        /// </summary>
        void m_metricTable_MetricsChanged(object sender, EventArgs e)
        {
            SetDirty(DirtyFlags.ViewModels);
        }

        /// <summary>
        /// When the pause ends, a time-region refresh skipped during the pause is requested again,
        /// and UpdateControl runs at once instead of being queued; m_dirty is updated directly
        /// because that call follows right away. Each view model's AllowDataRefreshing then follows
        /// the pause state, and a connected item scrolls to the selected regions. When a pause
        /// starts, only the view models' refresh state changes.
        /// </summary>
        void m_metricTable_IsLocalPauseChanged(object sender, EventArgs e)
        {
            bool localPauseEnded = !m_metricTable.IsLocalPause;

            // Update the times and data if the pause has ended.
            if (localPauseEnded)
            {
                // If the time regions were updated whilst paused, then make sure they are updated.
                if (m_timeRegionsUpdatedWhilstPaused)
                {
                    m_timeRegionsUpdatedWhilstPaused = false;

                    m_dirty |= DirtyFlags.TimeRegions;
                }

                UpdateControl();
            }

            // Update the 'allow data refresh' state of the view models.
            foreach (TimeRegionsMetricViewModel viewModel in ViewModels)
            {
                viewModel.AllowDataRefreshing = localPauseEnded;
            }

            if (localPauseEnded && m_dataSelectionItem != null && m_dataSelectionItem.IsConnected)
            {
                // Scroll to the times selected.
                ScrollDisplayToSelectedTimeRegions();
            }
        }

        /// <summary>
        /// Each statistic visibility change redraws the columns or rows, which also refreshes the
        /// statistics and widths.
        /// </summary>
        void m_metricTable_ShowMinimumChanged(object sender, EventArgs e)
        {
            SetDirty(DirtyFlags.ColumnsOrRows);
        }

        void m_metricTable_ShowMaximumChanged(object sender, EventArgs e)
        {
            SetDirty(DirtyFlags.ColumnsOrRows);
        }

        void m_metricTable_ShowMeanChanged(object sender, EventArgs e)
        {
            SetDirty(DirtyFlags.ColumnsOrRows);
        }

        void m_metricTable_ShowAverageChanged(object sender, EventArgs e)
        {
            SetDirty(DirtyFlags.ColumnsOrRows);
        }

        void m_metricTable_ShowTotalChanged(object sender, EventArgs e)
        {
            SetDirty(DirtyFlags.ColumnsOrRows);
        }

        /// <summary>
        /// Only a new reference swaps the Changed handler and marks ViewModels dirty; assigning the
        /// same factory again does nothing.
        /// </summary>
        MetricPropertyFactory MetricPropertyFactory
        {
            get { return m_metricPropertyFactory; }
            set
            {
                if (value != m_metricPropertyFactory)
                {
                    if (m_metricPropertyFactory != null)
                    {
                        m_metricPropertyFactory.Changed -= m_metricPropertyFactory_Changed;
                    }

                    m_metricPropertyFactory = value;

                    if (m_metricPropertyFactory != null)
                    {
                        m_metricPropertyFactory.Changed += m_metricPropertyFactory_Changed;
                    }

                    SetDirty(DirtyFlags.ViewModels);
                }
            }
        }

        /// <summary>
        /// Goes through the setter so the handler swap and the dirty flag are handled in one place.
        /// </summary>
        void m_metricTable_MetricPropertyFactoryChanged(object sender, EventArgs e)
        {
            MetricPropertyFactory = m_metricTable.MetricPropertyFactory;
        }

        public SolidColorBrush GridBrush
        {
            get { return (SolidColorBrush)GetValue(GridBrushProperty); }
            set { SetValue(GridBrushProperty, value); }
        }

        public bool ShowRegionHeaders
        {
            get { return (bool)GetValue(ShowRegionHeadersProperty); }
            set { SetValue(ShowRegionHeadersProperty, value); }
        }

        public bool EnableStatistics
        {
            get { return (bool)GetValue(EnableStatisticsProperty); }
            set { SetValue(EnableStatisticsProperty, value); }
        }

        static void OnEnableStatisticsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeRegionsMetricsControlBase control = (TimeRegionsMetricsControlBase)d;

            control.OnEnableStatisticsChanged();
        }

        void OnEnableStatisticsChanged()
        {
            SetDirty(DirtyFlags.ColumnsOrRows);
        }

        public bool EnableAutoScrolling
        {
            get { return (bool)GetValue(EnableAutoScrollingProperty); }
            set { SetValue(EnableAutoScrollingProperty, value); }
        }

        /// <summary>
        /// Replaced only by UpdateTimeRegions. The setter raises PropertyChanged itself because
        /// this is a plain CLR property, not a dependency property.
        /// </summary>
        public IList<RegionDescriptorViewModelBase> TimeRegionNames
        {
            get { return m_timeRegionNames; }
            private set
            {
                if (m_timeRegionNames != value)
                {
                    m_timeRegionNames = value;

                    OnPropertyChanged(nameof(TimeRegionNames));
                }
            }
        }

        public Brush DataSelectionColor
        {
            get => GetValue(DataSelectionColorProperty) as Brush;
            set => SetValue(DataSelectionColorProperty, value);
        }

        /// <summary>
        /// The public setters write through the read-only keys; UpdateStatistics edits the existing
        /// collection and never assigns a new one.
        /// </summary>
        public ObservableCollection<string> MinimumValues
        {
            get => GetValue(MinimumValuesProperty) as ObservableCollection<string>;
            set => SetValue(MinimumValuesPropertyKey, value);
        }

        public ObservableCollection<string> MaximumValues
        {
            get => GetValue(MaximumValuesProperty) as ObservableCollection<string>;
            set => SetValue(MaximumValuesPropertyKey, value);
        }

        public ObservableCollection<string> AverageValues
        {
            get => GetValue(AverageValuesProperty) as ObservableCollection<string>;
            set => SetValue(AverageValuesPropertyKey, value);
        }

        public ObservableCollection<string> MeanValues
        {
            get => GetValue(MeanValuesProperty) as ObservableCollection<string>;
            set => SetValue(MeanValuesPropertyKey, value);
        }

        public ObservableCollection<string> TotalValues
        {
            get => GetValue(TotalValuesProperty) as ObservableCollection<string>;
            set => SetValue(TotalValuesPropertyKey, value);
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

        #region Templates Parts

        /// <summary>
        /// The header grid in the template.
        /// </summary>
        protected Grid HeaderGrid { get; private set; }

        /// <summary>
        /// The values list view in the template.
        /// </summary>
        protected ListView ValuesListView { get; private set; }

        /// <summary>
        /// The mimumum values list view.
        /// </summary>
        protected ListView MinimumValuesListView { get; private set; }

        /// <summary>
        /// The maximum values list view.
        /// </summary>
        protected ListView MaximumValuesListView { get; private set; }

        /// <summary>
        /// The average values list view.
        /// </summary>
        protected ListView AverageValuesListView { get; private set; }

        /// <summary>
        /// The mean values list view.
        /// </summary>
        protected ListView MeanValuesListView { get; private set; }

        /// <summary>
        /// The total values list view.
        /// </summary>
        protected ListView TotalValuesListView { get; private set; }

        /// <summary>
        /// The values scrollviewer.
        /// </summary>
        protected ScrollViewer ValuesListScrollViewer { get; private set; }

        /// <summary>
        /// The minimum values scrollviewer.
        /// </summary>
        protected ScrollViewer MinimumValuesScrollViewer { get; private set; }

        /// <summary>
        /// The maximum values scrollviewer.
        /// </summary>
        protected ScrollViewer MaximumValuesScrollViewer { get; private set; }

        /// <summary>
        /// The average values scrollviewer.
        /// </summary>
        protected ScrollViewer AverageValuesScrollViewer { get; private set; }

        /// <summary>
        /// The mean values scrollviewer.
        /// </summary>
        protected ScrollViewer MeanValuesScrollViewer { get; private set; }

        /// <summary>
        /// The total values scrollviewer.
        /// </summary>
        protected ScrollViewer TotalValuesScrollViewer { get; private set; }

        #endregion // Templates Parts

        #endregion // Dependency Properties

        #region Properties and Methods

        /// <summary>
        /// Whether the control is loaded, visible and has a metric table, so that it can be updated.
        /// </summary>
        bool CanUpdate
        {
            // Both SetDirty and UpdateControl check this. While it is false, flags only accumulate
            // in m_dirty, until Loaded, an IsDisplayVisible change or the end of a local pause
            // calls UpdateControl.
            get { return m_isLoaded && IsDisplayVisible && m_metricTable != null; }
        }

        /// <summary>
        /// Looks up every template part after the base template is applied and pairs each list view
        /// with its scroll viewer for derived classes to use. A cast throws if a part with that
        /// name has a different type.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            HeaderGrid = (Grid)GetTemplateChild(PART_HeaderGrid);

            ValuesListView = (ListView)GetTemplateChild(PART_ListView);
            ValuesListScrollViewer = ValuesListView.GetScrollViewer();

            MinimumValuesListView = (ListView)GetTemplateChild(PART_MinimumValuesListView);
            MinimumValuesScrollViewer = MinimumValuesListView.GetScrollViewer();

            MaximumValuesListView = (ListView)GetTemplateChild(PART_MaximumValuesListView);
            MaximumValuesScrollViewer = MaximumValuesListView.GetScrollViewer();

            AverageValuesListView = (ListView)GetTemplateChild(PART_AverageValuesListView);
            AverageValuesScrollViewer = AverageValuesListView.GetScrollViewer();

            MeanValuesListView = (ListView)GetTemplateChild(PART_MeanValuesListView);
            MeanValuesScrollViewer = MeanValuesListView.GetScrollViewer();

            TotalValuesListView = (ListView)GetTemplateChild(PART_TotalValuesListView);
            TotalValuesScrollViewer = TotalValuesListView.GetScrollViewer();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Only a height change requests the Widths stage, which runs the virtual
            // UpdateColumnWidths.
            if (sizeInfo.HeightChanged)
            {
                SetDirty(DirtyFlags.Widths);
            }
        }

        /// <summary>
        /// Marking the boundary feedback handled stops it from reaching the window, so touch
        /// scrolling past the end of a list does not shift the window.
        /// </summary>
        protected override void OnManipulationBoundaryFeedback(ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
            base.OnManipulationBoundaryFeedback(e);
        }

        #endregion // Properties and Methods

        #region Event Handlers

        /// <summary>
        /// Sets the loaded flag first so CanUpdate can pass, then runs all pending stages at once.
        /// </summary>
        void TimeRegionsMetricsControlBase_Loaded(object sender, RoutedEventArgs e)
        {
            m_isLoaded = true;
            UpdateControl(); // don't need to set dirty, because this is the same method it calls.
        }

        /// <summary>
        /// Virtual so derived classes can add their own unload handling; after an unload, SetDirty
        /// only records flags.
        /// </summary>
        protected virtual void TimeRegionsMetricsControlBase_Unloaded(object sender, RoutedEventArgs e)
        {
            m_isLoaded = false;
        }

        /// <summary>
        /// Drops only the data selection and its ADM; the item and its RegionsChanged and
        /// IsConnectedChanged handlers remain. Once m_dataSelection is null, IsConnectedChanged and
        /// auto-scrolling do nothing until a new item is set.
        /// </summary>
        void m_dataSelection_Terminating(object sender, EventArgs e)
        {
            if (m_dataSelection != null)
            {
                UnHookADMPerformanceProperties();

                m_dataSelection.CaptionChanged -= m_dataSelection_CaptionChanged;
                m_dataSelection.ColorChanged -= m_dataSelection_ColorChanged;

                // Mirrors the conditional subscription: TimesChanged is attached only while the
                // item is connected.
                if (m_dataSelectionItem.IsConnected)
                {
                    m_dataSelection.TimesChanged -= m_dataSelection_TimesChanged;
                }

                // Kill the data selection.
                m_dataSelection.Terminating -= m_dataSelection_Terminating;
                m_dataSelection = null;
            }
        }

        /// <summary>
        /// Rebuilds the header descriptors, one per row of the item's two-dimensional RegionNames.
        /// A BetweenEvents item uses the row's two name columns. Any other item pairs the first
        /// column with the formatted performance of TimeRegions at the same index, so TimeRegions
        /// needs at least as many entries as RegionNames has rows. While the table is paused or
        /// absent, nothing is rebuilt and m_timeRegionsUpdatedWhilstPaused records the skip, even
        /// though UpdateControl still clears the TimeRegions flag.
        /// </summary>
        void UpdateTimeRegions()
        {
            if (m_metricTable?.IsLocalPause == false)
            {
                if (m_dataSelectionItem != null)
                {
                    List<RegionDescriptorViewModelBase> timeRegionNames = new List<RegionDescriptorViewModelBase>();
                    DataSelectionItem item = DataSelectionItem;
                    var timeRegions = item.TimeRegions;
                    var regionNames = item.RegionNames;
                    BetweenEventsDataSelectionItem betweenEventsItem = item as BetweenEventsDataSelectionItem;

                    // GetLength(0) is the row count; an array with zero rows gives an empty header
                    // list.
                    int count = regionNames.GetLength(0);

                    for (int i = 0; i < count; i++)
                    {
                        if (betweenEventsItem != null)
                        {
                            timeRegionNames.Add(new BetweenEventsRegionDescriptorViewModel(regionNames[i, 0], regionNames[i, 1]));
                        }
                        else
                        {
                            timeRegionNames.Add(new TimeRegionDescriptorViewModel(regionNames[i, 0], FormatTimeRegionPerformanceString(timeRegions[i])));
                        }
                    }

                    // A new list every time, so bindings see a new reference.
                    TimeRegionNames = timeRegionNames;

                    foreach (TimeRegionsMetricViewModel viewModel in ViewModels)
                    {
                        // Each existing view model recalculates its values for the new regions
                        // before the ViewModels stage runs.
                        viewModel.UpdateValues();
                    }
                }
                else
                {
                    // Without an item the headers are emptied, while the view models are left for
                    // UpdateViewModels to clear.
                    TimeRegionNames = new List<RegionDescriptorViewModelBase>();
                }
            }
            else
            {
                m_timeRegionsUpdatedWhilstPaused = true;
            }
        }

        void m_dataSelectionItem_RegionsChanged(object sender, EventArgs e)
        {
            SetDirty(DirtyFlags.TimeRegions);
        }

        void m_dataSelection_CaptionChanged(object sender, EventArgs e)
        {
            // Outing may be null; in that case the previous name is kept.
            if (m_dataSelection?.Outing != null)
            {
                DataSelectionName = m_dataSelection.Outing.Caption;
            }
        }

        void m_dataSelection_ColorChanged(object sender, EventArgs e)
        {
            // The color comes from the item, not from the data selection; the check only skips the
            // update after the selection has terminated.
            if (m_dataSelection != null)
            {
                DataSelectionColor = m_dataSelectionItem.Color.ToBrush();
            }
        }

        /// <summary>
        /// Selection changes during a local pause do not scroll; instead, the end of the pause
        /// scrolls when the item is connected.
        /// </summary>
        void m_dataSelection_TimesChanged(object sender, EventArgs e)
        {
            if (m_metricTable?.IsLocalPause == false)
            {
                // Scroll to the times selected.
                ScrollDisplayToSelectedTimeRegions();
            }
        }

        /// <summary>
        /// Each ADM handler copies its setting into the cached field and requests a TimeRegions
        /// pass, because the performance strings are built only in UpdateTimeRegions.
        /// </summary>
        void adm_PerformanceFormatChanged(object sender, EventArgs e)
        {
            m_performanceFormat = m_dataSelection.ADM.PerformanceFormat;
            SetDirty(DirtyFlags.TimeRegions);
        }

        void adm_TimeFormatChanged(object sender, EventArgs e)
        {
            m_performanceTimeFormat = m_dataSelection.ADM.TimeFormat;
            SetDirty(DirtyFlags.TimeRegions);
        }

        void adm_TimePrecisionChanged(object sender, EventArgs e)
        {
            m_performanceTimePrecision = m_dataSelection.ADM.TimePrecision;
            SetDirty(DirtyFlags.TimeRegions);
        }

        void adm_SpeedUnitChanged(object sender, EventArgs e)
        {
            m_performanceSpeedUnit = m_dataSelection.ADM.SpeedUnit;
            SetDirty(DirtyFlags.TimeRegions);
        }

        void adm_SpeedPrecisionChanged(object sender, EventArgs e)
        {
            m_performanceSpeedPrecision = m_dataSelection.ADM.SpeedPrecision;
            SetDirty(DirtyFlags.TimeRegions);
        }

        /// <summary>
        /// Subscribes to the ADM's five performance settings and copies their current values, so
        /// formatting is correct before the first change event. With no data selection or no ADM it
        /// does nothing, and the previously cached values stay.
        /// </summary>
        void HookUpAndSetADMPerformanceProperties()
        {
            ADM adm = m_dataSelection?.ADM;

            if (adm != null)
            {
                adm.PerformanceFormatChanged += adm_PerformanceFormatChanged;
                adm.TimeFormatChanged += adm_TimeFormatChanged;
                adm.TimePrecisionChanged += adm_TimePrecisionChanged;
                adm.SpeedUnitChanged += adm_SpeedUnitChanged;
                adm.SpeedPrecisionChanged += adm_SpeedPrecisionChanged;

                m_performanceFormat = adm.PerformanceFormat;
                m_performanceTimeFormat = adm.TimeFormat;
                m_performanceTimePrecision = adm.TimePrecision;
                m_performanceSpeedUnit = adm.SpeedUnit;
                m_performanceSpeedPrecision = adm.SpeedPrecision;
            }
        }

        /// <summary>
        /// Must run while m_dataSelection still points to the old selection, since the ADM is
        /// reached through it.
        /// </summary>
        void UnHookADMPerformanceProperties()
        {
            ADM adm = m_dataSelection?.ADM;

            if (adm != null)
            {
                adm.PerformanceFormatChanged -= adm_PerformanceFormatChanged;
                adm.TimeFormatChanged -= adm_TimeFormatChanged;
                adm.TimePrecisionChanged -= adm_TimePrecisionChanged;
                adm.SpeedUnitChanged -= adm_SpeedUnitChanged;
                adm.SpeedPrecisionChanged -= adm_SpeedPrecisionChanged;
            }
        }

        /// <summary>
        /// When one metric's property set changes, only the view model that shows that metric gets
        /// new min and max brushes and recomputed values, and then the columns or rows are redrawn.
        /// Changes for metrics that are not displayed are ignored.
        /// </summary>
        void m_metricPropertyFactory_Changed(object sender, PropertyFactoryItemChangedEventArgs<QuantifiedName> e)
        {
            QuantifiedName metric = e.Key;
            // Find the display entry that's been changed, and update its properties.
            TimeRegionsMetricViewModel viewModel = ViewModels.FirstOrDefault(v => v.QuantifiedName == metric);

            if (viewModel != null)
            {
                PropertySet propertySet = MetricPropertyFactory[metric];

                viewModel.MinValueBrush = propertySet.GetMinBrush();
                viewModel.MaxValueBrush = propertySet.GetMaxBrush();
                viewModel.UpdateValues();
                SetDirty(DirtyFlags.ColumnsOrRows);
            }
        }

        /// <summary>
        /// Brings ViewModels in line with MetricTable.DisplayedNames. View models bound to another
        /// item, or to a metric no longer displayed, are removed; the rest are kept for reuse. The
        /// collection is then cleared and refilled in DisplayedNames order, reusing a kept view
        /// model with the same name or creating one with brushes from the factory. Without an item
        /// that has a data selection, a table and a factory, every view model is disposed instead.
        /// </summary>
        void UpdateViewModels()
        {
            if (m_dataSelectionItem?.DataSelection != null && m_metricTable != null && MetricPropertyFactory != null)
            {
                // Remove view models that are no longer valid.
                var inValidViewModels = ViewModels.Where(vm => vm.DataSelectionItem != m_dataSelectionItem
                    || !m_metricTable.DisplayedNames.Contains(vm.QuantifiedName)).ToList();
                // These are unhooked and disposed here because they are not carried into the
                // rebuilt collection.
                foreach (TimeRegionsMetricViewModel viewModel in inValidViewModels)
                {
                    ViewModels.Remove(viewModel);
                    viewModel.ValuesChanged -= viewModel_ValuesChanged;
                    viewModel.Dispose();
                }

                // Get a copy of the remaining view models so that we can reuse them if possible.
                List<TimeRegionsMetricViewModel> remainingViewModels = ViewModels.ToList();

                // Clear the view models, then add the new view models reusing existing ones if possible.
                ViewModels.Clear();

                // New view models start with refreshing off while the table is paused; reused ones
                // keep the state set by m_metricTable_IsLocalPauseChanged.
                bool allowRefresh = !m_metricTable.IsLocalPause;
                foreach (QuantifiedName metric in m_metricTable.DisplayedNames)
                {
                    // SingleOrDefault expects at most one kept view model per name and throws
                    // otherwise.
                    TimeRegionsMetricViewModel viewModel = remainingViewModels.SingleOrDefault(vm => vm.QuantifiedName == metric);

                    if (viewModel == null)
                    {
                        PropertySet propertySet = MetricPropertyFactory[metric];
                        viewModel = new TimeRegionsMetricViewModel(m_dataSelectionItem, metric, propertySet.GetMinBrush(), propertySet.GetMaxBrush())
                        {
                            AllowDataRefreshing = allowRefresh
                        };
                        viewModel.ValuesChanged += viewModel_ValuesChanged;
                    }
                    // Because of the clear and re-add, the ItemsControl sees a reset followed by
                    // one add per metric, even when the set of metrics has not changed.
                    ViewModels.Add(viewModel);
                }
            }
            else
            {
                CleanUpViewModels();
            }
        }

        /// <summary>
        /// Unhooks and disposes every view model, then empties the collection. The statistics
        /// collections keep their old strings until the next Statistics stage.
        /// </summary>
        void CleanUpViewModels()
        {
            foreach (TimeRegionsMetricViewModel viewModel in ViewModels)
            {
                viewModel.ValuesChanged -= viewModel_ValuesChanged;
                viewModel.Dispose();
            }
            ViewModels.Clear();
        }

        /// <summary>
        /// Called by UpdateControl for the ColumnsOrRows stage, after the time regions and view
        /// models are up to date.
        /// </summary>
        protected abstract void UpdateColumnsOrRows();

        /// <summary>
        /// New values from a view model only require the statistics and width stages.
        /// </summary>
        void viewModel_ValuesChanged(object sender, EventArgs e)
        {
            SetDirty(DirtyFlags.Statistics);
        }

        /// <summary>
        /// Each statistics collection is rebuilt by walking ViewModels, so entry i always belongs
        /// to ViewModels[i].
        /// </summary>
        void UpdateStatistics()
        {
            UpdateStatistics(MinimumValues, MinimumValuesVisible, vm => vm.MinimumValue);
            UpdateStatistics(MaximumValues, MaximumValuesVisible, vm => vm.MaximumValue);
            UpdateStatistics(AverageValues, AverageValuesVisible, vm => vm.AverageValue);
            UpdateStatistics(MeanValues, MeanValuesVisible, vm => vm.MeanValue);
            UpdateStatistics(TotalValues, TotalValuesVisible, vm => vm.TotalValue);
        }

        /// <summary>
        /// Clears the collection first, so a hidden statistic ends up empty; otherwise adds one
        /// string per view model.
        /// </summary>
        void UpdateStatistics(ObservableCollection<string> collection, bool visible, Func<TimeRegionsMetricViewModel, string> getValue)
        {
            collection.Clear();

            if (visible)
            {
                foreach (TimeRegionsMetricViewModel viewModel in ViewModels)
                {
                    collection.Add(getValue(viewModel));
                }
            }
        }

        /// <summary>
        /// Empty here; it runs last in UpdateControl, after the statistics, for derived classes
        /// that size columns.
        /// </summary>
        protected virtual void UpdateColumnWidths()
        {
        }

        /// <summary>
        /// Collects flags and, when the control can update and nothing is queued yet, posts one
        /// UpdateControl at the dispatcher's Normal priority. For example, three metric events in
        /// one dispatcher turn set ViewModels, ColumnsOrRows and Statistics; only the first event
        /// posts, and the single pass runs each stage once. If CanUpdate is false, nothing is
        /// posted and the flags wait.
        /// </summary>
        protected void SetDirty(DirtyFlags flag)
        {
            m_dirty |= flag;

            if (!m_updatePending && CanUpdate)
            {
                m_updatePending = true;

                Dispatcher.BeginInvoke(new Action(UpdateControl));
            }
        }

        /// <summary>
        /// Runs the pending stages in a fixed order, using a snapshot of m_dirty. Clearing one
        /// stage's bits also clears bits it shares with later stages, but the snapshot still lets
        /// those later stages run in this pass. m_updatePending is reset first, so SetDirty calls
        /// made during a stage can post another pass. When CanUpdate is false, m_dirty is left
        /// untouched.
        /// </summary>
        void UpdateControl()
        {
            m_updatePending = false;

            if (CanUpdate)
            {
                // For example, a snapshot of 31 after a new item passes every test, while 24 runs
                // only the statistics and width stages.
                var dirty = m_dirty;

                if (dirty.HasFlag(DirtyFlags.TimeRegions))
                {
                    UpdateTimeRegions();
                    m_dirty &= ~DirtyFlags.TimeRegions;
                }

                if (dirty.HasFlag(DirtyFlags.ViewModels))
                {
                    UpdateViewModels();
                    m_dirty &= ~DirtyFlags.ViewModels;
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

                if (dirty.HasFlag(DirtyFlags.Widths))
                {
                    UpdateColumnWidths();
                    m_dirty &= ~DirtyFlags.Widths;
                }
            }
        }

        /// <summary>
        /// Keeps the TimesChanged subscription in step with IsConnected; once the data selection
        /// has terminated there is nothing to hook.
        /// </summary>
        void m_dataSelectionItem_IsConnectedChanged(object sender, EventArgs e)
        {
            if (m_dataSelection == null)
            {
                return;
            }

            if (m_dataSelectionItem.IsConnected)
            {
                // Register to be notified when the time regions are selected.
                m_dataSelection.TimesChanged += m_dataSelection_TimesChanged;
            }
            else
            {
                // Unregister to be notified when the time regions are selected.
                m_dataSelection.TimesChanged -= m_dataSelection_TimesChanged;
            }
        }

        /// <summary>
        /// Finds the first of the item's time regions that intersects the data selection's current
        /// TimeRegion and asks the derived class to scroll there. If none intersects, index 0 is
        /// used; with no regions, nothing is scrolled. The scroll is queued at Background priority,
        /// below the Normal priority used by SetDirty, so a queued update runs first. For example,
        /// with regions 0 to 3 and only region 2 intersecting, the display scrolls to index 2.
        /// </summary>
        void ScrollDisplayToSelectedTimeRegions()
        {
            if (EnableAutoScrolling && m_dataSelection != null)
            {
                // Find the index of the first time region that's been selected.
                int firstSelectedTimeRegionIndex = 0;
                int regionCount = m_dataSelectionItem.TimeRegions.Length;

                if (regionCount > 0)
                {
                    for (int i = 0; i < regionCount; i++)
                    {
                        TimeRegion timeRegion = m_dataSelectionItem.TimeRegions[i];

                        // Determine if the time region intersects the selected region.
                        if (timeRegion.Intersects(m_dataSelection.TimeRegion))
                        {
                            firstSelectedTimeRegionIndex = i;
                            break;
                        }
                    }

                    Dispatcher.BeginInvoke(new Action(() => ScrollDisplayToTimeRegion(firstSelectedTimeRegionIndex)), DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// Implemented by derived classes; receives an index into the item's TimeRegions, from 0 to
        /// its length minus one.
        /// </summary>
        protected abstract void ScrollDisplayToTimeRegion(int timeRegionIndex);

        /// <summary>
        /// Builds the performance text for one region, or "-" when its average speed is NaN. In
        /// Time format, the region's Range is read as TimeSpan ticks and printed as seconds,
        /// minutes:seconds or hours:minutes:seconds. In any other format, the average speed is
        /// converted from km/h to the configured unit and rounded to the speed precision.
        /// </summary>
        string FormatTimeRegionPerformanceString(TimeRegion timeRegion)
        {
            string performance = "-";

            if (!double.IsNaN(timeRegion.AverageSpeed))
            {
                if (m_performanceFormat == PerformanceFormat.Time)
                {
                    // The format is "00." followed by one "0" per digit of precision; precision 3
                    // gives "00.000", padded to at least two integer digits.
                    string speedFormat = "00.";

                    for (int i = 0; i < m_performanceTimePrecision; ++i)
                    {
                        speedFormat += "0";
                    }

                    // For example, a Range of 754,321,000 ticks is 75.4321 s. It prints as
                    // "75.432" in Seconds, "01:15.432" in MinutesSeconds (1 minute and 15.4321 s)
                    // and "00:01:15.432" in HoursMinutesSeconds.
                    var timespan = TimeSpan.FromTicks((long)timeRegion.Range);

                    switch (m_performanceTimeFormat)
                    {
                        case TimeFormat.Seconds:
                            performance = timespan.TotalSeconds.ToString(speedFormat);
                            break;
                        case TimeFormat.MinutesSeconds:
                            {
                                int minutes = (int)timespan.TotalMinutes;
                                double seconds = timespan.TotalSeconds - (minutes * 60);
                                performance = string.Format("{0:D2}:{1}", minutes, seconds.ToString(speedFormat));
                            }
                            break;
                        case TimeFormat.HoursMinutesSeconds:
                            {
                                int hours = (int)timespan.TotalHours;
                                int minutes = (int)timespan.TotalMinutes - (hours * 60);
                                double seconds = timespan.TotalSeconds - (hours * 3600) - (minutes * 60);
                                performance = string.Format("{0:D2}:{1:D2}:{2}", hours, minutes, seconds.ToString(speedFormat));
                            }
                            break;
                        default:
                            // An unknown TimeFormat value throws instead of falling back to a
                            // default text.
                            throw new UnexpectedEnumValueException(nameof(m_performanceTimeFormat), (int)m_performanceTimeFormat, typeof(TimeFormat));
                    }
                }
                else
                {
                    string speedFormat = "00.";

                    for (int i = 0; i < m_performanceSpeedPrecision; ++i)
                    {
                        speedFormat += "0";
                    }

                    // The source speed is always treated as km/h.
                    double convertedDistance = s_unitsDatabase.Convert(timeRegion.AverageSpeed, Quantity.Speed, Unit.Kph, m_performanceSpeedUnit);

                    // For example, a converted 62.137 at precision 1 rounds to 62.1 and prints
                    // "62.1", and 7.46 rounds to 7.5 and prints "07.5".
                    var value = Math.Round(convertedDistance, m_performanceSpeedPrecision);
                    performance = value.ToString(speedFormat);
                }
            }

            return performance;
        }
        #endregion // Event Handlers

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Raised for TimeRegionNames and ShowLapPerformance, which are plain CLR properties
        /// alongside the dependency properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // INotifyPropertyChanged Members
    }
}
