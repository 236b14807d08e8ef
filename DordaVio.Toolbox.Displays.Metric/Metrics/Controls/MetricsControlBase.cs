/*
 * Displays metric rows (a names column plus minimum, maximum, average, mean and total value
 * columns) for the data selections of a bound MetricTable, and leaves layout and descriptor
 * creation to derived controls. Setting MetricTable detaches from the previous table and attaches
 * to the new one. It also points ItemsSource at the table's data selection items, tracks the
 * table's property factory and keeps a list of subscribed selection items in step with the table.
 * Table and factory events are routed to virtual hooks that subclasses override. Font changes are
 * merged into one dispatcher callback that measures sample text and publishes row height and
 * name-column widths as resources. The template's main vertical scroll bar drives the value
 * columns through the abstract SetScrollViewersVerticalOffset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.Utility;
using DordaVio.Toolbox.Displays.ViewModels;
using DordaVio.Toolbox.Metrics;

namespace DordaVio.Toolbox.Displays.Metrics.Controls
{
    /// <summary>
    /// OnApplyTemplate null-checks the names list and the main vertical scroll bar. It does not
    /// null-check the five value lists, which it casts directly before asking each for its scroll
    /// viewer.
    /// </summary>
    [TemplatePart(Name = PART_TopLevelBorder, Type = typeof(Border))]
    [TemplatePart(Name = PART_NamesListView, Type = typeof(ListView))]
    [TemplatePart(Name = PART_MinimumValuesListView, Type = typeof(ListView))]
    [TemplatePart(Name = PART_MaximumValuesListView, Type = typeof(ListView))]
    [TemplatePart(Name = PART_AverageValuesListView, Type = typeof(ListView))]
    [TemplatePart(Name = PART_MeanValuesListView, Type = typeof(ListView))]
    [TemplatePart(Name = PART_TotalValuesListView, Type = typeof(ListView))]
    [TemplatePart(Name = PART_MainVerticalScrollBar, Type = typeof(ScrollBar))]
    public abstract class MetricsControlBase : ItemsControl, INotifyPropertyChanged, IDisposable
    {
        #region Public Constants

        /// <summary>
        /// Registered in the static constructor, together with the change callbacks that forward to
        /// the instance handlers below.
        /// </summary>
        public static readonly DependencyProperty IsDisplayVisibleProperty;
        public static readonly DependencyProperty SourceProperty;
        public static readonly DependencyProperty MetricTableProperty;
        public static readonly DependencyProperty MetricDescriptorsProperty;
        public static readonly DependencyProperty ThemeGridBrushProperty;
        public static readonly DependencyProperty GridBrushProperty;

        #endregion

        #region Public Properties

        /// <summary>
        /// Starting value, used until the first font measurement replaces it with the measured text
        /// width plus 20.
        /// </summary>
        public double MaxDisplayNameColumnWidth { get; private set; } = 200;

        /// <summary>
        /// Starting value, used until the first font measurement replaces it with the measured text
        /// width plus 5.
        /// </summary>
        public double MaxDisplayNameTextBlockWidth { get; private set; } = 185;

        /// <summary>
        /// Starting value, replaced by the measured text height plus 5 once the font callback runs.
        /// </summary>
        public double RowHeight { get; private set; } = 18;

        #endregion

        #region Fields

        /// <summary>
        /// Backing field for MetricPropertyFactory. It is kept here so the setter can detach its
        /// Changed and PropertyChanged handlers from the outgoing factory.
        /// </summary>
        private MetricPropertyFactory m_metricPropertyFactory;
        /// <summary>
        /// Mirrors the MetricTable dependency property. OnMetricTableChanged receives only the new
        /// value, so this field is how the previous table is reached to unhook its events.
        /// </summary>
        private MetricTable m_metricTable;
        /// <summary>
        /// True while a font measurement is queued on the dispatcher. Further font changes before
        /// it runs do not queue a second one.
        /// </summary>
        private bool m_updatingFont;

        private const string PART_TopLevelBorder = "PART_TopLevelBorder";
        private const string PART_NamesListView = "PART_NamesListView";
        private const string PART_MinimumValuesListView = "PART_MinimumValuesListView";
        private const string PART_MaximumValuesListView = "PART_MaximumValuesListView";
        private const string PART_AverageValuesListView = "PART_AverageValuesListView";
        private const string PART_MeanValuesListView = "PART_MeanValuesListView";
        private const string PART_TotalValuesListView = "PART_TotalValuesListView";
        private const string PART_MainVerticalScrollBar = "PART_MainVerticalScrollBar";

        /// <summary>
        /// Every item passed to SubscribeDataSelectionItem and not yet unsubscribed.
        /// OnDataSelectionsChanged compares it with the table's items to find which were added and
        /// which were removed.
        /// </summary>
        private readonly List<DataSelectionItem> m_subscribedDataSelectionItems = new List<DataSelectionItem>();

        #endregion

        #region Constructors and Destructors

        static MetricsControlBase()
        {
            // IsDisplayVisible is mapped to Visibility (Visible or Collapsed) in its instance
            // handler.
            IsDisplayVisibleProperty = DependencyProperty.Register("IsDisplayVisible", typeof(Boolean), typeof(MetricsControlBase), new FrameworkPropertyMetadata(OnIsDisplayVisibleChanged));
            SourceProperty = DependencyProperty.Register("Source", typeof(ITaskSource), typeof(MetricsControlBase), new FrameworkPropertyMetadata(OnSourceChanged));
            MetricTableProperty = DependencyProperty.Register("MetricTable", typeof(MetricTable), typeof(MetricsControlBase), new FrameworkPropertyMetadata(OnMetricTableChanged));
            // Has no change callback and is set only in the instance constructor, so each control
            // gets its own collection rather than a shared default.
            MetricDescriptorsProperty = DependencyProperty.Register("MetricDescriptors", typeof(ObservableCollection<MetricDescriptorViewModel>), typeof(MetricsControlBase), new FrameworkPropertyMetadata());
            ThemeGridBrushProperty = DependencyProperty.Register("ThemeGridBrush", typeof(SolidColorBrush), typeof(MetricsControlBase), new FrameworkPropertyMetadata(OnThemeGridBrushChanged));
            GridBrushProperty = DependencyProperty.Register("GridBrush", typeof(SolidColorBrush), typeof(MetricsControlBase), new FrameworkPropertyMetadata(OnGridBrushChanged));

            // Points the default style lookup at this base type, so derived controls use the same
            // themed template unless they override it again.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetricsControlBase), new FrameworkPropertyMetadata(typeof(MetricsControlBase)));

            // Adding this type as owner with callbacks makes any change to family, style, size or
            // weight re-run the row and column measurement.
            FontFamilyProperty.AddOwner(typeof(MetricsControlBase), new FrameworkPropertyMetadata(OnFontFamilyChanged));
            FontStyleProperty.AddOwner(typeof(MetricsControlBase), new FrameworkPropertyMetadata(OnFontStyleChanged));
            FontSizeProperty.AddOwner(typeof(MetricsControlBase), new FrameworkPropertyMetadata(OnFontSizeChanged));
            FontWeightProperty.AddOwner(typeof(MetricsControlBase), new FrameworkPropertyMetadata(OnFontWeightChanged));
        }

        /// <summary>
        /// Hooks Loaded and Unloaded to maintain IsControlLoaded, and queues the first font
        /// measurement so the sizing resources exist before items are generated.
        /// </summary>
        protected MetricsControlBase()
        {
            MetricDescriptors = new ObservableCollection<MetricDescriptorViewModel>();

            Loaded += MetricsControlBase_Loaded;
            Unloaded += MetricsControlBase_Unloaded;

            // The measurement runs asynchronously on the dispatcher, so it uses the font values in
            // effect when the callback executes, not at construction.
            OnFontPropertiesChanged();
        }

        public void Dispose()
        {
            // Suppressing finalization first is harmless here because the type declares no
            // finalizer; Dispose(true) then performs the teardown.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Setting MetricTable and Source to null runs their change callbacks. Those detach the
        /// table, property factory, source and selection-item subscriptions, so none of them keep
        /// calling into a disposed control.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                IsControlLoaded = false;

                Loaded -= MetricsControlBase_Loaded;
                Unloaded -= MetricsControlBase_Unloaded;

                MetricTable = null;
                Source = null;
            }
        }

        #endregion

        #region Dependency Object CLR Wrappers

        public Boolean IsDisplayVisible
        {
            get => (Boolean)GetValue(IsDisplayVisibleProperty);
            set => SetValue(IsDisplayVisibleProperty, value);
        }

        private static void OnIsDisplayVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MetricsControlBase)d;
            control.OnIsDisplayVisibleChanged();
        }

        /// <summary>
        /// UpdateControl runs on every change, including when the control becomes collapsed.
        /// </summary>
        private void OnIsDisplayVisibleChanged()
        {
            if (IsDisplayVisible)
            {
                Visibility = Visibility.Visible;
            }
            else
            {
                Visibility = Visibility.Collapsed;
            }

            UpdateControl();
        }

        /// <summary>
        /// True between Loaded and Unloaded, and cleared by Dispose; derived UpdateControl
        /// implementations can check it before touching visual parts.
        /// </summary>
        protected Boolean IsControlLoaded { get; private set; }

        public ITaskSource Source
        {
            get => GetValue(SourceProperty) as ITaskSource;
            set => SetValue(SourceProperty, value);
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MetricsControlBase)d;
            control.OnSourceChanged((ITaskSource)e.OldValue, (ITaskSource)e.NewValue);
        }

        /// <summary>
        /// Moves the TaskChanged handler from the old source to the new one, then copies the new
        /// source's current Task into the abstract Task property, or null when the source is
        /// cleared.
        /// </summary>
        private void OnSourceChanged(ITaskSource oldValue, ITaskSource newValue)
        {
            if (oldValue != null)
            {
                oldValue.TaskChanged -= Source_TaskChanged;
            }

            if (newValue != null)
            {
                newValue.TaskChanged += Source_TaskChanged;
            }

            Task = newValue?.Task;
        }

        public MetricTable MetricTable
        {
            get => GetValue(MetricTableProperty) as MetricTable;
            set => SetValue(MetricTableProperty, value);
        }

        private static void OnMetricTableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MetricsControlBase)d;
            control.OnMetricTableChanged((MetricTable)e.NewValue);
        }

        /// <summary>
        /// Order matters: the old table's handlers and every tracked selection item are released
        /// before the field is replaced. Once replaced, the old table can no longer be reached.
        /// </summary>
        protected virtual void OnMetricTableChanged(MetricTable newValue)
        {
            if (m_metricTable != null)
            {
                m_metricTable.MetricsChanged -= m_metricTable_MetricsChanged;
                m_metricTable.DataSelectionItemsChanged -= m_metricTable_DataSelectionItemsChanged;
                m_metricTable.MetricPropertyFactoryChanged -= m_metricTable_MetricPropertyFactoryChanged;
                m_metricTable.ShowGridChanged -= m_metricTable_ShowGridChanged;
                m_metricTable.ShowMinimumChanged -= m_metricTable_ShowMinimumChanged;
                m_metricTable.ShowMaximumChanged -= m_metricTable_ShowMaximumChanged;
                m_metricTable.ShowAverageChanged -= m_metricTable_ShowAverageChanged;
                m_metricTable.ShowMeanChanged -= m_metricTable_ShowMeanChanged;
                m_metricTable.ShowTotalChanged -= m_metricTable_ShowTotalChanged;

                // Iterates over a copy because UnsubscribeDataSelectionItem removes entries from
                // the list being walked.
                foreach (var dataSelectionItem in m_subscribedDataSelectionItems.ToList())
                {
                    UnsubscribeDataSelectionItem(dataSelectionItem);
                }
            }

            m_metricTable = newValue;
            // Going through the property setter swaps the factory event handlers and raises
            // OnMetricPropertyFactoryChanged when the factory differs from the current one.
            MetricPropertyFactory = m_metricTable?.MetricPropertyFactory;

            ItemsSource = m_metricTable?.DataSelectionItems;

            if (m_metricTable != null)
            {
                m_metricTable.MetricsChanged += m_metricTable_MetricsChanged;
                m_metricTable.DataSelectionItemsChanged += m_metricTable_DataSelectionItemsChanged;
                m_metricTable.MetricPropertyFactoryChanged += m_metricTable_MetricPropertyFactoryChanged;
                m_metricTable.ShowGridChanged += m_metricTable_ShowGridChanged;
                m_metricTable.ShowMinimumChanged += m_metricTable_ShowMinimumChanged;
                m_metricTable.ShowMaximumChanged += m_metricTable_ShowMaximumChanged;
                m_metricTable.ShowAverageChanged += m_metricTable_ShowAverageChanged;
                m_metricTable.ShowMeanChanged += m_metricTable_ShowMeanChanged;
                m_metricTable.ShowTotalChanged += m_metricTable_ShowTotalChanged;

                // Sets the initial grid colour: the themed brush when the table shows grid lines,
                // transparent otherwise.
                GridBrush = m_metricTable.ShowGrid ? ThemeGridBrush : Brushes.Transparent;

                // Subscribes each item of the new table, so the tracking list matches the table
                // before any DataSelectionItemsChanged event arrives.
                foreach (var dataSelectionItem in m_metricTable.DataSelectionItems)
                {
                    SubscribeDataSelectionItem(dataSelectionItem);
                }
            }
        }

        public ObservableCollection<MetricDescriptorViewModel> MetricDescriptors
        {
            get => GetValue(MetricDescriptorsProperty) as ObservableCollection<MetricDescriptorViewModel>;
            private set => SetValue(MetricDescriptorsProperty, value);
        }

        public SolidColorBrush GridBrush
        {
            get => (SolidColorBrush)GetValue(GridBrushProperty);
            set => SetValue(GridBrushProperty, value);
        }

        private static void OnGridBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MetricsControlBase)d).OnGridBrushChanged(e);
        }

        /// <summary>
        /// Copying the brush into Resources under the key "GridBrush" lets template elements pick
        /// it up by resource lookup instead of a binding to this property.
        /// </summary>
        private void OnGridBrushChanged(DependencyPropertyChangedEventArgs e)
        {
            Resources["GridBrush"] = GridBrush;
        }

        public SolidColorBrush ThemeGridBrush
        {
            get => (SolidColorBrush)GetValue(ThemeGridBrushProperty);
            set => SetValue(ThemeGridBrushProperty, value);
        }

        private static void OnThemeGridBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MetricsControlBase)d;
            control.OnThemeGridBrushChanged();
        }

        /// <summary>
        /// The theme brush is copied only while the table shows grid lines, so a hidden grid stays
        /// transparent when the theme changes.
        /// </summary>
        private void OnThemeGridBrushChanged()
        {
            if (m_metricTable?.ShowGrid ?? false)
            {
                GridBrush = ThemeGridBrush;
            }
        }

        /// <summary>
        /// The inequality check means assigning the same factory again neither re-subscribes its
        /// events nor raises OnMetricPropertyFactoryChanged.
        /// </summary>
        protected MetricPropertyFactory MetricPropertyFactory
        {
            get => m_metricPropertyFactory;
            private set
            {
                if (value != m_metricPropertyFactory)
                {
                    if (m_metricPropertyFactory != null)
                    {
                        m_metricPropertyFactory.Changed -= m_metricPropertyFactory_Changed;
                        m_metricPropertyFactory.PropertyChanged -= m_metricPropertyFactory_PropertyChanged;
                    }
                    m_metricPropertyFactory = value;
                    if (m_metricPropertyFactory != null)
                    {
                        m_metricPropertyFactory.Changed += m_metricPropertyFactory_Changed;
                        m_metricPropertyFactory.PropertyChanged += m_metricPropertyFactory_PropertyChanged;
                    }
                    OnMetricPropertyFactoryChanged();
                }
            }
        }

        /// <summary>
        /// Hook for subclasses, raised after the new factory's events are attached, and also when
        /// the factory becomes null.
        /// </summary>
        protected virtual void OnMetricPropertyFactoryChanged()
        {
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Set whenever Source changes or raises TaskChanged; derived controls decide what to do
        /// with the new task.
        /// </summary>
        protected abstract Task Task { get; set; }

        /// <summary>
        /// Chooses which scroll bar of the names list's scroll viewer OnApplyTemplate captures: the
        /// vertical one when true, the horizontal one when false.
        /// </summary>
        protected abstract Boolean IsHorizontal { get; }

        protected Border TopLevelBorder { get; private set; }

        protected ListView MetricNamesListView { get; private set; }

        protected ScrollViewer MetricNamesScrollViewer { get; private set; }

        protected ScrollBar MetricNamesScrollBar { get; private set; }

        protected ListView MinimumValuesListView { get; private set; }

        protected ListView MaximumValuesListView { get; private set; }

        protected ListView AverageValuesListView { get; private set; }

        protected ListView MeanValuesListView { get; private set; }

        protected ListView TotalValuesListView { get; private set; }

        protected ScrollViewer MinimumValuesScrollViewer { get; private set; }

        protected ScrollViewer MaximumValuesScrollViewer { get; private set; }

        protected ScrollViewer AverageValuesScrollViewer { get; private set; }

        protected ScrollViewer MeanValuesScrollViewer { get; private set; }

        protected ScrollViewer TotalValuesScrollViewer { get; private set; }

        /// <summary>
        /// These visibility flags are not assigned in this class; derived controls manage them.
        /// </summary>
        protected Boolean MinimumValuesVisible { get; set; }

        protected Boolean MaximumValuesVisible { get; set; }

        protected Boolean AverageValuesVisible { get; set; }

        protected Boolean MeanValuesVisible { get; set; }

        protected Boolean TotalValuesVisible { get; set; }

        protected ScrollBar MainVerticalScrollBar { get; private set; }

        /// <summary>
        /// Computed from RowHeight. The font callback raises PropertyChanged for it alongside
        /// RowHeight, because this getter has no notification of its own.
        /// </summary>
        public double DoubleRowHeight => 2 * RowHeight;

        #endregion

        /// <summary>
        /// Merges bursts of font changes into one measurement. The flag is cleared as soon as the
        /// callback starts, so a font change made after that queues a fresh measurement. A sample
        /// string is measured with the current typeface, culture, flow direction and DPI scale.
        /// </summary>
        protected virtual void OnFontPropertiesChanged()
        {
            if (!m_updatingFont)
            {
                m_updatingFont = true;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    m_updatingFont = false;

                    var formattedText = new FormattedText(
                        "ÂbcdefghijklmnopqrstuvwxyzABCDEF (abcde)",
                        Thread.CurrentThread.CurrentCulture,
                        FlowDirection,
                        new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                        FontSize,
                        Foreground,
                        VisualTreeHelper.GetDpi(this).PixelsPerDip);

                    // Adds 5 to the text height for row padding. For example, a measured height of
                    // 16 gives a RowHeight of 21 and a DoubleRowHeight of 42.
                    var rowHeight = formattedText.Height + 5;
                    // The private setter raises no notification, so the explicit OnPropertyChanged
                    // calls below are what update any bindings on RowHeight and DoubleRowHeight.
                    RowHeight = rowHeight;
                    // Each size is published both as a GridLength, for row and column definitions,
                    // and as a double, for Height and Width setters in templates.
                    Resources["RowHeight"] = new GridLength(rowHeight);
                    Resources["RowHeightAsDouble"] = rowHeight;
                    Resources["DoubleRowHeight"] = new GridLength(2 * rowHeight);
                    Resources["DoubleRowHeightAsDouble"] = 2 * rowHeight;
                    OnPropertyChanged("RowHeight");
                    OnPropertyChanged("DoubleRowHeight");

                    // MinWidth is the narrowest width the sample text can wrap to. With a MinWidth
                    // of 180 the text block width becomes 185 and the column width 200, which
                    // equal the starting defaults.
                    var maxDisplayNameTextWidth = formattedText.MinWidth + 5;
                    MaxDisplayNameTextBlockWidth = maxDisplayNameTextWidth;
                    MaxDisplayNameColumnWidth = maxDisplayNameTextWidth + 15;
                    // The width properties raise no PropertyChanged; templates see the new sizes
                    // only through these resource entries.
                    Resources["MaxDisplayNameTextBlockWidth"] = new GridLength(MaxDisplayNameTextBlockWidth);
                    Resources["MaxDisplayNameTextBlockWidthAsDouble"] = MaxDisplayNameTextBlockWidth;
                    Resources["MaxDisplayNameColumnWidth"] = new GridLength(MaxDisplayNameColumnWidth);
                    Resources["MaxDisplayNameColumnWidthAsDouble"] = MaxDisplayNameColumnWidth;

                    // Clearing ItemsSource before setting it again forces the item containers to
                    // be regenerated, so they are rebuilt with the new size resources. The
                    // subscription list is then re-synchronised with the table.
                    ItemsSource = null;
                    ItemsSource = m_metricTable?.DataSelectionItems;
                    OnDataSelectionsChanged();

                }));
            }
        }

        private static void OnFontFamilyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MetricsControlBase)d;
            control.OnFontFamilyChanged();
        }

        private void OnFontFamilyChanged()
        {
            OnFontPropertiesChanged();
        }

        private static void OnFontStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MetricsControlBase)d;
            control.OnFontStyleChanged();
        }

        private void OnFontStyleChanged()
        {
            OnFontPropertiesChanged();
        }

        private static void OnFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MetricsControlBase)d;
            control.OnFontSizeChanged();
        }

        private void OnFontSizeChanged()
        {
            OnFontPropertiesChanged();
        }

        private static void OnFontWeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MetricsControlBase)d;
            control.OnFontWeightChanged();
        }

        private void OnFontWeightChanged()
        {
            OnFontPropertiesChanged();
        }

        #region Overridden Methods

        /// <summary>
        /// Captures the template parts into the protected properties used by derived controls, and
        /// wires the mouse and scroll handlers.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            TopLevelBorder = GetTemplateChild(PART_TopLevelBorder) as Border;

            MetricNamesListView = GetTemplateChild(PART_NamesListView) as ListView;
            if (MetricNamesListView != null)
            {
                MetricNamesListView.PreviewMouseDown += MetricNamesListView_PreviewMouseDown;
                MetricNamesScrollViewer = MetricNamesListView.GetScrollViewer();
                if (MetricNamesScrollViewer != null)
                {
                    // Applying the scroll viewer's template first ensures its inner scroll bars
                    // exist, so that FindName can locate one of them.
                    MetricNamesScrollViewer.ApplyTemplate();
                    MetricNamesScrollBar =(ScrollBar)MetricNamesScrollViewer.Template.FindName(IsHorizontal ? "PART_VerticalScrollBar" : "PART_HorizontalScrollBar", MetricNamesScrollViewer);
                }
            }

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

            MainVerticalScrollBar = (ScrollBar)GetTemplateChild(PART_MainVerticalScrollBar);
            if (MainVerticalScrollBar != null)
            {
                // Scroll and ValueChanged both push the bar's value to the value columns. Wheel
                // input on the bar is turned into page-sized steps.
                MainVerticalScrollBar.Scroll += MainVerticalScrollBar_Scroll;
                MainVerticalScrollBar.ValueChanged += MainVerticalScrollBar_ValueChanged;
                MainVerticalScrollBar.PreviewMouseWheel += MainVerticalScrollBar_PreviewMouseWheel;
            }
        }

        /// <summary>
        /// Marking left-button presses handled during the tunnelling phase stops the list from
        /// acting on them, for example by selecting rows.
        /// </summary>
        protected static void HandlePreviewMouseDown(MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Forwards a wheel event to the given scroll bar. The original event is marked handled,
        /// and a new PreviewMouseWheel event with the same device, timestamp and delta is raised on
        /// the bar with the original sender as its source. Nothing happens if the event was already
        /// handled or no bar is given.
        /// </summary>
        protected static void HandlePreviewMouseWheel(object sender, MouseWheelEventArgs e, ScrollBar scrollBar)
        {
            if (!e.Handled && scrollBar != null)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = PreviewMouseWheelEvent;
                eventArg.Source = sender;

                scrollBar.RaiseEvent(eventArg);
            }
        }

        #endregion


        protected abstract void SetScrollViewersVerticalOffset(Double offset);

        protected abstract void UpdateControl();

        /// <summary>
        /// Rebuilds the descriptor list in DisplayedNames order. It clears the list first, so it is
        /// left empty whenever the factory or the table is missing.
        /// </summary>
        protected void UpdateDescriptors()
        {
            MetricDescriptors.Clear();
            if (m_metricPropertyFactory != null && m_metricTable != null)
            {
                foreach (var name in m_metricTable.DisplayedNames)
                {
                    var propertySet = m_metricPropertyFactory[name];
                    MetricDescriptors.Add(CreateDescriptor(name, propertySet));
                }
            }
        }

        /// <summary>
        /// Updates the display name and brush of the first descriptor whose Name equals the key's
        /// Name. Returns true only when such a descriptor exists and a factory is present.
        /// </summary>
        protected virtual Boolean UpdateDescriptor(QuantifiedName key)
        {
            var result = false;
            if (m_metricPropertyFactory != null)
            {
                var descriptor = MetricDescriptors.FirstOrDefault(v => v.Name.Equals(key.Name));
                if (descriptor != null)
                {
                    var propertySet = m_metricPropertyFactory[key];
                    descriptor.DisplayName = propertySet.GetDisplayName(key);
                    descriptor.MetricBrush = propertySet.GetBrush();
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Synchronises the subscriptions with the table's current items. For example, with
        /// subscribed {A, B} and table items {B, C}, A is unsubscribed and C is subscribed. With no
        /// table, every tracked item is unsubscribed.
        /// </summary>
        protected virtual void OnDataSelectionsChanged()
        {
            var removedItems = m_subscribedDataSelectionItems.Except(m_metricTable?.DataSelectionItems ?? Enumerable.Empty<DataSelectionItem>()).ToList();
            foreach (var dataSelectionItem in removedItems)
            {
                UnsubscribeDataSelectionItem(dataSelectionItem);
            }

            if (m_metricTable != null)
            {
                var addedItems = m_metricTable.DataSelectionItems.Except(m_subscribedDataSelectionItems);
                foreach (var dataSelectionItem in addedItems)
                {
                    SubscribeDataSelectionItem(dataSelectionItem);
                }
            }
        }

        /// <summary>
        /// Overrides need to call this base version so the tracking list stays accurate for later
        /// comparisons.
        /// </summary>
        protected virtual void UnsubscribeDataSelectionItem(DataSelectionItem dataSelectionItem)
        {
            m_subscribedDataSelectionItems.Remove(dataSelectionItem);
        }

        /// <summary>
        /// Overrides need to call this base version, otherwise OnDataSelectionsChanged will treat
        /// the item as new again on the next change.
        /// </summary>
        protected virtual void SubscribeDataSelectionItem(DataSelectionItem dataSelectionItem)
        {
            m_subscribedDataSelectionItems.Add(dataSelectionItem);
        }

        /// <summary>
        /// Implemented by derived controls to build the view model for one displayed metric from
        /// its property set. UpdateDescriptors calls it once per displayed name.
        /// </summary>
        protected abstract MetricDescriptorViewModel CreateDescriptor(QuantifiedName metric, PropertySet propertySet);

        protected virtual void OnMetricsChanged()
        {
        }

        protected virtual void OnStatsVisibilityChanged()
        {
        }

        protected virtual void OnMetricPropertyFactoryPropertySetChanged(QuantifiedName key)
        {
        }

        protected virtual void OnMetricPropertyFactoryPropertyChanged()
        {
        }

        /// <summary>
        /// A drag and a programmatic value change both apply the bar's current value as the
        /// vertical offset of the value scroll viewers.
        /// </summary>
        private void MainVerticalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            SetScrollViewersVerticalOffset(MainVerticalScrollBar.Value);
        }

        private void MainVerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetScrollViewersVerticalOffset(MainVerticalScrollBar.Value);
        }

        private void MainVerticalScrollBar_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Scrolls one viewport per wheel notch. The delta is divided by the system's per-notch
            // amount and multiplied by ViewportSize; for example, a delta of 120 with a viewport
            // of 10 lowers Value by 10. The resulting ValueChanged event then moves the value
            // columns.
            MainVerticalScrollBar.Value -= (double)e.Delta / System.Windows.Forms.SystemInformation.MouseWheelScrollDelta * MainVerticalScrollBar.ViewportSize;
            e.Handled = true;
        }

        private void MetricNamesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        private void ValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        /// <summary>
        /// UpdateControl is called after the flag is set, so derived controls see themselves as
        /// loaded while they update.
        /// </summary>
        private void MetricsControlBase_Loaded(object sender, RoutedEventArgs e)
        {
            IsControlLoaded = true;
            UpdateControl();
        }

        private void MetricsControlBase_Unloaded(object sender, RoutedEventArgs e)
        {
            IsControlLoaded = false;
        }

        /// <summary>
        /// Re-reads the task from the current Source whenever that source reports a new task.
        /// </summary>
        private void Source_TaskChanged(object sender, EventArgs e)
        {
            Task = Source.Task;
        }

        /// <summary>
        /// Resetting ItemsSource regenerates the item containers for the changed collection before
        /// the subscription list is re-synchronised.
        /// </summary>
        private void m_metricTable_DataSelectionItemsChanged(object sender, EventArgs e)
        {
            ItemsSource = null;
            ItemsSource = m_metricTable.DataSelectionItems;
            OnDataSelectionsChanged();
        }

        private void m_metricTable_MetricsChanged(object sender, EventArgs e)
        {
            OnMetricsChanged();
        }

        /// <summary>
        /// The setter unhooks the old factory and, when the factory differs, raises
        /// OnMetricPropertyFactoryChanged.
        /// </summary>
        private void m_metricTable_MetricPropertyFactoryChanged(object sender, EventArgs e)
        {
            MetricPropertyFactory = m_metricTable.MetricPropertyFactory;
        }

        private void m_metricTable_ShowGridChanged(object sender, EventArgs e)
        {
            // The null-coalescing operator binds tighter than the conditional, so this reads as
            // (ShowGrid ?? false) ? ThemeGridBrush : Transparent. A missing table counts as
            // hidden.
            GridBrush = m_metricTable?.ShowGrid ?? false ? ThemeGridBrush : Brushes.Transparent;
        }

        private void m_metricTable_ShowMinimumChanged(object sender, EventArgs e)
        {
            OnStatsVisibilityChanged();
        }

        private void m_metricTable_ShowMaximumChanged(object sender, EventArgs e)
        {
            OnStatsVisibilityChanged();
        }

        private void m_metricTable_ShowAverageChanged(object sender, EventArgs e)
        {
            OnStatsVisibilityChanged();
        }

        private void m_metricTable_ShowMeanChanged(object sender, EventArgs e)
        {
            OnStatsVisibilityChanged();
        }

        private void m_metricTable_ShowTotalChanged(object sender, EventArgs e)
        {
            OnStatsVisibilityChanged();
        }

        /// <summary>
        /// Refreshes the matching descriptor first, so subclasses already see the updated name and
        /// brush when the hook runs.
        /// </summary>
        private void m_metricPropertyFactory_Changed(object sender, PropertyFactoryItemChangedEventArgs<QuantifiedName> e)
        {
            UpdateDescriptor(e.Key);
            OnMetricPropertyFactoryPropertySetChanged(e.Key);
        }

        private void m_metricPropertyFactory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnMetricPropertyFactoryPropertyChanged();
        }

        /// <summary>
        /// Right-button presses are marked handled at the control level. Other buttons pass through
        /// without being marked.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                e.Handled = true;
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling member's name when no name is given. The font
        /// callback passes names explicitly because it runs inside a lambda.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
