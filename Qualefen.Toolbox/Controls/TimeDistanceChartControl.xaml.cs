/*
 * Hosts a time/distance chart (m_chart) inside a WPF UserControl and copies WPF-side settings onto
 * it, converting to the System.Drawing and Windows Forms types the chart takes. Setting Source
 * hands the task source to the chart and, when that object also implements IDistanceModeManager,
 * subscribes to its distance-mode changes. The Channels and Events collections are observed, and
 * any change rebuilds the chart's channel or event list from scratch; a change of
 * ChannelAliasResolver also rebuilds the channel list. The Loaded handler applies fixed default
 * appearance values, and preview key presses drive zoom, navigation and cursor toggles. Dispose
 * detaches every handler the control attached.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DordaVio.Toolbox.Displays;
using Qualefen.UI;
using Qualefen.Toolbox.Controls;
using Qualefen.Toolbox.Infrastructure;
using DordaVio.Toolbox.Integration.Enumerations;
using DordaVio.Toolbox.Displays.Integration;

namespace Qualefen.Toolbox.Controls
{
    /// <summary>
    /// Interaction logic for TimeDistanceChartControl.xaml
    /// </summary>
    public partial class TimeDistanceChartControl : UserControl, IDisposable
    {
        /// <summary>
        /// Set only while the current Source also implements IDistanceModeManager; kept so the
        /// handler can be removed from that object when Source changes or the control is disposed.
        /// </summary>
        private IDistanceModeManager m_distanceModeManager = null;

        /// <summary>
        /// The Channels collection this control is subscribed to; OnChannelsChanged needs it
        /// because by then Channels already returns the new value, and only this field still
        /// reaches the old one.
        /// </summary>
        ObservableStringCollection m_channels;
        /// <summary>
        /// The Events collection this control is subscribed to, kept for the same reason as
        /// m_channels so the old collection can be unsubscribed.
        /// </summary>
        ObservableStringCollection m_events;

        /// <summary>
        /// Default constructor
        /// </summary>
        public TimeDistanceChartControl()
          {
            InitializeComponent();
            // Defaults go on in the Loaded handler, so they overwrite whatever the chart holds at
            // that time, and they are applied again each time WPF raises Loaded for this control.
            Loaded += TimeDistanceChartControl_Loaded;
            }

        #region IDisposable

        /// <summary>
        /// Dispose of the object and its resources
        /// </summary>
        public void Dispose()
          {
            // Follows the standard dispose pattern; finalization is suppressed because all cleanup
            // has already run on this path.
            Dispose(true);
            GC.SuppressFinalize(this);
            }

        /// <summary>
        /// Dispose of the object and its resources
        /// </summary>
        /// <param name="disposing">Indicates whether or not this is being called by the
        /// Dispose() method</param>
        protected virtual void Dispose(bool disposing)
          {
            // With disposing false the method does nothing. The fields are nulled after
            // unsubscribing, so a second Dispose call skips every branch.
            if (disposing)
              {
                if (m_channels != null)
                  {
                    // Removing the handler stops the collection, which may outlive this control,
                    // from holding a reference to it. The Channels dependency property itself is
                    // left set.
                    m_channels.CollectionChanged -= m_channels_CollectionChanged;
                    m_channels = null;
                    }
                if (m_events != null)
                  {
                    m_events.CollectionChanged -= m_events_CollectionChanged;
                    m_events = null;
                    }
                if (m_distanceModeManager != null)
                  {
                    m_distanceModeManager.IsDistanceModeChanged -= m_distanceModeManager_IsDistanceModeChanged;
                    m_distanceModeManager = null;
                    }
                // After this, a later Loaded no longer reapplies the defaults.
                Loaded -= TimeDistanceChartControl_Loaded;
                }
            }

        #endregion

        #region Event Handlers

        void TimeDistanceChartControl_Loaded(object sender, RoutedEventArgs e)
          {
            m_chart.Appearance = DefaultAppearance;
            m_chart.BorderStyle = DefaultBorderStyle;
            m_chart.EventColorScheme = DefaultEventColorScheme;
            m_chart.ShowCursorValues = DefaultShowCursorValues;
            m_chart.ShowSegmentLabels = DefaultShowSegmentLabels;
            m_chart.ShowSplitsBar = DefaultShowSplitsBar;
            // ShowStatistics is the only one of these values with a public property. If it was set
            // by a local value, style or binding, its base value source is not Default and that
            // value is kept; otherwise the default false is used. Example: ShowStatistics="True"
            // in XAML gives Local, so the chart gets true. Only the main chart flag is set here;
            // the max, mean, min and rate flags keep what OnShowStatisticsChanged last gave them.
            m_chart.ShowStatistics = DependencyPropertyHelper.GetValueSource(this, ShowStatisticsProperty).BaseValueSource == BaseValueSource.Default ? DefaultShowStatistics : ShowStatistics;
            }

        #endregion

        #region Source

        /// <summary>
        /// Identifies the Source dependency property
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source", typeof(ITaskSource), typeof(TimeDistanceChartControl),
            new FrameworkPropertyMetadata(OnSourceChanged));

        /// <summary>
        /// Gets or sets the task source for the control
        /// </summary>
        public ITaskSource Source
          {
            get { return GetValue(SourceProperty) as ITaskSource; }
            set { SetValue(SourceProperty, value); }
            }

        // FACT: is responsible for initializing the Source to the appropriate value
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
          {
            // Static callbacks cannot reach instance state, so the work is forwarded to the
            // instance overload.
            TimeDistanceChartControl c = (TimeDistanceChartControl)d;
            c.OnSourceChanged(e);
            }
        // FACT: is responsible for initializing the Source to the appropriate value
        private void OnSourceChanged(DependencyPropertyChangedEventArgs e)
          {
            // Detach from the previous source first so it can no longer change this chart's
            // distance mode once it has been replaced.
            if (m_distanceModeManager != null)
              {
                m_distanceModeManager.IsDistanceModeChanged -= m_distanceModeManager_IsDistanceModeChanged;
                m_distanceModeManager = null;
                }
            // A null value or one that is not an ITaskSource yields null, which clears the chart's
            // source.
            ITaskSource t = e.NewValue as ITaskSource;
            m_chart.Source = t;
            // Distance-mode tracking needs the same object to implement both interfaces. The
            // chart's DistanceMode is not read from the new source here; it changes only when the
            // source raises IsDistanceModeChanged.
            m_distanceModeManager = t as IDistanceModeManager;
            if (m_distanceModeManager != null)
              {
                m_distanceModeManager.IsDistanceModeChanged += m_distanceModeManager_IsDistanceModeChanged;
                }
            }

        void m_distanceModeManager_IsDistanceModeChanged(object sender, EventArgs e)
          {
            // Reads the current manager field, which is non-null whenever this handler is
            // subscribed, because OnSourceChanged and Dispose unsubscribe before they clear it.
            m_chart.DistanceMode = m_distanceModeManager.IsDistanceMode;
            }
        #endregion

        #region ChannelAliasResolver

        /// <summary>
        /// Identifies the ChannelAliasResolver dependency property
        /// </summary>
        public static readonly DependencyProperty ChannelAliasResolverProperty = DependencyProperty.Register(
            "ChannelAliasResolver", typeof(ChannelAliasResolver), typeof(TimeDistanceChartControl),
            new FrameworkPropertyMetadata(OnChannelAliasResolverChanged));

        /// <summary>
        /// Gets or sets the channel alias resolver for the control
        /// </summary>
        public ChannelAliasResolver ChannelAliasResolver
          {
            get { return GetValue(ChannelAliasResolverProperty) as ChannelAliasResolver; }
            set { SetValue(ChannelAliasResolverProperty, value); }
            }

        private static void OnChannelAliasResolverChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
          {
            TimeDistanceChartControl c = (TimeDistanceChartControl)d;
            // Channel names are mapped through the resolver, so a new resolver means the chart's
            // channel list must be rebuilt.
            c.OnChannelAliasResolverChanged();
            }
        private void OnChannelAliasResolverChanged()
          {
            HandleChannelChanges();
            }

        #endregion

        #region Channels

        /// <summary>
        /// Identifies the Channels dependency property
        /// </summary>
        public static readonly DependencyProperty ChannelsProperty = DependencyProperty.Register(
            "Channels", typeof(ObservableStringCollection), typeof(TimeDistanceChartControl),
            new FrameworkPropertyMetadata(OnChannelsChanged));

        /// <summary>
        /// Gets or sets the channels property for this control
        /// </summary>
        public ObservableStringCollection Channels
          {
            get { return GetValue(ChannelsProperty) as ObservableStringCollection; }
            set { SetValue(ChannelsProperty, value); }
            }

        private static void OnChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
          {
            TimeDistanceChartControl c = (TimeDistanceChartControl)d;
            c.OnChannelsChanged();
            }
        private void OnChannelsChanged()
          {
            // Unsubscribe from the collection held before the change, so edits to it no longer
            // affect this chart.
            if (m_channels != null)
              {
                m_channels.CollectionChanged -= m_channels_CollectionChanged;
                }
            m_channels = Channels;
            if (m_channels != null)
              {
                m_channels.CollectionChanged += m_channels_CollectionChanged;
                }
            // Rebuild at once so the chart reflects the new collection even before any later
            // change event.
            HandleChannelChanges();
            }

        void m_channels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
          {
            // Every kind of collection change, whether add, remove, replace or reset, triggers a
            // full rebuild rather than an incremental update.
            HandleChannelChanges();
            }
        void HandleChannelChanges()
          {
            // Clears the chart's channel list, then maps each name through ChannelAliasResolver
            // and adds the resolved Name, not the input name. Names that resolve to null are
            // dropped, duplicates are kept, and if Channels or the resolver is null the list stays
            // empty. Example: Channels {"a","b"}, where "a" resolves to properties named "X" and
            // "b" resolves to null, gives the chart {"X"}.
            TimeDistanceChart tdc = Chart;
            tdc.ChannelConfig.ChannelNames.Clear();
            if (Channels != null && ChannelAliasResolver != null)
              {
                foreach (string channelName in Channels)
                  {
                    ChannelDisplayProperties cdp = ChannelAliasResolver[channelName];
                    if (cdp != null)
                      {
                        tdc.ChannelConfig.ChannelNames.Add(cdp.Name);
                        }
                    }
                }
            }
        #endregion

        #region Events

        /// <summary>
        /// Identifies the EventNames dependency property
        /// </summary>
        public static readonly DependencyProperty EventsProperty = DependencyProperty.Register(
            "Events", typeof(ObservableStringCollection), typeof(TimeDistanceChartControl),
            new PropertyMetadata(OnEventNamesChanged));

        /// <summary>
        /// Gets or sets the set of event names for this control
        /// </summary>
        public ObservableStringCollection Events
          {
            get { return GetValue(EventsProperty) as ObservableStringCollection; }
            set { SetValue(EventsProperty, value); }
            }

        /// <summary>
        /// Registered under the name "Events"; this callback re-subscribes and rebuilds the chart's
        /// event list the same way the channel callbacks do.
        /// </summary>
        private static void OnEventNamesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
          {
            TimeDistanceChartControl c = (TimeDistanceChartControl)d;
            c.OnEventNamesChanged();
            }
        private void OnEventNamesChanged()
          {
            // Unsubscribe from the collection held before the change so it no longer drives this
            // chart.
            if (m_events != null)
              {
                m_events.CollectionChanged -= m_events_CollectionChanged;
                }
            m_events = Events;
            if (m_events != null)
              {
                m_events.CollectionChanged += m_events_CollectionChanged;
                }
            HandleEventChanges();
            }
        void m_events_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
          {
            HandleEventChanges();
            }

        void HandleEventChanges()
          {
            // Event names are copied as they are, with no resolver and no filtering; a null Events
            // leaves the chart's list empty.
            TimeDistanceChart tdc = Chart;
            tdc.EventConfig.Events.Clear();
            if (Events != null)
              {
                foreach (string eventName in Events)
                  {
                    tdc.EventConfig.Events.Add(eventName);
                    }
                }
            }
        #endregion

        #region IsInTileMode

        /// <summary>
        /// Identifies the IsInTileMode dependency property
        /// </summary>
        public static readonly DependencyProperty IsInTileModeProperty = DependencyProperty.Register(
            "IsInTileMode", typeof(bool), typeof(TimeDistanceChartControl),
            new PropertyMetadata(OnIsInTileModeChanged));

        /// <summary>
        /// Gets or sets the value of the IsInTileMode property
        /// </summary>
        public bool IsInTileMode
          {
            get { return (bool)GetValue(IsInTileModeProperty); }
            set { SetValue(IsInTileModeProperty, value); }
            }

        /// <summary>
        /// Change callbacks run only when the effective value changes. With the bool default false,
        /// the chart keeps its own setting until this property is first set to true, and the same
        /// holds for the other bool properties below.
        /// </summary>
        static void OnIsInTileModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
          {
            // The T key toggles Chart.Tiled directly without updating this property, so the two
            // can differ. Example: IsInTileMode is true and T is pressed, leaving the chart
            // untiled; setting IsInTileMode to true again does not call back because the value is
            // unchanged.
            GetChart(d).Tiled = (bool)e.NewValue;
            }

        #endregion

        #region MarkerType

        /// <summary>
        /// Identifies the MarkerType dependency property
        /// </summary>
        public static readonly DependencyProperty MarkerTypeProperty = DependencyProperty.Register(
            "MarkerType", typeof(MarkerType), typeof(TimeDistanceChartControl),
            new PropertyMetadata(MarkerType.Splits, OnMarkerTypeChanged));

        /// <summary>
        /// Gets or sets the value of the MarkerType property
        /// </summary>
        public MarkerType MarkerType
          {
            get { return (MarkerType)GetValue(MarkerTypeProperty); }
            set { SetValue(MarkerTypeProperty, value); }
            }

        /// <summary>
        /// The default is Splits, so assigning Splits before any other value never reaches the
        /// chart; only a change away from the current value is forwarded.
        /// </summary>
        static void OnMarkerTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
          {
            GetChart(d).MarkerType = (MarkerType)e.NewValue;
            }

        #endregion

        #region ShowGrid

        /// <summary>
        /// Identifies the ShowGrid dependency property
        /// </summary>
        public static readonly DependencyProperty ShowGridProperty = DependencyProperty.Register(
            "ShowGrid", typeof(bool), typeof(TimeDistanceChartControl),
            new PropertyMetadata(OnShowGridChanged));

        /// <summary>
        /// Gets or sets the value of the ShowGrid property
        /// </summary>
        public bool ShowGrid
          {
            get { return (bool)GetValue(ShowGridProperty); }
            set { SetValue(ShowGridProperty, value); }
            }

        static void OnShowGridChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
          {
            GetChart(d).ShowGrid = (bool)e.NewValue;
            }

        #endregion

        #region ShowMap

        /// <summary>
        /// Identifies the ShowMap dependency property
        /// </summary>
        public static readonly DependencyProperty ShowMapProperty = DependencyProperty.Register(
            "ShowMap", typeof(bool), typeof(TimeDistanceChartControl),
            new PropertyMetadata(OnShowMapChanged));

        /// <summary>
        /// Gets or sets the value of the ShowMap property
        /// </summary>
        public bool ShowMap
          {
            get { return (bool)GetValue(ShowMapProperty); }
            set { SetValue(ShowMapProperty, value); }
            }

        static void OnShowMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
          {
            GetChart(d).ShowMap = (bool)e.NewValue;
            }

        #endregion

        #region ShowSegmentBar

        /// <summary>
        /// Identifies the ShowSegmentBar dependency property
        /// </summary>
        public static readonly DependencyProperty ShowSegmentBarProperty = DependencyProperty.Register(
            "ShowSegmentBar", typeof(bool), typeof(TimeDistanceChartControl),
            new PropertyMetadata(OnShowSegmentBarChanged));

        /// <summary>
        /// Gets or sets the value of the ShowSegmentBar property
        /// </summary>
        public bool ShowSegmentBar
          {
            get { return (bool)GetValue(ShowSegmentBarProperty); }
            set { SetValue(ShowSegmentBarProperty, value); }
            }

        static void OnShowSegmentBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
          {
            GetChart(d).ShowSegmentBar = (bool)e.NewValue;
            }

        #endregion

        #region ShowStatistics

        /// <summary>
        /// Identifies the ShowStatistics dependency property
        /// </summary>
        public static readonly DependencyProperty ShowStatisticsProperty = DependencyProperty.Register(
            "ShowStatistics", typeof(bool), typeof(TimeDistanceChartControl),
            new PropertyMetadata(OnShowStatisticsChanged));

        /// <summary>
        /// Gets or sets the value of the ShowStatistics property
        /// </summary>
        public bool ShowStatistics
          {
            get { return (bool)GetValue(ShowStatisticsProperty); }
            set { SetValue(ShowStatisticsProperty, value); }
            }

        static void OnShowStatisticsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
          {
            // One control-level flag drives the chart's main statistics flag and all four detail
            // flags together.
            TimeDistanceChart tdc = GetChart(d);
            bool showStatistics = (bool)e.NewValue;
            tdc.ShowStatistics = showStatistics;
            tdc.ShowStatisticsMax = showStatistics;
            tdc.ShowStatisticsMean = showStatistics;
            tdc.ShowStatisticsMin = showStatistics;
            tdc.ShowStatisticsRate = showStatistics;
            }

        #endregion

        #region GridColor

        /// <summary>
        /// Identifies the GridColor dependency property
        /// </summary>
        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register(
            "GridColor", typeof(System.Windows.Media.Color), typeof(TimeDistanceChartControl),
            new PropertyMetadata(OnGridColorChanged));

        /// <summary>
        /// Gets or sets the value of the GridColor property
        /// </summary>
        public System.Windows.Media.Color GridColor
          {
            get { return (System.Windows.Media.Color)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
            }

        static void OnGridColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
          {
            // Alpha is dropped: FromArgb with three components gives an opaque colour, so a
            // half-transparent red (128,255,0,0) reaches the chart as solid red.
            System.Windows.Media.Color c = (System.Windows.Media.Color)e.NewValue;
            GetChart(d).GridColor = System.Drawing.Color.FromArgb(c.R, c.G, c.B);
            }

        #endregion

        #region TraceColorVariation

        /// <summary>
        /// Identifies the TraceColorVariation dependency property
        /// </summary>
        public static readonly DependencyProperty TraceColorVariationProperty = DependencyProperty.Register(
            "TraceColorVariation", typeof(int), typeof(TimeDistanceChartControl),
            new PropertyMetadata(OnTraceColorVariationChanged));

        /// <summary>
        /// Gets or sets the TraceColorVariation property
        /// </summary>
        public int TraceColorVariation
          {
            get { return (int)GetValue(TraceColorVariationProperty); }
            set { SetValue(TraceColorVariationProperty, value); }
            }

        static void OnTraceColorVariationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
          {
            // Passed through unchanged; no range is checked here.
            GetChart(d).TraceColorVariation = (int)e.NewValue;
            }

        #endregion

        #region DisableMenus

        /// <summary>
        /// Identifies the DisableMenus dependency property
        /// </summary>
        public static readonly DependencyProperty DisableMenusProperty = DependencyProperty.Register(
            "DisableMenus", typeof(bool), typeof(TimeDistanceChartControl),
            new PropertyMetadata(OnDisableMenusChanged));

        /// <summary>
        /// Gets or sets the DisableMenus property
        /// </summary>
        public bool DisableMenus
          {
            get { return (bool)GetValue(DisableMenusProperty); }
            set { SetValue(DisableMenusProperty, value); }
            }

        static void OnDisableMenusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
          {
            GetChart(d).DisableMenus = (bool)e.NewValue;
            }

        #endregion

        #region Default Values

        /// <summary>
        /// Applied to the chart in the Loaded handler. Apart from ShowStatistics, none of these has
        /// a public property, so callers cannot override them through this control.
        /// </summary>
        private static readonly Appearance DefaultAppearance = Appearance.Flat;
        private static readonly BorderStyle DefaultBorderStyle = BorderStyle.None;
        private static readonly EventColorScheme DefaultEventColorScheme = EventColorScheme.EventColor;
        private static readonly bool DefaultShowCursorValues = true;
        private static readonly bool DefaultShowSegmentLabels = false;
        private static readonly bool DefaultShowSplitsBar = false;
        private static readonly bool DefaultShowStatistics = false;

        #endregion

        #region Private Properties

        private TimeDistanceChart Chart
          {
            // m_chart is the chart element hosted by this control; every forwarding path writes to
            // it through this property.
            get { return m_chart; }
            }

        private static TimeDistanceChart GetChart(DependencyObject d)
          {
            // Lets the static change callbacks reach the chart of the instance whose property
            // changed.
            return ((TimeDistanceChartControl)d).Chart;
            }

        #endregion

        #region Property Changed Event Handlers

        /// <summary>
        /// This method passes property changes on to the hosted chart
        /// </summary>
        /// <param name="e">Event Arugments</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
          {
            // The base call runs first so normal WPF property handling still happens before the
            // values are copied to the chart.
            base.OnPropertyChanged(e);
            if (e.Property == BackgroundProperty)
              {
                // Only solid brushes are converted; gradient or other brushes are ignored and the
                // chart keeps its previous colour. Alpha is dropped, as for GridColor.
                SolidColorBrush b = e.NewValue as SolidColorBrush;
                if (b != null)
                  {
                    Color c = b.Color;
                    Chart.BackColor = System.Drawing.Color.FromArgb(c.R, c.G, c.B);
                    }
                }
            else if (e.Property == ForegroundProperty)
              {
                // Same conversion as Background: only solid brushes are copied, as opaque colours.
                SolidColorBrush b = e.NewValue as SolidColorBrush;
                if (b != null)
                  {
                    Color c = b.Color;
                    Chart.ForeColor = System.Drawing.Color.FromArgb(c.R, c.G, c.B);
                    }
                }
            else if (e.Property == FontFamilyProperty)
              {
                FontFamily family = e.NewValue as FontFamily;
                if (family != null)
                  {
                    // WPF sizes are in 1/96-inch units while the chart's font takes points (1/72
                    // inch), hence the 72/96 factor. Example: FontSize 16 gives a 12-point font.
                    // The current FontSize is read, since only the family changed.
                    Chart.Font = new System.Drawing.Font(family.Source, (float)(FontSize * 72 / 96));
                    }
                }
            else if (e.Property == FontSizeProperty)
              {
                double size = (double)e.NewValue;
                // A NaN size would give an invalid font, so that value is skipped and the chart
                // keeps its current font.
                if (!double.IsNaN(size))
                  {
                    //The font size is double so we need to manage that.
                    Chart.Font = new System.Drawing.Font(FontFamily.Source, (float)(size * 72 / 96));
                    }
                }
            else if (e.Property == PaddingProperty)
              {
                //Wpf padding is double and Winforms is int, so we need to convert
                Thickness t = (Thickness)e.NewValue;
                // The casts truncate toward zero, so a left padding of 2.7 becomes 2.
                Chart.Padding = new System.Windows.Forms.Padding((int)t.Left, (int)t.Top, (int)t.Right, (int)t.Bottom);
                }
            }

        #endregion

        #region Preview Keyboard Events

        /// <summary>
        /// This method handles key strokes
        /// </summary>
        /// <param name="e">Event Arugments</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
          {
            // The preview event tunnels, so it runs before the focused child sees the key.
            // e.Handled is never set, so keys still pass on after these actions run.
            base.OnPreviewKeyDown(e);
            switch (e.Key)
              {
                // Apart from Backspace, modifiers are not checked, so Ctrl+N or Shift+Z act the
                // same as the plain key.
                case Key.N:
                  Chart.MoveToMin();
                  break;
                case Key.M:
                  Chart.MoveToMax();
                  break;
                case Key.R:
                  // These toggles flip the chart's current state directly and do not update the
                  // matching properties on this control.
                  Chart.ShowReferenceCursor = !Chart.ShowReferenceCursor;
                  break;
                case Key.T:
                  Chart.Tiled = !Chart.Tiled;
                  break;
                case Key.Z:
                  Chart.ZoomIn();
                  break;
                case Key.Back:
                  // Ctrl+Backspace resets the zoom. Plain Backspace, or Backspace with other
                  // modifiers such as Shift, zooms out one step.
                  if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                      Chart.ResetZoom();
                      }
                  else
                    {
                      Chart.ZoomOut();
                      }
                  break;
                }
            }

        #endregion
        }
    }
