/*
 * A WPF templated display that charts a user-chosen list of metrics across the data selections of
 * a task, with a column of cursor values beside the chart and a horizontal scroll bar for panning.
 * The control attaches to an ITaskSource. It hooks and unhooks the source, task and data-selection
 * events as they change, and it pushes names, ordering and data selections into ChartViewModel,
 * which owns the series. The scroll bar and m_sfChartContainer drive each other's position, and
 * the m_isRangeChange and m_isScrollValueChange flags stop a programmatic move on one side from
 * feeding back into the other. Real-time mode, global pause and local pause meet in
 * UpdateAllowDataRefreshing, which decides whether data refreshes and whether the user may pan.
 * Settings persist through ISerializable under a version number, and template parts exist only
 * after OnApplyTemplate, so most code checks them for null first.
 */
using Qualefen.UI;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Branding;
using DordaVio.Toolbox.Controls;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.Displays.MetricOverviewChart.ViewModels;
using DordaVio.Toolbox.Metrics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.Controls
{
    /// <summary>
    /// The TemplatePart attributes name the elements the control's style must supply.
    /// OnApplyTemplate looks each one up by name with an 'as' cast, so a part that is missing or of
    /// another type leaves its field null.
    /// </summary>
    [Serializable]
    [Display("Metric Overview Chart", LicenseLevel.Standard)]
    [System.Drawing.ToolboxBitmap(typeof(MetricOverviewChartControl), "MetricOverviewChartControl.png")]
    [ConfigurationPageReference(typeof(MetricSelectionConfigurationPage))]
    [TemplatePart(Name = PART_OuterGrid, Type = typeof(Grid))]
    [TemplatePart(Name = PART_GridSplitter, Type = typeof(GridSplitter))]
    [TemplatePart(Name = PART_SfChart, Type = typeof(ToolboxSfChart))]
    [TemplatePart(Name = PART_SfChartContainer, Type = typeof(SfChartContainer))]
    [TemplatePart(Name = PART_CursorRegionScrollViewer, Type = typeof(FastLineSeriesCursorValue))]
    [TemplatePart(Name = PART_HorizontalScrollBar, Type = typeof(ScrollBar))]
    public class MetricOverviewChartControl
        : DordaVio.Toolbox.Controls.Controls.Display, IDisplayDropTarget, IMetricDisplay, IMetricOrderingProperties, IMetricSingleConfiguration, ITimeRegionMetricsSettings, IDisposable, ISerializable
    {
        #region Fields

        /// <summary>
        /// The attached task source. It is changed only through SetTaskSource, which moves the
        /// TaskChanged and SourceChanged subscriptions from the old instance to the new one.
        /// </summary>
        private ITaskSource m_taskSource;
        /// <summary>
        /// The task read from the task source at the last HookupTask. Its events stay subscribed
        /// while this field is non-null, and UnhookTask clears it.
        /// </summary>
        private DataAnalysis.Task m_task;
        /// <summary>
        /// The source whose SlowLapFilterEnabledChanged event is subscribed. It is kept here so the
        /// handler can still be removed after TaskSource.Source has moved on to another object.
        /// </summary>
        private ADM m_source;
        /// <summary>
        /// Holds the metric names, the active name and their ordering, capped at s_metricLimit
        /// names. Both constructors create it and subscribe OrderChanged and NamesChanged, and
        /// Dispose removes those handlers.
        /// </summary>
        private SingleConfiguration<QuantifiedName> m_singleConfiguration;
        /// <summary>
        /// Per-display metric properties. The factory comes either from the serialized stream or is
        /// created lazily in HookupTask, and its parent is re-pointed at the current source's
        /// MetricProperties.
        /// </summary>
        private MetricPropertyFactory m_metricPropertyFactory;
        /// <summary>
        /// While false, MetricProperties returns null even if a factory exists, so consumers never
        /// see a factory that has no parent.
        /// </summary>
        private bool m_isParentFactoryInitialized;
        /// <summary>
        /// Raised around code that writes the scroll bar Value itself. While it is set,
        /// UpdateXAxisZoomPosition does not push that value back into the chart's zoom position.
        /// </summary>
        private bool m_isRangeChange;
        /// <summary>
        /// Set by every scroll bar value change. The next XAxisActualRangeChanged then skips its
        /// own scroll realignment, and that handler always clears the flag at its end.
        /// </summary>
        private bool m_isScrollValueChange;
        private bool m_isDisplayVisible;
        private bool m_isRealTime;
        /// <summary>
        /// The user-chosen cursor column width in pixels. NaN means the user never chose one and
        /// the column auto-sizes. The value is set after a splitter drag and is persisted.
        /// </summary>
        private double m_cursorRegionWidth = double.NaN;
        /// <summary>
        /// The selection recorded from SelectedIndexChanged. After a range change it is used to
        /// find and scroll back to the same X value, and -1 for the index means no selection is
        /// known.
        /// </summary>
        private double m_selectedXValue = double.NaN;
        private double m_selectedXIndex = -1;

        #endregion Fields

        #region Construction

        /// <summary>
        /// Init runs first because it creates ChartViewModel, which the configuration event
        /// handlers use.
        /// </summary>
        public MetricOverviewChartControl()
            : base(true)
        {
            Init();

            // A new display starts with no metric names and may hold up to s_metricLimit of them.
            m_singleConfiguration = new SingleConfiguration<QuantifiedName>(s_metricLimit);
            m_singleConfiguration.Ordering.OrderChanged += m_singleConfiguration_Ordering_OrderChanged;
            m_singleConfiguration.NamesChanged += m_singleConfiguration_NamesChanged;
        }

        /// <summary>
        /// This is the deserialization constructor. The keys it reads match those written by
        /// GetObjectData.
        /// </summary>
        private MetricOverviewChartControl(SerializationInfo info, StreamingContext context) : base(true)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // A stream from a newer format version is rejected. Older versions are read field
            // group by field group: version 1 holds the base settings and names, and version 2
            // adds colours, fonts and AutoSizeCursorRegion.
            var persistenceVersion = info.GetInt32(s_persistFileVersion);
            if (persistenceVersion > s_currentVersion)
            {
                throw new PersistenceVersionTooNewException();
            }

            // Init runs only after the version check has passed, so a rejected stream never
            // registers Loaded or builds a ChartViewModel.
            Init();

            if (persistenceVersion >= 1)
            {
                ShowGrid = info.GetBoolean(s_persistShowGrid);
                ShowCursorValues = info.GetBoolean(s_persistShowCursorValues);
                ShowOutOfRangeData = info.GetBoolean(s_persistShowOutOfRangeData);
                IncludeSlowLaps = info.GetBoolean(s_persistIncludeSlowLaps);
                m_cursorRegionWidth = info.GetDouble(s_persistCursorRegionWidth);
                // The layout mode is stored as a bool, where true means Overlaid and false means
                // Tiled.
                LayoutMode = info.GetBoolean(s_persistLayoutMode) ? LayoutMode.Overlaid : LayoutMode.Tiled;
                SeriesStyle = (SeriesStyle)info.GetInt32(s_persistSeriesStyle);

                // The factory is stored as a possibly-null object, so its change handlers are
                // attached only when one was restored.
                m_metricPropertyFactory = (MetricPropertyFactory)info.GetValue(s_persistMetricPropertyFactory, typeof(MetricPropertyFactory));
                if (m_metricPropertyFactory != null)
                {
                    m_metricPropertyFactory.Changed += m_metricPropertyFactory_PropertySetChanged;
                    m_metricPropertyFactory.PropertyChanged += m_metricPropertyFactory_PropertyChanged;
                }

                // Names are stored as a count followed by one string per index under keys built
                // from s_persistMetricFormatString. For example, a count of 3 reads the keys
                // "Metric 0", "Metric 1" and "Metric 2".
                var metricCount = info.GetInt32(s_persistMetricCount);
                var names = new List<QuantifiedName>(metricCount);
                for (var i = 0; i < metricCount; i++)
                {
                    names.Add(new QuantifiedName(info.GetString(string.Format(s_persistMetricFormatString, i))));
                }

                // GetInt32 throws SerializationException when the key is absent. In that case the
                // order falls back to Alphabetical and the restored names are sorted to match it.
                SortOrder? order = null;
                try
                {
                    order = (SortOrder)info.GetInt32(s_persistSortOrder);
                }
                catch (SerializationException)
                {
                    // Fail silently
                }
                if (!order.HasValue)
                {
                    order = SortOrder.Alphabetical;
                    names.Sort();
                }

                // The configuration is rebuilt with the restored names and order, and it is
                // subscribed the same way as in the default constructor.
                m_singleConfiguration = new SingleConfiguration<QuantifiedName>(s_metricLimit, names, order.Value);
                m_singleConfiguration.Ordering.OrderChanged += m_singleConfiguration_Ordering_OrderChanged;
                m_singleConfiguration.NamesChanged += m_singleConfiguration_NamesChanged;

                // These fields exist only in version 2 streams.
                if (persistenceVersion > 1)
                {
                    // A brush is restored only when its override flag was saved as true. Otherwise
                    // the styled brush stays. Colours are stored as Color.ToString text, which
                    // ColorConverter parses back.
                    m_isBackgroundOveridden = info.GetBoolean(s_persistIsBackgroundOveridden);
                    if (m_isBackgroundOveridden)
                    {
                        Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info.GetString(s_persistBackgroundColor)));
                    }

                    m_isForegroundOveridden = info.GetBoolean(s_persistIsForegroundOveridden);
                    if (m_isForegroundOveridden)
                    {
                        Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info.GetString(s_persistForegroundColor)));
                    }

                    m_isBorderOveridden = info.GetBoolean(s_persistIsBorderOveridden);
                    if (m_isBorderOveridden)
                    {
                        BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info.GetString(s_persistBorderColor)));
                    }

                    // The property defaults to true, so its change callback runs only when false
                    // is read, and that branch does not touch m_cursorRegionColumn, which is still
                    // null before the template is applied.
                    AutoSizeCursorRegion = info.GetBoolean(s_persistAutoSizeCursorRegion);

                    // Font settings are parsed with the WPF type converters, matching the ToString
                    // forms written by GetObjectData.
                    var fontFamilyConverter = new FontFamilyConverter();
                    FontFamily = (FontFamily)fontFamilyConverter.ConvertFromString(info.GetString(s_persistFontFamily));

                    FontSize = info.GetDouble(s_persistFontSize);

                    var fontStyleConverter = new FontStyleConverter();
                    FontStyle = (FontStyle)fontStyleConverter.ConvertFromString(info.GetString(s_persistFontStyle));

                    var fontWeightConverter = new FontWeightConverter();
                    FontWeight = (FontWeight)fontWeightConverter.ConvertFromString(info.GetString(s_persistFontWeight));
                }
            }
        }

        /// <summary>
        /// Init holds the setup that both constructors share.
        /// </summary>
        private void Init()
        {
            // Aliased edge mode turns off anti-aliasing for this element and its descendants, so
            // lines render on whole pixels.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            ShowPropertiesCommand = new SimpleCommand(OnShowProperties);

            // The Loaded handler takes keyboard focus and then removes itself, so this happens
            // only on the first load.
            Loaded += MetricOverviewChartControl_Loaded;

            // The branding object is disposed as soon as the plural slow-lap text has been read.
            using (var brandingInfo = new BrandingInfo())
            {
                SlowLapsHeader = $"Show {brandingInfo.GetBrandedText(Branding.BrandingText.SlowLap, Branding.BrandingCapitalisation.Plural)}";
            }

            // The shared styles dictionary is loaded once in the static constructor and merged
            // into every instance.
            Resources.MergedDictionaries.Add(s_metricControlStyles);
            // Setting DataContext to this lets template bindings resolve directly against this
            // control's properties.
            DataContext = this;
            // ChartViewModel is created last with a back-reference to this control. Every later
            // handler assumes that it is non-null.
            ChartViewModel = new ChartViewModel(this);
        }

        #endregion Construction

        #region Disposal

        /// <summary>
        /// The current version (2) is always written first. Every key written below is read back by
        /// the deserialization constructor according to that version.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            info.AddValue(s_persistFileVersion, s_currentVersion);

            info.AddValue(s_persistShowGrid, ShowGrid);
            info.AddValue(s_persistShowCursorValues, ShowCursorValues);
            info.AddValue(s_persistShowOutOfRangeData, ShowOutOfRangeData);
            info.AddValue(s_persistIncludeSlowLaps, IncludeSlowLaps);
            info.AddValue(s_persistCursorRegionWidth, m_cursorRegionWidth);
            info.AddValue(s_persistLayoutMode, LayoutMode == LayoutMode.Overlaid);
            info.AddValue(s_persistSeriesStyle, (int)SeriesStyle);
            // The factory is serialized as an object and may be null, and the reader checks for
            // that.
            info.AddValue(s_persistMetricPropertyFactory, m_metricPropertyFactory);

            // Names are written in the configuration's Names order under consecutive indexed keys.
            var metricNames = m_singleConfiguration.Names;
            var metricCount = metricNames.Count;
            info.AddValue(s_persistMetricCount, metricCount);
            for (var i = 0; i < metricCount; i++)
            {
                info.AddValue(string.Format(s_persistMetricFormatString, i), metricNames[i].ToString());
            }

            // The order saved is Alphabetical unless the ordering object implements
            // IDefaultOrdering, in which case its DefaultSortOrder is saved.
            var order = SortOrder.Alphabetical;
            var defaultOrdering = m_singleConfiguration.Ordering as IDefaultOrdering;
            if (defaultOrdering != null)
            {
                order = defaultOrdering.DefaultSortOrder;
            }
            info.AddValue(s_persistSortOrder, (int)order);

            info.AddValue(s_persistSeriesStrokeThickness, SeriesStrokeThickness);

            info.AddValue(s_persistIsBackgroundOveridden, IsBackgroundOveridden);
            // The colour is written whether or not its override flag is set. The reader only uses
            // it when the flag is true.
            info.AddValue(s_persistBackgroundColor, ((SolidColorBrush)Background).Color.ToString());

            info.AddValue(s_persistIsForegroundOveridden, IsForegroundOveridden);
            info.AddValue(s_persistForegroundColor, ((SolidColorBrush)Foreground).Color.ToString());

            info.AddValue(s_persistIsBorderOveridden, IsBorderOveridden);
            info.AddValue(s_persistBorderColor, ((SolidColorBrush)BorderBrush).Color.ToString());
            info.AddValue(s_persistAutoSizeCursorRegion, AutoSizeCursorRegion);

            // Font properties are written as their string forms so that the converters in the
            // constructor can parse them.
            info.AddValue(s_persistFontFamily, FontFamily.ToString());
            info.AddValue(s_persistFontSize, FontSize);
            info.AddValue(s_persistFontStyle, FontStyle.ToString());
            info.AddValue(s_persistFontWeight, FontWeight.ToString());
        }

        public void Dispose()
        {
            // A base class with a finalizer should not call GC.SuppressFinalize - however, this class is not designed to be
            // derived from - this motif is required for the correct operation of display clones
            // (ie. without finalization queue pressure)
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does work. It removes every handler this control placed on
        /// external objects and template parts, disposes the factory, and finally disposes
        /// ChartViewModel.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The task source's handlers are removed before the unhook calls so that no
                // TaskChanged or SourceChanged event can rehook anything during teardown.
                if (m_taskSource != null)
                {
                    m_taskSource.TaskChanged -= m_taskSource_TaskChanged;
                    m_taskSource.SourceChanged -= m_taskSource_SourceChanged;
                }
                // These three calls release the source, the task events and the data selections
                // held by the view model.
                UnhookSource();
                UnhookTask();
                UnhookDataSelections();

                m_singleConfiguration.Ordering.OrderChanged -= m_singleConfiguration_Ordering_OrderChanged;
                m_singleConfiguration.NamesChanged -= m_singleConfiguration_NamesChanged;

                if (m_metricPropertyFactory != null)
                {
                    m_metricPropertyFactory.Changed -= m_metricPropertyFactory_PropertySetChanged;
                    m_metricPropertyFactory.PropertyChanged -= m_metricPropertyFactory_PropertyChanged;
                    // After the factory is disposed, its field and the initialized flag are reset,
                    // so MetricProperties returns null from then on.
                    m_metricPropertyFactory.Dispose();
                    m_metricPropertyFactory = null;
                    m_isParentFactoryInitialized = false;
                }

                // The template parts are null if OnApplyTemplate never ran or the style lacked
                // them, so each one is checked before unsubscribing.
                if (m_gridSplitter != null)
                {
                    m_gridSplitter.DragCompleted -= m_gridSplitter_DragCompleted;
                }

                if (m_sfChartContainer != null)
                {
                    m_sfChartContainer.SizeChanged -= m_sfChartContainer_SizeChanged;
                    m_sfChartContainer.XAxisWidthChanged -= m_sfChartContainer_XAxisWidthChanged;
                    m_sfChartContainer.XAxisActualRangeChanged -= m_sfChartContainer_XAxisActualRangeChanged;
                    m_sfChartContainer.PreviewMouseDown -= m_sfChartContainer_PreviewMouseDown;
                    m_sfChartContainer.SelectedIndexChanged -= m_sfChartContainer_SelectedIndexChanged;
                }

                if (m_cursorRegionScrollViewer != null)
                {
                    m_cursorRegionScrollViewer.ScrollChanged -= m_cursorRegionScrollViewer_ScrollChanged;
                }

                if (m_horizontalScrollBar != null)
                {
                    m_horizontalScrollBar.ValueChanged -= m_horizontalScrollBar_ValueChanged;
                    m_horizontalScrollBar.PreviewMouseDown -= m_horizontalScrollBar_PreviewMouseDown;
                    m_horizontalScrollBar.PreviewMouseUp -= m_horizontalScrollBar_PreviewMouseUp;
                }

                ChartViewModel.Dispose();
            }
        }

        #endregion Disposal

        /// <summary>
        /// ToArray copies the displayed names into a new array, so callers cannot change the
        /// configuration through the result.
        /// </summary>
        public QuantifiedName[] Metrics => m_singleConfiguration.DisplayedNames.ToArray();

        #region IncludeSlowLaps

        /// <summary>Identifies the <see cref="IncludeSlowLaps"/> dependency property.</summary>
        public static readonly DependencyProperty IncludeSlowLapsProperty =
            DependencyProperty.Register(s_persistIncludeSlowLaps, typeof(bool), typeof(MetricOverviewChartControl), new FrameworkPropertyMetadata(true, OnIncludeSlowLapsChanged));

        /// <summary>
        /// The default is true. The dependency property is registered under the persistence key,
        /// which equals the CLR property name.
        /// </summary>
        public bool IncludeSlowLaps
        {
            get => (bool)GetValue(IncludeSlowLapsProperty);
            set => SetValue(IncludeSlowLapsProperty, value);
        }

        /// <summary>
        /// IncludeInLaps is a plain auto property. It is not persisted and raises no change
        /// notification.
        /// </summary>
        public bool IncludeInLaps { get; set; } = true;

        /// <summary>
        /// IncludeOutLaps likewise is not persisted and raises no notification.
        /// </summary>
        public bool IncludeOutLaps { get; set; } = true;

        /// <summary>
        /// This text is set once in Init from the branding's plural slow-lap text.
        /// </summary>
        public string SlowLapsHeader { get; set; }

        private static void OnIncludeSlowLapsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((MetricOverviewChartControl)d).OnIncludeSlowLapsChanged();

        /// <summary>
        /// The method raises the dedicated event first and then PropertyChanged under the
        /// persistence key.
        /// </summary>
        private void OnIncludeSlowLapsChanged()
        {
            IncludeSlowLapsChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(s_persistIncludeSlowLaps);
        }

        public event EventHandler IncludeSlowLapsChanged;

        #endregion IncludeSlowLaps

        #region CanFilterSlowLaps

        /// <summary>Identifies the <see cref="CanFilterSlowLaps"/> dependency property.</summary>
        public static readonly DependencyProperty CanFilterSlowLapsProperty =
            DependencyProperty.Register(nameof(CanFilterSlowLaps), typeof(bool), typeof(MetricOverviewChartControl), new FrameworkPropertyMetadata(false, OnCanFilterSlowLapsChanged));

        public bool CanFilterSlowLaps
        {
            get => (bool)GetValue(CanFilterSlowLapsProperty);
            set => SetValue(CanFilterSlowLapsProperty, value);
        }

        private static void OnCanFilterSlowLapsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((MetricOverviewChartControl)d).OnCanFilterSlowLapsChanged();

        /// <summary>
        /// This callback runs when HookupSource or the source's SlowLapFilterEnabledChanged handler
        /// copies the source's filter setting into CanFilterSlowLaps.
        /// </summary>
        private void OnCanFilterSlowLapsChanged()
        {
            if (!CanFilterSlowLaps)
            {
                // If we cannot filter slow laps, ensure that the include slow laps property is always true
                IncludeSlowLaps = true;
            }
        }

        #endregion CanFilterSlowLaps

        /// <inheritdoc />
        public System.Windows.Input.ICommand ShowPropertiesCommand { get; private set; }

        /// <inheritdoc />
        public LapOrdering LapOrdering { get; set; }

        /// <inheritdoc />
        public MinimumTimeRegionDuration MinimumDuration { get; set; }

        #region MinimumXAxisLabelWidth

        /// <summary>Identifies the <see cref="MinimumXAxisLabelWidth"/> dependency property.</summary>
        public static readonly DependencyProperty MinimumXAxisLabelWidthProperty =
            DependencyProperty.Register(nameof(MinimumXAxisLabelWidth), typeof(double), typeof(MetricOverviewChartControl), new FrameworkPropertyMetadata(1.0));

        /// <summary>
        /// In Lines style, UpdateZoomScale uses this as the smallest per-series label width, and
        /// ScrollToIndex and Home/End also pass it to the chart container.
        /// </summary>
        public double MinimumXAxisLabelWidth
        {
            get => (double)GetValue(MinimumXAxisLabelWidthProperty);
            set => SetValue(MinimumXAxisLabelWidthProperty, value);
        }

        #endregion MinimumXAxisLabelWidth

        #region XAxisLabelWidth

        /// <summary>Identifies the <see cref="XAxisLabelWidth"/> dependency property.</summary>
        public static readonly DependencyProperty XAxisLabelWidthProperty =
            DependencyProperty.Register(nameof(XAxisLabelWidth), typeof(double), typeof(MetricOverviewChartControl), new FrameworkPropertyMetadata(1.0));

        /// <summary>
        /// The setter is private. The value is written only by UpdateZoomScale, using the width the
        /// chart container returns.
        /// </summary>
        public double XAxisLabelWidth
        {
            get => (double)GetValue(XAxisLabelWidthProperty);
            private set => SetValue(XAxisLabelWidthProperty, value);
        }

        #endregion XAxisLabelWidth

        #region MinimumColumnWidth

        /// <summary>Identifies the <see cref="MinimumColumnWidth"/> dependency property.</summary>
        public static readonly DependencyProperty MinimumColumnWidthProperty =
            DependencyProperty.Register(nameof(MinimumColumnWidth), typeof(double), typeof(MetricOverviewChartControl), new FrameworkPropertyMetadata(1.0));

        /// <summary>
        /// In Bars style the label width becomes the displayed metric count times this value times
        /// the data-selection count. For example, 3 metrics, a width of 10 and 2 selections give
        /// 60.
        /// </summary>
        public double MinimumColumnWidth
        {
            get => (double)GetValue(MinimumColumnWidthProperty);
            set => SetValue(MinimumColumnWidthProperty, value);
        }

        #endregion MinimumColumnWidth

        #region ShowGrid

        /// <summary>Identifies the <see cref="ShowGrid"/> dependency property.</summary>
        public static readonly DependencyProperty ShowGridProperty =
            DependencyProperty.Register(s_persistShowGrid, typeof(bool), typeof(MetricOverviewChartControl), new FrameworkPropertyMetadata(true, OnShowGridChanged));

        public bool ShowGrid
        {
            get => (bool)GetValue(ShowGridProperty);
            set => SetValue(ShowGridProperty, value);
        }

        private static void OnShowGridChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((MetricOverviewChartControl)d).OnShowGridChanged();

        /// <summary>
        /// The change is announced through both ShowGridChanged and PropertyChanged.
        /// </summary>
        private void OnShowGridChanged()
        {
            ShowGridChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(s_persistShowGrid);
        }

        public event EventHandler ShowGridChanged;

        #endregion ShowGrid

        #region ShowCursorValues

        /// <summary>Identifies the <see cref="ShowCursorValues"/> dependency property.</summary>
        public static readonly DependencyProperty ShowCursorValuesProperty =
            DependencyProperty.Register(s_persistShowCursorValues, typeof(bool), typeof(MetricOverviewChartControl), new FrameworkPropertyMetadata(true, OnShowCursorValuesChanged));

        public bool ShowCursorValues
        {
            get => (bool)GetValue(ShowCursorValuesProperty);
            set => SetValue(ShowCursorValuesProperty, value);
        }

        private static void OnShowCursorValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((MetricOverviewChartControl)d).OnShowCursorValuesChanged();

        /// <summary>
        /// Before the template is applied only the notification runs. Afterwards, showing cursor
        /// values restores the saved pixel width if there is one, and every other case sets the
        /// column to Auto. For example, with a saved width of 180 the column becomes 180 pixels
        /// wide.
        /// </summary>
        private void OnShowCursorValuesChanged()
        {
            if (m_outerGrid != null)
            {
                if (ShowCursorValues && !double.IsNaN(m_cursorRegionWidth))
                {
                    m_cursorRegionColumn.Width = new GridLength(m_cursorRegionWidth, GridUnitType.Pixel);
                }
                else
                {
                    m_cursorRegionColumn.Width = new GridLength(0, GridUnitType.Auto);
                }
            }

            OnPropertyChanged(s_persistShowCursorValues);
        }

        #endregion ShowCursorValues

        #region ShowOutOfRangeData

        /// <summary>Identifies the <see cref="ShowOutOfRangeData"/> dependency property.</summary>
        public static readonly DependencyProperty ShowOutOfRangeDataProperty =
            DependencyProperty.Register(s_persistShowOutOfRangeData, typeof(bool), typeof(MetricOverviewChartControl), new FrameworkPropertyMetadata(false, OnShowOutOfRangeDataChanged));

        public bool ShowOutOfRangeData
        {
            get => (bool)GetValue(ShowOutOfRangeDataProperty);
            set => SetValue(ShowOutOfRangeDataProperty, value);
        }

        private static void OnShowOutOfRangeDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((MetricOverviewChartControl)d).OnShowOutOfRangeDataChanged();

        private void OnShowOutOfRangeDataChanged()
        {
            ShowOutOfRangeDataChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(s_persistShowOutOfRangeData);
        }

        public event EventHandler ShowOutOfRangeDataChanged;

        #endregion ShowOutOfRangeData

        #region LayoutMode

        /// <summary>Identifies the <see cref="LayoutMode"/> dependency property.</summary>
        public static readonly DependencyProperty LayoutModeProperty =
            DependencyProperty.Register(s_persistLayoutMode, typeof(LayoutMode), typeof(MetricOverviewChartControl), new FrameworkPropertyMetadata(LayoutMode.Overlaid, OnLayoutModeChanged));

        /// <summary>Gets or sets how the series are laid out.</summary>
        /// <value>One of the <see cref="LayoutMode"/> values.</value>
        public LayoutMode LayoutMode
        {
            get => (LayoutMode)GetValue(LayoutModeProperty);
            set => SetValue(LayoutModeProperty, value);
        }

        private static void OnLayoutModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((MetricOverviewChartControl)d).OnLayoutModeChanged();

        /// <summary>
        /// The view model switches between tiled and overlaid series. The cursor value refresh is
        /// queued at Render priority, so it runs after this change handler has returned rather than
        /// inside it.
        /// </summary>
        private void OnLayoutModeChanged()
        {
            ChartViewModel.IsTiled = (LayoutMode == LayoutMode.Tiled);
            Dispatcher.InvokeAsync(() => UpdateCursorValues(), System.Windows.Threading.DispatcherPriority.Render);
            OnPropertyChanged(s_persistLayoutMode);
        }

        #endregion LayoutMode

        #region SeriesStyle

        /// <summary>Identifies the <see cref="SeriesStyle"/> dependency property.</summary>
        public static readonly DependencyProperty SeriesStyleProperty =
            DependencyProperty.Register(s_persistSeriesStyle, typeof(SeriesStyle), typeof(MetricOverviewChartControl), new FrameworkPropertyMetadata(SeriesStyle.Lines, OnSeriesStyleChanged));

        public SeriesStyle SeriesStyle
        {
            get => (SeriesStyle)GetValue(SeriesStyleProperty);
            set => SetValue(SeriesStyleProperty, value);
        }

        private static void OnSeriesStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((MetricOverviewChartControl)d).OnSeriesStyleChanged();

        /// <summary>
        /// Only a notification is raised here. UpdateZoomScale reads SeriesStyle the next time it
        /// runs.
        /// </summary>
        private void OnSeriesStyleChanged()
        {
            OnPropertyChanged(s_persistSeriesStyle);
        }

        #endregion SeriesStyle

        #region SeriesStrokeThickness

        /// <summary>Identifies the <see cref="SeriesStrokeThickness"/> dependency property.</summary>
        public static readonly DependencyProperty SeriesStrokeThicknessProperty =
            DependencyProperty.Register(s_persistSeriesStrokeThickness, typeof(double), typeof(MetricOverviewChartControl), new FrameworkPropertyMetadata(1D, OnSeriesStrokeThicknessChanged));

        public double SeriesStrokeThickness
        {
            get => (double)GetValue(SeriesStrokeThicknessProperty);
            set => SetValue(SeriesStrokeThicknessProperty, value);
        }

        private static void OnSeriesStrokeThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((MetricOverviewChartControl)d).OnSeriesStrokeThicknessChanged();

        private void OnSeriesStrokeThicknessChanged()
        {
            OnPropertyChanged(s_persistSeriesStrokeThickness);
        }

        #endregion SeriesStrokeThickness

        #region IsBackgroundOveridden

        private bool m_isBackgroundOveridden = false;

        /// <summary>
        /// These override flags are plain fields with change notification. They decide which
        /// brushes the deserializer restores.
        /// </summary>
        public bool IsBackgroundOveridden
        {
            get => m_isBackgroundOveridden;
            set
            {
                if (value != m_isBackgroundOveridden)
                {
                    m_isBackgroundOveridden = value;
                    OnPropertyChanged(s_persistIsBackgroundOveridden);
                }
            }
        }

        #endregion IsBackgroundOveridden

        #region IsForegroundOveridden

        private bool m_isForegroundOveridden = false;

        public bool IsForegroundOveridden
        {
            get => m_isForegroundOveridden;
            set
            {
                if (value != m_isForegroundOveridden)
                {
                    m_isForegroundOveridden = value;
                    OnPropertyChanged(s_persistIsForegroundOveridden);
                }
            }
        }

        #endregion IsForegroundOveridden

        #region IsBorderOveridden

        private bool m_isBorderOveridden = false;

        public bool IsBorderOveridden
        {
            get => m_isBorderOveridden;
            set
            {
                if (value != m_isBorderOveridden)
                {
                    m_isBorderOveridden = value;
                    OnPropertyChanged(s_persistIsBorderOveridden);
                }
            }
        }

        #endregion IsBorderOveridden

        #region AutoSizeCursorRegion

        /// <summary>Identifies the <see cref="AutoSizeCursorRegion"/> dependency property.</summary>
        public static readonly DependencyProperty AutoSizeCursorRegionProperty =
            DependencyProperty.Register(s_persistAutoSizeCursorRegion, typeof(bool), typeof(MetricOverviewChartControl), new FrameworkPropertyMetadata(true, OnAutoSizeCursorRegionChanged));

        public bool AutoSizeCursorRegion
        {
            get => (bool)GetValue(AutoSizeCursorRegionProperty);
            set => SetValue(AutoSizeCursorRegionProperty, value);
        }

        private static void OnAutoSizeCursorRegionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((MetricOverviewChartControl)d).OnAutoSizeCursorRegionChanged();

        /// <summary>
        /// Turning auto-size on sets the column to Auto. Turning it off leaves the column alone and
        /// keeps m_cursorRegionWidth, so a later ShowCursorValues toggle can restore the pixel
        /// width.
        /// </summary>
        private void OnAutoSizeCursorRegionChanged()
        {
            if (AutoSizeCursorRegion)
            {
                m_cursorRegionColumn.Width = new GridLength(0, GridUnitType.Auto);
            }
            OnPropertyChanged(s_persistAutoSizeCursorRegion);
        }

        #endregion AutoSizeCursorRegion

        #region ShowMetricCursorNames

        /// <summary>Identifies the <see cref="ShowMetricCursorNames"/> dependency property.</summary>
        public static readonly DependencyProperty ShowMetricCursorNamesProperty =
            DependencyProperty.Register(nameof(ShowMetricCursorNames), typeof(bool), typeof(MetricOverviewChartControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// The cursor region's scroll handler turns this on and off depending on whether every row
        /// fits with its name shown.
        /// </summary>
        public bool ShowMetricCursorNames
        {
            get => (bool)GetValue(ShowMetricCursorNamesProperty);
            set => SetValue(ShowMetricCursorNamesProperty, value);
        }

        #endregion ShowMetricCursorNames

        #region IsGlobalPause

        /// <summary>Identifies the <see cref="IsGlobalPause"/> dependency property.</summary>
        public static readonly DependencyProperty IsGlobalPauseProperty =
            DependencyProperty.Register(nameof(IsGlobalPause), typeof(bool), typeof(MetricOverviewChartControl), new FrameworkPropertyMetadata(false, OnIsGlobalPauseChanged));

        /// <summary>
        /// Its value is recomputed inside UpdateAllowDataRefreshing: it is true only in real time
        /// when the task's AutoMove is off.
        /// </summary>
        public bool IsGlobalPause
        {
            get => (bool)GetValue(IsGlobalPauseProperty);
            set => SetValue(IsGlobalPauseProperty, value);
        }

        private static void OnIsGlobalPauseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((MetricOverviewChartControl)d).OnIsGlobalPauseChanged();

        /// <summary>
        /// The refresh logic is re-evaluated only in real time. When this property is set from
        /// inside UpdateAllowDataRefreshing, that method's re-entrancy guard makes the call a
        /// no-op.
        /// </summary>
        private void OnIsGlobalPauseChanged()
        {
            if (IsRealTime)
            {
                UpdateAllowDataRefreshing();
            }
        }

        #endregion IsGlobalPause

        #region IsLocalPause

        /// <summary>Identifies the <see cref="IsLocalPause"/> dependency property.</summary>
        public static readonly DependencyProperty IsLocalPauseProperty =
            DependencyProperty.Register(nameof(IsLocalPause), typeof(bool), typeof(MetricOverviewChartControl), new FrameworkPropertyMetadata(false, OnIsLocalPauseChanged));

        public bool IsLocalPause
        {
            get => (bool)GetValue(IsLocalPauseProperty);
            set => SetValue(IsLocalPauseProperty, value);
        }

        private static void OnIsLocalPauseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((MetricOverviewChartControl)d).OnIsLocalPauseChanged();

        /// <summary>
        /// A local pause change also recalculates the zoom scale, whether or not the display is in
        /// real time.
        /// </summary>
        private void OnIsLocalPauseChanged()
        {
            if (IsRealTime)
            {
                UpdateAllowDataRefreshing();
            }

            UpdateZoomScale();
        }

        #endregion IsLocalPause

        #region CanLocalPause

        /// <summary>Identifies the <see cref="CanLocalPause"/> dependency property.</summary>
        public static readonly DependencyProperty CanLocalPauseProperty =
            DependencyProperty.Register(nameof(CanLocalPause), typeof(bool), typeof(MetricOverviewChartControl), new FrameworkPropertyMetadata(false, OnCanLocalPauseChanged));

        public bool CanLocalPause
        {
            get => (bool)GetValue(CanLocalPauseProperty);
            set => SetValue(CanLocalPauseProperty, value);
        }

        private static void OnCanLocalPauseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((MetricOverviewChartControl)d).OnCanLocalPauseChanged();

        /// <summary>
        /// Losing permission to pause locally always clears any local pause that was in effect.
        /// </summary>
        private void OnCanLocalPauseChanged()
        {
            if (!CanLocalPause)
            {
                IsLocalPause = false;
            }
        }

        #endregion CanLocalPause

        /// <summary>
        /// These callbacks are attached to the inherited font properties through AddOwner in the
        /// static constructor. Each one only raises PropertyChanged under its persistence key.
        /// </summary>
        private static void OnFontFamilyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((MetricOverviewChartControl)d).OnFontFamilyChanged();

        private void OnFontFamilyChanged()
        {
            OnPropertyChanged(s_persistFontFamily);
        }

        private static void OnFontStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((MetricOverviewChartControl)d).OnFontStyleChanged();

        private void OnFontStyleChanged()
        {
            OnPropertyChanged(s_persistFontStyle);
        }

        private static void OnFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((MetricOverviewChartControl)d).OnFontSizeChanged();

        private void OnFontSizeChanged()
        {
            OnPropertyChanged(s_persistFontSize);
        }

        private static void OnFontWeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((MetricOverviewChartControl)d).OnFontWeightChanged();

        private void OnFontWeightChanged()
        {
            OnPropertyChanged(s_persistFontWeight);
        }

        #region ITaskSource

        /// <summary>
        /// Gets or sets the <see cref="TaskSource"/> that defines the dataset the subject is to display.
        /// </summary>
        public ITaskSource TaskSource
        {
            get => m_taskSource;
            set => SetTaskSource(value);
        }

        #endregion ITaskSource

        #region IDisplay

        /// <summary>
        /// The flag is true until the first UpdateMetrics call, so the series are built lazily when
        /// the display first becomes visible.
        /// </summary>
        private bool m_updateMetricsPending = true;

        /// <summary>
        /// When visibility changes, any pending metric build runs first, and then refresh and pause
        /// state are recalculated for the new visibility.
        /// </summary>
        public bool IsDisplayVisible
        {
            get => m_isDisplayVisible;
            set
            {
                if (value != m_isDisplayVisible)
                {
                    m_isDisplayVisible = value;
                    if (m_updateMetricsPending)
                    {
                        UpdateMetrics();
                    }
                    UpdateAllowDataRefreshing();
                }
            }
        }

        #endregion IDisplay

        #region IMetricDisplay

        /// <summary>
        /// The getter returns null until a parent factory has been set, even while a factory object
        /// exists.
        /// </summary>
        public MetricPropertyFactory MetricProperties
        {
            get
            {
                if (!m_isParentFactoryInitialized)
                {
                    return null;
                }

                return m_metricPropertyFactory;
            }

            // A new reference recomputes the initialized flag from the factory's Parent and raises
            // the change notifications.
            private set
            {
                if (!ReferenceEquals(value, m_metricPropertyFactory))
                {
                    m_metricPropertyFactory = value;
                    m_isParentFactoryInitialized = m_metricPropertyFactory?.Parent != null;
                    OnMetricPropertiesChanged();
                }
            }
        }

        public event EventHandler MetricPropertiesChanged;

        /// <summary>
        /// PropertyChanged is raised under the persisted "MetricProperties" name, followed by the
        /// MetricPropertiesChanged event.
        /// </summary>
        protected virtual void OnMetricPropertiesChanged()
        {
            OnPropertyChanged(s_metricPropertiesPropertyChangedEventArgs);
            MetricPropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion IMetricDisplay

        #region IMetricSingleConfiguration

        /// <inheritdoc />
        public int Limit => m_singleConfiguration.Limit;

        #region Metric Name Configuration

        /// <inheritdoc />
        public IList<QuantifiedName> Names => m_singleConfiguration.Names;

        /// <inheritdoc />
        public event EventHandler NamesChanged
        {
            // Subscriptions are forwarded to the configuration, so handlers attach directly to its
            // event and not to this control.
            add { m_singleConfiguration.NamesChanged += value; }
            remove { m_singleConfiguration.NamesChanged -= value; }
        }

        /// <inheritdoc />
        public QuantifiedName Active
        {
            get => m_singleConfiguration.Active;
            set
            {
                // The configuration is written only when the value actually differs from the
                // current active name.
                if (value != Active)
                {
                    m_singleConfiguration.Active = value;
                }
            }
        }

        /// <inheritdoc />
        public event EventHandler ActiveNameChanged
        {
            add { m_singleConfiguration.ActiveNameChanged += value; }
            remove { m_singleConfiguration.ActiveNameChanged -= value; }
        }

        #endregion Metric Name Configuration

        #region Metric Ordering

        /// <inheritdoc />
        public IOrdering<QuantifiedName> MetricOrdering => m_singleConfiguration.Ordering;

        #endregion Metric Ordering

        /// <inheritdoc />
        public bool IsDisplayed(QuantifiedName key) => m_singleConfiguration.IsDisplayed(key);

        #endregion IMetricSingleConfiguration

        /// <summary>Gets the chart view model.</summary>
        /// <value>Model for the chart.</value>
        public ChartViewModel ChartViewModel { get; private set; }

        #region IsRealTime

        /// <summary>Gets or sets whether the timeline is following task time.</summary>
        /// <value>True if the timeline is following task time, otherwise false.</value>
        public bool IsRealTime
        {
            // IsRealTime is a plain field, not a dependency property, and it is not persisted.
            get => m_isRealTime;

            set
            {
                if (value != m_isRealTime)
                {
                    m_isRealTime = value;

                    // A zoom position of 1 places the view at the end of the range, where the
                    // newest series is.
                    if (m_isRealTime && m_sfChartContainer != null)
                    {
                        // If switching to real-time, set the zoom position to the maximum so the latest data is visible
                        m_sfChartContainer.ZoomPosition = 1;
                    }
                    // Switching real time on or off changes the pause rules, so refresh state is
                    // recomputed.
                    UpdateAllowDataRefreshing();
                }
            }
        }

        #endregion IsRealTime

        #region Methods

        /// <summary>
        /// The call is ignored while either kind of pause is active. Otherwise the chart scrolls
        /// and the scroll bar is set to index - 1. For example, index 10 gives a Value of 9, and
        /// because m_isRangeChange is clear, that change sets the zoom position to 9 divided by the
        /// series count.
        /// </summary>
        public void ScrollToIndex(int index)
        {
            if (!IsLocalPause && !IsGlobalPause)
            {
                m_sfChartContainer?.ScrollToIndex(index, MinimumXAxisLabelWidth);
                m_horizontalScrollBar.Value = index - 1;
            }
        }

        /// <summary>
        /// The call does nothing before the template is applied, because the selection is passed
        /// straight to the chart container.
        /// </summary>
        public void SetSelectedSeriesDataContext(object selectedDataContext, IEnumerable<object> activeSeriesDataContexts)
        {
            if (m_sfChartContainer != null)
            {
                m_sfChartContainer.SelectedSeriesDataContext = selectedDataContext;
                m_sfChartContainer.SetActiveSeriesDataContexts(activeSeriesDataContexts);
            }
        }

        /// <summary>
        /// Cursor values are recomputed only while the display is visible and the chart container
        /// exists.
        /// </summary>
        public void UpdateCursorValues()
        {
            if (IsDisplayVisible && m_sfChartContainer != null)
            {
                m_sfChartContainer.UpdateCursorValues();
            }
        }

        #endregion Methods

        #region Parts

        /// <summary>
        /// These names must match the x:Name values in the control template.
        /// </summary>
        private const string PART_OuterGrid = "PART_OuterGrid";
        private const string PART_GridSplitter = "PART_GridSplitter";
        private const string PART_SfChart = "PART_SfChart";
        private const string PART_SfChartContainer = "PART_SfChartContainer";
        private const string PART_NumericalEmptyYAxis = "PART_NumericalEmptyYAxis";
        private const string PART_CursorRegionScrollViewer = "PART_CursorRegionScrollViewer";
        private const string PART_CursorRegionItemsControl = "PART_CursorRegionItemsControl";
        private const string PART_HorizontalScrollBar = "PART_HorizontalScrollBar";

        private Grid m_outerGrid;
        private ColumnDefinition m_cursorRegionColumn;
        private GridSplitter m_gridSplitter;
        private SfChartContainer m_sfChartContainer;
        private ScrollViewer m_cursorRegionScrollViewer;
        private ItemsControl m_cursorRegionItemsControl;
        private ScrollBar m_horizontalScrollBar;
        /// <summary>
        /// The dictionary is static and shared by all instances. It is loaded once in the static
        /// constructor and merged in Init.
        /// </summary>
        private static ResourceDictionary s_metricControlStyles;

        /// <summary>
        /// Column index 2 of the outer grid is taken as the cursor region column. A width restored
        /// from settings turns auto-size off and fixes that column to the saved pixel width.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_outerGrid = GetTemplateChild(PART_OuterGrid) as Grid;
            if (m_outerGrid != null)
            {
                if (m_outerGrid.ColumnDefinitions.Count >= 3)
                {
                    m_cursorRegionColumn = m_outerGrid.ColumnDefinitions[2];
                }
                if (!double.IsNaN(m_cursorRegionWidth))
                {
                    AutoSizeCursorRegion = false;
                    m_cursorRegionColumn.Width = new GridLength(m_cursorRegionWidth, GridUnitType.Pixel);
                }
            }

            m_gridSplitter = GetTemplateChild(PART_GridSplitter) as GridSplitter;
            if (m_gridSplitter != null)
            {
                m_gridSplitter.DragCompleted += m_gridSplitter_DragCompleted;
            }

            m_sfChartContainer = GetTemplateChild(PART_SfChartContainer) as SfChartContainer;
            if (m_sfChartContainer != null)
            {
                m_sfChartContainer.SizeChanged += m_sfChartContainer_SizeChanged;
                m_sfChartContainer.XAxisWidthChanged += m_sfChartContainer_XAxisWidthChanged;
                m_sfChartContainer.XAxisActualRangeChanged += m_sfChartContainer_XAxisActualRangeChanged;
                m_sfChartContainer.PreviewMouseDown += m_sfChartContainer_PreviewMouseDown;
                m_sfChartContainer.SelectedIndexChanged += m_sfChartContainer_SelectedIndexChanged;
            }

            m_cursorRegionScrollViewer = GetTemplateChild(PART_CursorRegionScrollViewer) as ScrollViewer;
            if (m_cursorRegionScrollViewer != null)
            {
                m_cursorRegionScrollViewer.ScrollChanged += m_cursorRegionScrollViewer_ScrollChanged;
            }

            m_cursorRegionItemsControl = GetTemplateChild(PART_CursorRegionItemsControl) as ItemsControl;

            m_horizontalScrollBar = GetTemplateChild(PART_HorizontalScrollBar) as ScrollBar;
            if (m_horizontalScrollBar != null)
            {
                m_horizontalScrollBar.ValueChanged += m_horizontalScrollBar_ValueChanged;
                m_horizontalScrollBar.PreviewMouseDown += m_horizontalScrollBar_PreviewMouseDown;
                m_horizontalScrollBar.PreviewMouseUp += m_horizontalScrollBar_PreviewMouseUp;
            }

            // Names start out shown. The cursor region scroll handler then hides them if the rows
            // do not fit.
            ShowMetricCursorNames = true;
        }

        #endregion Parts

        #region Events

        /// <summary>
        /// Provides class handling for the PreviewMouseDoubleClick event that occurs when the left mouse button
        /// is double clicked.
        /// </summary>
        /// <param name="e">MouseButtonEventArgs that contains the event data.</param>
        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            // Marking the tunnelling double-click as handled before calling the base stops
            // elements inside the template from receiving it.
            e.Handled = true;
            base.OnPreviewMouseDoubleClick(e);
        }

        /// <summary>
        /// Provides class handling for the PreviewMouseWheel event.
        /// </summary>
        /// <param name="e">MouseWheelEventArgs that contains the event data.</param>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Each standard wheel notch pans by one viewport width, and integer division drops
            // partial notches. For example, a Delta of 240 with a notch delta of 120 moves the
            // value back by 2 viewports, while a Delta of 60 gives 0 and does not move. A
            // ViewportSize of double.MaxValue disables wheel panning, and the wheel event is
            // always consumed.
            base.OnPreviewMouseWheel(e);
            if (m_horizontalScrollBar.ViewportSize != double.MaxValue)
            {
                m_horizontalScrollBar.Value -= (e.Delta / System.Windows.Forms.SystemInformation.MouseWheelScrollDelta) * m_horizontalScrollBar.ViewportSize;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Provides class handling for the PreviewLostKeyboardFocus event.
        /// </summary>
        /// <param name="e">KeyboardFocusChangedEventArgs that contains the event data.</param>
        protected override void OnPreviewLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // While focus is inside the control, focus moving anywhere except to this control or
            // to a context menu is cancelled. The base lost-focus handling runs in every case.
            if (IsKeyboardFocusWithin && e.NewFocus != this && !(e.NewFocus is ContextMenu))
            {
                e.Handled = true;
            }

            base.OnLostKeyboardFocus(e);
        }

        /// <summary>
        /// Provides a handler for the PreviewKeyDown event.
        /// </summary>
        /// <param name="e">The event information for the <see cref="System.Windows.Input.KeyEventArgs"/>.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Keys act only when no earlier handler consumed them. The first group runs only with
            // no modifier held.
            base.OnKeyDown(e);
            if (!e.Handled)
            {
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    switch (e.Key)
                    {
                        // These keys are matched but deliberately left unhandled, so they pass on
                        // to other handlers.
                        case Key.Select: break;
                        case Key.Print: break;
                        case Key.Execute: break;
                        case Key.Snapshot: break;
                        case Key.Insert: break;

                        // Up and Down move the chart's selected metric only when a task is
                        // present, but the key is consumed either way.
                        case Key.Up:
                        case Key.Down:
                            if (TaskSource?.Task != null)
                            {
                                ChartViewModel.MoveSelectedMetric(e.Key == Key.Up);
                            }
                            e.Handled = true;
                            break;

                        case Key.Left:
                        case Key.Right:
                            if (m_sfChartContainer != null)
                            {
                                // User manipulation stays set until the next key up. After the
                                // move, the scroll bar is synchronized under m_isRangeChange so
                                // that it does not move the chart again. For example, a zoom
                                // position of 0.25 with 40 series gives a Value of 10.
                                m_sfChartContainer.IsUserManipulation = true;
                                m_sfChartContainer.MoveIndex(e.Key == Key.Right);
                                m_isRangeChange = true;
                                m_horizontalScrollBar.Value = m_sfChartContainer.ZoomPosition * ChartViewModel.OrderedChartSeries.Count;
                                m_isRangeChange = false;
                            }
                            e.Handled = true;
                            break;

                        case Key.G:
                            ShowGrid = !ShowGrid;
                            e.Handled = true;
                            break;

                        case Key.C:
                            ShowCursorValues = !ShowCursorValues;
                            e.Handled = true;
                            break;

                        case Key.T:
                            LayoutMode = LayoutMode == LayoutMode.Overlaid ? LayoutMode.Tiled : LayoutMode.Overlaid;
                            e.Handled = true;
                            break;

                        case Key.P:
                            if (CanLocalPause)
                            {
                                IsLocalPause = !IsLocalPause;
                            }
                            e.Handled = true;
                            break;

                        // The bracket keys reorder the active metric. They are not marked handled,
                        // so the key keeps routing.
                        case Key.Oem4:
                            MoveMetric(true);
                            break;

                        case Key.Oem6:
                            MoveMetric(false);
                            break;

                        // Removing the active name raises NamesChanged, which rebuilds the series
                        // because the displayed set has changed.
                        case Key.Delete:
                            m_singleConfiguration.Names.Remove(m_singleConfiguration.Active);
                            break;

                        case Key.End:
                        case Key.Home:
                            // Home and End jump to the first or last series in display order. The
                            // scroll bar is then synchronized the same way as for Left and Right.
                            if (m_sfChartContainer != null && ChartViewModel.OrderedChartSeries.Any())
                            {
                                m_sfChartContainer.IsUserManipulation = true;
                                m_sfChartContainer.ScrollToIndex((e.Key == Key.Home) ? ChartViewModel.OrderedChartSeries.First().Index : ChartViewModel.OrderedChartSeries.Last().Index, MinimumXAxisLabelWidth);
                                m_isRangeChange = true;
                                m_horizontalScrollBar.Value = m_sfChartContainer.ZoomPosition * ChartViewModel.OrderedChartSeries.Count;
                                m_isRangeChange = false;
                            }
                            break;
                    }
                }
                else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) && Keyboard.IsKeyDown(Key.Return))
                {
                    OnShowProperties();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Provides a handler for the PreviewKeyUp event.
        /// </summary>
        /// <param name="e">The event information for the <see cref="System.Windows.Input.KeyEventArgs"/>.</param>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            // Key up ends any user manipulation started by the arrow or Home/End keys.
            base.OnPreviewKeyUp(e);
            if (m_sfChartContainer != null)
            {
                m_sfChartContainer.IsUserManipulation = false;
            }
        }

        #endregion Events

        #region Drag and Drop

        private System.Windows.Forms.DragDropEffects m_dragEffect;

        void IDisplayDropTarget.DragEnter(System.Windows.Forms.DragEventArgs e)
        {
            // Only data in the "Tbx_DragMetrics" format is accepted, as a copy. The effect is
            // cached so that DragOver can repeat it without checking the data again.
            m_dragEffect = e.Data.GetDataPresent("Tbx_DragMetrics") ? System.Windows.Forms.DragDropEffects.Copy : System.Windows.Forms.DragDropEffects.None;
            e.Effect = m_dragEffect;
        }

        void IDisplayDropTarget.DragOver(System.Windows.Forms.DragEventArgs e)
        {
            e.Effect = m_dragEffect;
        }

        void IDisplayDropTarget.DragLeave()
        {
            m_dragEffect = System.Windows.Forms.DragDropEffects.None;
        }

        void IDisplayDropTarget.Drop(System.Windows.Forms.DragEventArgs e)
        {
            // Names are read from the dropped stream, and names already in the list are skipped.
            // Each Add goes through the configuration, which raises NamesChanged.
            foreach (var name in ControlDragDrop.GetNames(e.Data.GetData("Tbx_DragMetrics") as Stream))
            {
                var metricName = new QuantifiedName(name);
                if (!Names.Contains(metricName))
                {
                    Names.Add(metricName);
                }
            }
        }

        #endregion Drag and Drop

        #region Private Members

        /// <summary>special care required for this method, it will be called a lot</summary>
        private bool m_updatingAllowDataRefreshing = false;

        /// <summary>
        /// Updates the <see cref="ChartViewModel.AllowDataRefreshing"/> property based on current
        /// settings.
        /// </summary>
        private void UpdateAllowDataRefreshing()
        {
            // Rules: global pause holds only in real time when the task does not auto-move, and
            // local pause is allowed only in real time without global pause. Data refreshes only
            // while the display is visible and nothing is paused. For example, in real time with
            // AutoMove on, no local pause and the display visible, refreshing is on and the scroll
            // bar is disabled.
            if (!m_updatingAllowDataRefreshing)
            {
                m_updatingAllowDataRefreshing = true;

                IsGlobalPause = IsRealTime && m_task != null && !m_task.AutoMove;
                CanLocalPause = IsRealTime && !IsGlobalPause;

                var pause = IsLocalPause || IsGlobalPause;

                if (IsDisplayVisible && !pause)
                {
                    ChartViewModel.AllowDataRefreshing = true;
                    if (m_sfChartContainer != null)
                    {
                        // Notifications resume first, and then cursor values are recomputed from
                        // the newly allowed data.
                        m_sfChartContainer.ResumeSeriesNotification();
                        UpdateCursorValues();
                    }
                }
                else
                {
                    // When stopping, series notifications are suspended before refreshing is
                    // disabled, which is the reverse of the resume order.
                    m_sfChartContainer?.SuspendSeriesNotification();
                    ChartViewModel.AllowDataRefreshing = false;
                }

                // In real time, the user can pan only while paused. Outside real time, the enabled
                // state of the scroll bar and chart is not changed here.
                if (IsRealTime)
                {
                    if (m_horizontalScrollBar != null)
                    {
                        m_horizontalScrollBar.IsEnabled = pause;
                    }
                    if (m_sfChartContainer != null)
                    {
                        m_sfChartContainer.IsUserMovementEnabled = pause;
                    }
                }

                m_updatingAllowDataRefreshing = false;
            }
        }

        /// <summary>
        /// Moves the selected metric up or down in the metric list.
        /// </summary>
        /// <param name="up">True to move up, false to move down.</param>
        private void MoveMetric(bool up)
        {
            // The target position is the active name's index in the displayed list, plus or minus
            // one, and it must fall within the ordering's count. For example, active at index 0
            // moving up gives -1, so nothing moves. An active name that is not displayed gives -1
            // from IndexOf, so up does nothing and down moves it to position 0.
            if (MetricOrdering != null)
            {
                var metric = m_singleConfiguration.Active;
                var index = m_singleConfiguration.DisplayedNames.IndexOf(metric);
                if (up)
                {
                    index--;
                }
                else
                {
                    index++;
                }
                if (index >= 0 && index < MetricOrdering.Count)
                {
                    MetricOrdering.Move(metric, index);
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="FrameworkElement.Loaded"/> event.
        /// </summary>
        private void MetricOverviewChartControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Attempt to ensure the focus of the whole stack not just this element so external key presses can be handled
            Keyboard.Focus(this);
            // The handler unsubscribes itself, so focus is grabbed only on the first load.
            Loaded -= MetricOverviewChartControl_Loaded;
        }

        /// <summary>
        /// Sets the parent factory to initialise the MetricPropertyFactory with.
        /// </summary>
        /// <param name="parent"></param>
        private void SetMetricPropertyFactoryParentFactory(DordaVio.DataAnalysis.MetricPropertyFactory parent)
        {
            // The factory is always re-initialised, even when the parent is null. The change
            // notification fires only when the parent switches between null and non-null.
            m_metricPropertyFactory.Initialise(parent);

            var isParentFactoryInitialized = parent != null;
            if (m_isParentFactoryInitialized != isParentFactoryInitialized)
            {
                m_isParentFactoryInitialized = isParentFactoryInitialized;
                OnMetricPropertiesChanged();
            }
        }

        /// <summary>
        /// Assigning the same instance again does nothing. The old source's events and hooks are
        /// removed before the new ones are attached, and the source is hooked before the task.
        /// </summary>
        private void SetTaskSource(ITaskSource taskSource)
        {
            if (!ReferenceEquals(taskSource, m_taskSource))
            {
                if (m_taskSource != null)
                {
                    m_taskSource.TaskChanged -= m_taskSource_TaskChanged;
                    m_taskSource.SourceChanged -= m_taskSource_SourceChanged;
                    UnhookSource();
                    UnhookTask();
                }

                m_taskSource = taskSource;

                if (m_taskSource != null)
                {
                    m_taskSource.TaskChanged += m_taskSource_TaskChanged;
                    m_taskSource.SourceChanged += m_taskSource_SourceChanged;
                    HookupSource();
                    HookupTask();
                }
            }
        }

        /// <summary>
        /// Hooks up the Source of the <see cref="TaskSource"/>.
        /// </summary>
        private void HookupSource()
        {
            // Unhooking first prevents double subscription when the method is called again. With
            // no source present, CanFilterSlowLaps keeps its last value.
            UnhookSource();
            if (TaskSource?.Source != null)
            {
                m_source = TaskSource.Source;
                m_source.SlowLapFilterEnabledChanged += m_source_SlowLapFilterEnabledChanged;
                CanFilterSlowLaps = m_source.SlowLapFilterEnabled;
            }
        }

        /// <summary>
        /// Unhooks up the Source of the <see cref="TaskSource"/>.
        /// </summary>
        private void UnhookSource()
        {
            if (m_source != null)
            {
                m_source.SlowLapFilterEnabledChanged -= m_source_SlowLapFilterEnabledChanged;
                m_source = null;
            }
        }

        /// <summary>
        /// Handles the <see cref="ADM.SlowLapFilterEnabledChanged"/> event.
        /// </summary>
        private void m_source_SlowLapFilterEnabledChanged(object sender, EventArgs e)
        {
            // The source's current filter permission is copied into CanFilterSlowLaps, which
            // forces IncludeSlowLaps back to true when filtering becomes unavailable.
            CanFilterSlowLaps = m_source.SlowLapFilterEnabled;
        }

        /// <summary>
        /// Hooks up the Task of the <see cref="TaskSource"/>.
        /// </summary>
        private void HookupTask()
        {
            // The old task is detached, and the factory's parent is reset to null so
            // MetricProperties reads null during the switch. The factory is then created if needed
            // and re-parented to the source's MetricProperties before the new task's events are
            // hooked.
            UnhookTask();

            if (m_metricPropertyFactory != null)
            {
                SetMetricPropertyFactoryParentFactory(null);
            }

            if (TaskSource?.Source != null)
            {
                if (m_metricPropertyFactory == null)
                {
                    // A new factory is created only when none came from deserialization or an
                    // earlier task.
                    m_metricPropertyFactory = new MetricPropertyFactory(TaskSource.Source.MetricProperties);
                    m_metricPropertyFactory.Changed += m_metricPropertyFactory_PropertySetChanged;
                    m_metricPropertyFactory.PropertyChanged += m_metricPropertyFactory_PropertyChanged;
                }

                SetMetricPropertyFactoryParentFactory(TaskSource.Source.MetricProperties);

                m_task = m_taskSource.Task;
                if (m_task != null)
                {
                    m_task.Terminating += m_task_Terminating;
                    m_task.DataSelectionsChanged += m_task_DataSelectionsChanged;
                    m_task.SortOrderChanged += m_task_SortOrderChanged;
                    m_task.ActiveDataSelectionChanged += m_task_ActiveDataSelectionChanged;
                    m_task.AutoMoveChanged += m_task_AutoMoveChanged;
                    m_task.RegionFinders.ActiveChanged += m_task_RegionFinders_ActiveChanged;

                    SetXAxisTitle();
                    HookupDataSelections();
                }
            }

            // Refresh and pause state is recomputed even when no task was found. Without a task,
            // global pause is false.
            UpdateAllowDataRefreshing();
        }

        /// <summary>
        /// Unhooks up the Task of the <see cref="TaskSource"/>.
        /// </summary>
        private void UnhookTask()
        {
            if (m_task != null)
            {
                m_task.Terminating -= m_task_Terminating;
                m_task.DataSelectionsChanged -= m_task_DataSelectionsChanged;
                m_task.SortOrderChanged -= m_task_SortOrderChanged;
                m_task.ActiveDataSelectionChanged -= m_task_ActiveDataSelectionChanged;
                m_task.AutoMoveChanged -= m_task_AutoMoveChanged;
                m_task.RegionFinders.ActiveChanged -= m_task_RegionFinders_ActiveChanged;
                m_task = null;
            }
        }

        /// <summary>
        /// Hooks up the DataSelections of the <see cref="TaskSource"/>.
        /// </summary>
        private void HookupDataSelections()
        {
            // When data selections exist they are handed to the view model, and then the zoom and
            // cursor values are recalculated for them. If they do not exist, the view model's
            // selections are dropped.
            if (TaskSource?.Source != null && TaskSource.Task?.DataSelections != null)
            {
                ChartViewModel.HookupDataSelections(TaskSource.Task.DataSelections);
                UpdateZoomScale();
                UpdateCursorValues();
            }
            else
            {
                UnhookDataSelections();
            }
        }

        /// <summary>
        /// Unhooks up the DataSelections of the <see cref="TaskSource"/>.
        /// </summary>
        private void UnhookDataSelections()
        {
            ChartViewModel.UnhookDataSelections();
        }

        /// <summary>
        /// Handles the <see cref="ISource.SourceChanged"/> event.
        /// </summary>
        private void m_taskSource_SourceChanged(object sender, EventArgs e)
        {
            // The source is rehooked and the data selections are refreshed. The factory's parent
            // follows the new source's properties, or becomes null if there is no source.
            HookupSource();
            HookupDataSelections();

            if (m_metricPropertyFactory != null)
            {
                SetMetricPropertyFactoryParentFactory(TaskSource.Source?.MetricProperties);
            }
        }

        /// <summary>
        /// Handles the <see cref="ITaskSource.TaskChanged"/> event.
        /// </summary>
        private void m_taskSource_TaskChanged(object sender, EventArgs e)
        {
            HookupTask();
        }

        /// <summary>
        /// Handles the <see cref="Task.DataSelectionsChanged"/> event.
        /// </summary>
        private void m_task_DataSelectionsChanged(object sender, EventArgs e)
        {
            HookupDataSelections();
        }

        /// <summary>
        /// Handles the <see cref="Task.SortOrderChanged"/> event.
        /// </summary>
        private void m_task_SortOrderChanged(object sender, EventArgs e)
        {
            // A change in sort order rebuilds the chart's data selections in full, the same way a
            // change in the selection set does.
            HookupDataSelections();
        }

        /// <summary>
        /// Handles the <see cref="Task.ActiveDataSelectionChanged"/> event.
        /// </summary>
        private void m_task_ActiveDataSelectionChanged(object sender, EventArgs e)
        {
            // Only the highlighted metric is updated. The series are not rebuilt.
            ChartViewModel.UpdateSelectedMetric();
        }

        /// <summary>
        /// Handles the <see cref="Task.AutoMoveChanged"/> event.
        /// </summary>
        private void m_task_AutoMoveChanged(object sender, EventArgs e)
        {
            // AutoMove decides global pause, so the refresh state is recalculated.
            UpdateAllowDataRefreshing();
        }

        /// <summary>
        /// Handles the <see cref="DefineRegionFinders.ActiveChanged"/> event.
        /// </summary>
        private void m_task_RegionFinders_ActiveChanged(object sender, EventArgs e)
        {
            SetXAxisTitle();
        }

        private void SetXAxisTitle()
        {
            // The title is the active region finder's name, or empty without a task. The exact
            // name "Lap" is replaced by the branded plural text.
            var title = m_task?.RegionFinders.Active ?? string.Empty;
            if (title == "Lap")
            {
                using (var branding = new BrandingInfo())
                {
                    title = branding.GetBrandedText(Branding.BrandingText.Lap, Branding.BrandingCapitalisation.Plural);
                }
            }

            ChartViewModel.XAxis.Title = title;
        }

        /// <summary>
        /// Handles the <see cref="Task.Terminating"/> event.
        /// </summary>
        private void m_task_Terminating(object sender, EventArgs e)
        {
            // The data selections are released from the view model before the task's events are
            // removed.
            UnhookDataSelections();
            UnhookTask();
        }

        internal void DataSelectionDataChanged()
        {
            // The zoom scale is not recalculated while locally paused, so the frozen view keeps
            // its scroll range. Outside real time, the trackballs are refreshed without a forced
            // redraw.
            if (!IsLocalPause)
            {
                UpdateZoomScale();
            }

            if (!IsRealTime)
            {
                m_sfChartContainer.RefreshTrackBalls(false);
            }
        }

        private void m_metricPropertyFactory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the factory is re-raised under the persisted
            // "MetricProperties" name.
            OnPropertyChanged(s_metricPropertiesPropertyChangedEventArgs);
        }

        private void m_metricPropertyFactory_PropertySetChanged(object sender, PropertyFactoryItemChangedEventArgs<QuantifiedName> e)
        {
            // Only the metric whose key changed is refreshed in the view model. The "persisted
            // state" notification then tells listeners that savable settings changed.
            ChartViewModel.RefreshMetricProperties(e.Key);
            OnPropertyChanged(s_persistedStateChangedEventArgs);
        }

        private void m_singleConfiguration_Ordering_OrderChanged(object sender, EventArgs e)
        {
            // The view model reorders its series to match the configuration, and then Names is
            // announced as changed.
            ChartViewModel.UpdateMetricOrder(m_singleConfiguration.DisplayedNames);
            OnPropertyChanged(s_namesPropertyChangedEventArgs);
        }

        /// <summary>
        /// Handles the NamesChanged event of the single configuration.
        /// </summary>
        private void m_singleConfiguration_NamesChanged(object sender, EventArgs e)
        {
            // The series are regenerated only when the displayed set differs from the view model's
            // names, not just their order. For example, [A, B] against [B, A] skips regeneration,
            // while [A, B] against [A, C] runs it.
            if (ChartViewModel.MetricNames.Count != m_singleConfiguration.DisplayedNames.Count ||
                !ChartViewModel.MetricNames.All(m_singleConfiguration.DisplayedNames.Contains))
            {
                // Local pause is lifted for the rebuild so that, in real time, refreshing is
                // enabled while the series are created. The pause is then restored if it had been
                // on.
                var localPauseActive = IsLocalPause;
                IsLocalPause = false;

                // This triggers an expensive series regeneration
                UpdateMetrics();

                if (localPauseActive)
                {
                    IsLocalPause = true;
                }
            }
        }

        private void UpdateMetrics()
        {
            // Clearing the pending flag stops IsDisplayVisible from rebuilding the series again.
            // The rebuild uses the displayed names in their current order.
            m_updateMetricsPending = false;
            ChartViewModel.UpdateMetrics(m_singleConfiguration.DisplayedNames);
        }

        /// <summary>OnScrollChanged event handler.</summary>
        /// <param name="sender">Object where the event handler is attached.</param>
        /// <param name="e">Event data.</param>
        private void m_cursorRegionScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // This is a kind of fudge. It switches the metric names on and off on each selected row in the cursor
            // value stack panel depending on whether all can be accommodated on a single stack panel screen. It was
            // the only way I could think of getting the ScrollViewer, StackPanel and DataTemplater to 'play nice'
            if (e.ViewportHeightChange != 0 || e.ExtentHeightChange != 0)
            {
                // When the viewport size changes, always jump back to the home position
                m_cursorRegionScrollViewer.ScrollToHome();

                // The first item's container is taken as the height of every row. The container
                // can be null if it has not been generated yet, and then nothing changes.
                if (!m_cursorRegionItemsControl.Items.IsEmpty)
                {
                    // The height of the control ItemTemplates will change if the metric name appears or disappears from
                    // each one. So we check if the items heights have changed.
                    var element = (ContentPresenter)m_cursorRegionItemsControl.ItemContainerGenerator.ContainerFromItem(m_cursorRegionItemsControl.Items[0]);

                    if (element != null)
                    {
                        // There is a case where the items heights do not change but we need the ExtentHeight to be updated
                        if (element.ActualHeight == m_previousCursorValueHeight)
                        {
                            // When the row height is unchanged, names are shown exactly when the
                            // whole list fits in the viewport.
                            ShowMetricCursorNames = m_cursorRegionScrollViewer.ViewportHeight >= m_cursorRegionScrollViewer.ExtentHeight;
                        }
                        else
                        {
                            // Check if we should turn name display on
                            if (!ShowMetricCursorNames)
                            {
                                // The estimate adds one line of name text, rounded up, plus 2
                                // pixels to each row. For example, a FontSize of 12 and a
                                // LineSpacing of 1.2 give 15, so 5 rows of 20 need (20 + 15 + 2) *
                                // 5 = 185, which fits a viewport of 200.
                                var lineSpacing = Math.Ceiling(FontSize * FontFamily.LineSpacing);
                                if ((element.ActualHeight + lineSpacing + 2) * m_cursorRegionItemsControl.Items.Count < m_cursorRegionScrollViewer.ViewportHeight)
                                {
                                    ShowMetricCursorNames = true;
                                }
                            }
                            // Check for the initial state when ShowMetricCursorNames is false, but previousCursorValueHeight = 0
                            // We need to hide the names to see if the ScrollViewer needs them at all. If it doesn't we then set
                            // ShowMetricCursorName = true again in the else branch of the outer if
                            else if (m_cursorRegionScrollViewer.ViewportHeight < m_cursorRegionScrollViewer.ExtentHeight)
                            {
                                ShowMetricCursorNames = false;
                            }

                            // Remembering the height lets the next scroll change tell whether the
                            // rows were resized by a name toggle.
                            m_previousCursorValueHeight = element.ActualHeight;
                        }
                    }
                }
            }
        }

        private void m_gridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The dragged width becomes the saved pixel width. Auto-size is turned off so that the
            // width sticks, and the persisted-state notification marks the settings as changed.
            m_cursorRegionWidth = m_cursorRegionColumn.ActualWidth;
            AutoSizeCursorRegion = false;

            OnPropertyChanged(s_persistedStateChangedEventArgs);
        }

        private void m_sfChartContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A new chart size changes how many series fit, so the scroll range is recomputed
            // first.
            UpdateZoomScale();

            if (IsRealTime && IsGlobalPause)
            {
                // We need the new X-Axis range to be used before setting the scrollbar position
                m_isRangeChange = true;
                // In real time with global pause on, the scroll bar is pinned to its maximum,
                // which keeps the newest data in view.
                m_horizontalScrollBar.Value = m_horizontalScrollBar.Maximum;
                m_isRangeChange = false;
            }
        }

        private void m_sfChartContainer_XAxisWidthChanged(object sender, EventArgs e)
        {
            if (m_horizontalScrollBar != null)
            {
                // The scroll bar is kept exactly as wide as the plotted X axis, so scroll
                // positions line up with axis positions.
                var width = m_sfChartContainer.XAxis.ActualWidth;
                m_horizontalScrollBar.Width = width;
                m_horizontalScrollBar.MaxWidth = width;
            }
            UpdateZoomScale();
        }

        private void m_sfChartContainer_XAxisActualRangeChanged(object sender, EventArgs e)
        {
            // This block is skipped when the range change came from the scroll bar itself. That
            // avoids moving the scroll bar again in response to its own movement.
            if (!m_isScrollValueChange)
            {
                var numItems = ChartViewModel.OrderedChartSeries.Count;

                // In unpaused real time, the cursor jumps to the last series (index 0 when there
                // are none), and the scroll bar is pinned to its maximum so the view follows new
                // data.
                if (IsRealTime && !IsGlobalPause && !IsLocalPause)
                {
                    // Force the cursor values to the last series (might not be valid when we haven't updated series)
                    m_sfChartContainer.SetCursorValuesToIndex(numItems == 0 ? 0 : numItems - 1);
                    // We need the new X-Axis range to be used before setting the scrollbar position
                    m_isRangeChange = true;
                    m_horizontalScrollBar.Value = m_horizontalScrollBar.Maximum;
                    m_isRangeChange = false;
                    m_sfChartContainer.RefreshTrackBalls(false);
                }
                else if (numItems == 0 ||
                    double.IsInfinity(m_sfChartContainer.XAxis.ZoomPosition) ||
                    double.IsNaN(m_sfChartContainer.XAxis.ZoomPosition))
                {
                    m_isRangeChange = true;
                    m_horizontalScrollBar.Value = 0;
                    m_isRangeChange = false;
                    m_sfChartContainer.RefreshTrackBalls(false);
                }
                UpdateZoomScale();
            }

            // While the user may move the view and a selection is recorded, its X value is looked
            // up again. A changed index scrolls to it, and a value no longer present scrolls to
            // the middle series, for example index 4 of 9.
            if (m_sfChartContainer.IsUserMovementEnabled && !double.IsNaN(m_selectedXValue))
            {
                var index = m_sfChartContainer.GetIndexOfXValue(m_selectedXValue);
                if (index != m_selectedXIndex)
                {
                    if (index != -1)
                    {
                        m_sfChartContainer.ShowTrackBalls();
                        ScrollToIndex(index);
                    }
                    else
                    {
                        var mid = ChartViewModel.OrderedChartSeries.Count / 2;
                        ScrollToIndex(mid);
                    }
                }
            }

            // The flag is cleared on every call, so it suppresses at most one range change.
            m_isScrollValueChange = false;
        }

        private void m_sfChartContainer_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A left click in real time starts a local pause when one is allowed, freezing the
            // view so the user can inspect it.
            if (e.ChangedButton == MouseButton.Left && IsRealTime && CanLocalPause)
            {
                IsLocalPause = true;
            }
        }

        private void m_sfChartContainer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selection is stored as both an X value and an index, so it can be found again
            // after the range shifts.
            m_selectedXValue = m_sfChartContainer.SelectedXValue;
            m_selectedXIndex = m_sfChartContainer.SelectedIndex;
        }

        /// <summary>
        /// This needs the chart container and at least one series. The container turns the series
        /// count and minimum label width into the label width, the scroll range and the viewport.
        /// </summary>
        private void UpdateZoomScale()
        {
            if (m_sfChartContainer != null && ChartViewModel.OrderedChartSeries.Any())
            {
                double minimumXAxisLabelWidth;
                // Bars need room for every metric of every data selection, so the minimum width
                // scales with both counts.
                if (SeriesStyle == SeriesStyle.Bars && m_singleConfiguration.DisplayedNames.Any())
                {
                    minimumXAxisLabelWidth = m_singleConfiguration.DisplayedNames.Count * MinimumColumnWidth * TaskSource.Task.DataSelections.Count;
                }
                else
                {
                    minimumXAxisLabelWidth = MinimumXAxisLabelWidth;
                }

                var viewPortWidth = double.MaxValue;
                var minimum = 0.0;
                var maximum = 1.0;
                XAxisLabelWidth = m_sfChartContainer.UpdateZoomScale(ChartViewModel.OrderedChartSeries.Count, minimumXAxisLabelWidth, out viewPortWidth, out minimum, out maximum);

                if (SeriesStyle == SeriesStyle.Bars &&
                    TaskSource?.Task?.DataSelections != null &&
                    TaskSource.Task.DataSelections.Count > 1)
                {
                    // Bars with several selections shift the plot by half a label plus 2 pixels.
                    // For example, a label width of 60 gives an offset of 32, and every other case
                    // uses 1.
                    m_sfChartContainer.XAxisPlotOffset = (XAxisLabelWidth / 2) + 2;
                }
                else
                {
                    m_sfChartContainer.XAxisPlotOffset = 1;
                }

                // The scroll bar range and viewport come straight from the container, so scroll
                // bar values are measured in series units.
                m_horizontalScrollBar.Minimum = minimum;
                m_horizontalScrollBar.Maximum = maximum;
                m_horizontalScrollBar.ViewportSize = viewPortWidth;
            }
        }

        /// <summary>The old value of the cursor value can change if ShowMetricCursorNames changes.</summary>
        private double m_previousCursorValueHeight = 0;

        private void m_horizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The flag is set on every value change, including programmatic ones made under
            // m_isRangeChange.
            m_isScrollValueChange = true;
            UpdateXAxisZoomPosition();
        }

        private void m_horizontalScrollBar_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (m_sfChartContainer != null)
            {
                // Pressing on the scroll bar marks the movement as user-driven for the chart
                // container, until the mouse is released.
                m_sfChartContainer.IsUserManipulation = true;
            }
        }

        private void m_horizontalScrollBar_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (m_sfChartContainer != null)
            {
                m_sfChartContainer.IsUserManipulation = false;
            }
        }

        /// <summary>
        /// Updates XAxis width after value changes.
        /// </summary>
        private void UpdateXAxisZoomPosition()
        {
            // The zoom position is the scroll value divided by the series count. For example, a
            // value of 10 with 40 series gives 0.25. With zero series, the double division gives
            // NaN or infinity rather than throwing. The trackball refresh is queued at Render
            // priority so it runs after this handler returns.
            if (!m_isRangeChange)
            {
                if (m_sfChartContainer?.XAxis != null)
                {
                    m_sfChartContainer.ZoomPosition = m_horizontalScrollBar.Value / ChartViewModel.OrderedChartSeries.Count;
                    Dispatcher.InvokeAsync(
                        () =>
                        {
                            m_sfChartContainer.RefreshTrackBalls(true);
                        },
                        System.Windows.Threading.DispatcherPriority.Render);
                }
            }
        }

        private void OnShowProperties()
        {
            // The view model closes the window through RequestClose. The owner is set from this
            // control's HWND, and ShowDialog blocks until the dialog closes.
            var model = new PropertiesViewModel(this);
            var window = new PropertiesWindow(model);
            model.Parent = window;
            model.RequestClose += (s, e) => window.Close();

            // Ensure the window owner is the same as this class or disabling modal bases on window does not work
            var source = (HwndSource)PresentationSource.FromVisual(this);
            var helper = new WindowInteropHelper(window);
            helper.Owner = source.Handle;

            window.ShowDialog();
        }

        #endregion Private Members

        #region State

        #region Field Names / Data

        /// <summary>
        /// This is the maximum number of metric names the configuration accepts.
        /// </summary>
        private const int s_metricLimit = 64;

        /// <summary>
        /// This version is written by GetObjectData and is the newest one the constructor accepts.
        /// Reads of fields added later are guarded by version checks.
        /// </summary>
        private const int s_currentVersion = 2;

        /// <summary>
        /// This key holds the persistence version, which is always read first.
        /// </summary>
        private const string s_persistFileVersion = "MetricOverviewChartControlFileVersion";

        /// <summary>Holds whether the grid should be shown on the display</summary>
        private const string s_persistShowGrid = "ShowGrid";

        /// <summary>Holds whether cursor values should be shown on the display in version 2 format</summary>
        private const string s_persistShowCursorValues = "ShowCursorValues";

        /// <summary>Holds whether to show out of range data on the display in version 2 format</summary>
        private const string s_persistShowOutOfRangeData = "ShowOutOfRangeData";

        /// <summary>Holds whether to include slow laps in the calculations in version 2 format</summary>
        private const string s_persistIncludeSlowLaps = "IncludeSlowLaps";

        /// <summary>Holds width of the cursor region column in pixels (non-IEEE format) in version 2 format</summary>
        private const string s_persistCursorRegionWidth = "CursorRegionWidth";

        private const string s_persistLayoutMode = "LayoutMode";

        private const string s_persistSeriesStyle = "SeriesStyle";

        /// <summary>
        /// The same text serves as the serialization key and as the PropertyChanged name for
        /// MetricProperties.
        /// </summary>
        private const string s_persistMetricPropertyFactory = "MetricProperties";

        #endregion Field Names / Data

        #region Field Names / Metric

        /// <summary>
        /// Holds the count of the metrics, required to read in new style names
        /// </summary>
        private const string s_persistMetricCount = "Metric List Count";

        /// <summary>
        /// Holds the format string used to construct the metric list names
        /// </summary>
        private const string s_persistMetricFormatString = "Metric {0}";

        /// <summary>
        /// This key is optional on read. A stream without it loads with alphabetical order.
        /// </summary>
        private const string s_persistSortOrder = "SortOrder";

        #endregion Field Names / Metric

        #region Additional to Main Binary Serialisation

        private const string s_persistSeriesStrokeThickness = "SeriesStrokeThickness";

        private const string s_persistIsBackgroundOveridden = "IsBackgroundOveridden";

        private const string s_persistBackgroundColor = "BackgroundColor";

        private const string s_persistIsForegroundOveridden = "IsForegroundOveridden";

        private const string s_persistForegroundColor = "ForegroundColor";

        private const string s_persistIsBorderOveridden = "IsBorderOveridden";

        private const string s_persistBorderColor = "BorderColor";

        private const string s_persistAutoSizeCursorRegion = "AutoSizeCursorRegion";

        private const string s_persistFontFamily = "FontFamily";

        private const string s_persistFontSize = "FontSize";

        private const string s_persistFontStyle = "FontStyle";

        private const string s_persistFontWeight = "FontWeight";

        #endregion Additional to Main Binary Serialisation

        /// <summary>
        /// The event args are created once and reused for every notification.
        /// </summary>
        private static readonly PropertyChangedEventArgs s_namesPropertyChangedEventArgs = new PropertyChangedEventArgs(nameof(Names));

        private static readonly PropertyChangedEventArgs s_metricPropertiesPropertyChangedEventArgs = new PropertyChangedEventArgs(s_persistMetricPropertyFactory);

        /// <summary>
        /// "persisted state" is not a real property name. It signals that something worth saving
        /// has changed.
        /// </summary>
        private static readonly PropertyChangedEventArgs s_persistedStateChangedEventArgs = new PropertyChangedEventArgs("persisted state");

        #endregion State

        #region Static Constructors

        /// <summary>
        /// The default style key override makes WPF apply this type's own style, which supplies the
        /// template parts. AddOwner attaches change callbacks to the inherited font properties so
        /// font edits raise the persisted notifications.
        /// </summary>
        static MetricOverviewChartControl()
        {
            ControlsInitializer.Initialize();
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetricOverviewChartControl), new FrameworkPropertyMetadata(typeof(MetricOverviewChartControl)));
            s_metricControlStyles = new ResourceDictionary { Source = new Uri("/DordaVio.Toolbox.Displays.MetricOverviewChart;component/Styles/MetricOverviewChartControlStyles.xaml", UriKind.RelativeOrAbsolute) };
            FontFamilyProperty.AddOwner(
                typeof(MetricOverviewChartControl),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnFontFamilyChanged)));

            FontStyleProperty.AddOwner(
                typeof(MetricOverviewChartControl),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnFontStyleChanged)));

            FontSizeProperty.AddOwner(
                typeof(MetricOverviewChartControl),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnFontSizeChanged)));

            FontWeightProperty.AddOwner(
                typeof(MetricOverviewChartControl),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnFontWeightChanged)));
        }

        #endregion Static Constructors
    }
}
