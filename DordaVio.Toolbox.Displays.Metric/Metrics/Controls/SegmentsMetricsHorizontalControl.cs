/*
 * Shows metric values in a horizontal layout: one generated column per time region, plus optional
 * lists for minimum, maximum, average, mean and total values. OnApplyTemplate finds the named
 * template parts and hooks size, scroll, wheel and mouse-down events. Those events feed helpers
 * that keep the horizontal scroll viewer height, the bottom spacing and one shared vertical scroll
 * bar in step across the names list and every value list. The overrides rebuild the region columns
 * with cell templates built in code, refill the five statistics string collections from the view
 * models, and resize the columns. RegionsHeaderStyle reaches the statistics column headers both
 * when it changes and after the template is applied, so either can happen first.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DordaVio.Toolbox.Displays.Metrics.Converters;
using DordaVio.Toolbox.Displays.Utility;
using DordaVio.Toolbox.Displays.ViewModels;
using DordaVio.Toolbox.Metrics;

namespace DordaVio.Toolbox.Displays.Metrics.Controls
{
    /// <summary>
    /// Parts are fetched with GetTemplateChild and an 'as' cast, so a missing or wrongly typed part
    /// leaves its field null instead of throwing.
    /// </summary>
    [TemplatePart(Name = PART_HorizontalScrollViewer, Type = typeof(ScrollViewer))]
    [TemplatePart(Name = PART_HeaderGrid, Type = typeof(Grid))]
    [TemplatePart(Name = PART_MinimumValuesColumn, Type = typeof(GridViewColumn))]
    [TemplatePart(Name = PART_MaximumValuesColumn, Type = typeof(GridViewColumn))]
    [TemplatePart(Name = PART_AverageValuesColumn, Type = typeof(GridViewColumn))]
    [TemplatePart(Name = PART_MeanValuesColumn, Type = typeof(GridViewColumn))]
    [TemplatePart(Name = PART_TotalValuesColumn, Type = typeof(GridViewColumn))]
    public class SegmentsMetricsHorizontalControl
        : SegmentsMetricsControlBase
    {
        /// <summary>
        /// Each statistics list is a read-only dependency property: only the key can set it, and
        /// the public DependencyProperty lets templates bind to it. The constructor sets it once.
        /// UpdateStatistics then clears and refills the same instance, so bindings see collection
        /// changes rather than property changes.
        /// </summary>
        public static readonly DependencyPropertyKey MinimumValuesPropertyKey = DependencyProperty.RegisterReadOnly(
            "MinimumValues",
            typeof(ObservableCollection<string>),
            typeof(SegmentsMetricsHorizontalControl),
            new PropertyMetadata());
        
        public static readonly DependencyProperty MinimumValuesProperty = MinimumValuesPropertyKey.DependencyProperty;

        public static readonly DependencyPropertyKey MaximumValuesPropertyKey = DependencyProperty.RegisterReadOnly(
            "MaximumValues",
            typeof(ObservableCollection<string>),
            typeof(SegmentsMetricsHorizontalControl),
            new PropertyMetadata());
        
        public static readonly DependencyProperty MaximumValuesProperty = MaximumValuesPropertyKey.DependencyProperty;

        public static readonly DependencyPropertyKey AverageValuesPropertyKey = DependencyProperty.RegisterReadOnly(
            "AverageValues",
            typeof(ObservableCollection<string>),
            typeof(SegmentsMetricsHorizontalControl),
            new PropertyMetadata());
        
        public static readonly DependencyProperty AverageValuesProperty = AverageValuesPropertyKey.DependencyProperty;

        public static readonly DependencyPropertyKey MeanValuesPropertyKey = DependencyProperty.RegisterReadOnly(
            "MeanValues",
            typeof(ObservableCollection<string>),
            typeof(SegmentsMetricsHorizontalControl),
            new PropertyMetadata());
        
        public static readonly DependencyProperty MeanValuesProperty = MeanValuesPropertyKey.DependencyProperty;

        public static readonly DependencyPropertyKey TotalValuesPropertyKey = DependencyProperty.RegisterReadOnly(
            "TotalValues",
            typeof(ObservableCollection<string>),
            typeof(SegmentsMetricsHorizontalControl),
            new PropertyMetadata());
        
        public static readonly DependencyProperty TotalValuesProperty = TotalValuesPropertyKey.DependencyProperty;

        /// <summary>
        /// The change callback copies the new style onto every statistics column header already
        /// found in the template.
        /// </summary>
        public static readonly DependencyProperty RegionsHeaderStyleProperty = DependencyProperty.Register(
            "RegionsHeaderStyle",
            typeof(Style),
            typeof(SegmentsMetricsHorizontalControl),
            new FrameworkPropertyMetadata(OnRegionsHeaderStyleChanged));

        /// <summary>
        /// Holds the ActualHeight of the first container generated in ValuesListView. Being a
        /// double registered with plain PropertyMetadata, it reads 0.0 until that container exists.
        /// </summary>
        public static readonly DependencyPropertyKey NameRowHeightPropertyKey = DependencyProperty.RegisterReadOnly(
            "NameRowHeight",
            typeof(double),
            typeof(SegmentsMetricsHorizontalControl),
            new PropertyMetadata());

        public static readonly DependencyProperty NameRowHeightProperty = NameRowHeightPropertyKey.DependencyProperty;

        /// <summary>
        /// Template parts cached by OnApplyTemplate; each stays null when the template lacks that
        /// part.
        /// </summary>
        private Grid m_headerGrid;
        private ScrollViewer m_horizontalScrollViewer;
        /// <summary>
        /// The horizontal bar inside m_horizontalScrollViewer's own template; its Height becomes
        /// the bottom padding in UpdateBottomSpacing.
        /// </summary>
        private System.Windows.Controls.Primitives.ScrollBar m_horizontalScrollViewerScrollBar;           
        /// <summary>
        /// Found in the template and only resized; unlike the statistics columns, it does not
        /// receive RegionsHeaderStyle.
        /// </summary>
        private GridViewColumn m_namesColumn;
        private GridViewColumn m_minimumValuesColumn;
        private GridViewColumn m_maximumValuesColumn;
        private GridViewColumn m_averageValuesColumn;    
        private GridViewColumn m_meanValuesColumn;
        private GridViewColumn m_totalValuesColumn;

        /// <summary>
        /// Column count ValuesGridView had when the template was applied. UpdateColumnsOrRows trims
        /// back to this count, so template-defined columns survive each rebuild. Example: 2
        /// template columns plus 5 regions gives 7 columns, and the next rebuild removes the last 5
        /// before adding new ones.
        /// </summary>
        private int m_keepColumns;

        private const string PART_HorizontalScrollViewer = "PART_HorizontalScrollViewer";
        private const string PART_HeaderGrid = "PART_HeaderGrid";
        private const string PART_NamesColumn = "PART_NamesColumn";
        private const string PART_MinimumValuesColumn = "PART_MinimumValuesColumn";
        private const string PART_MaximumValuesColumn = "PART_MaximumValuesColumn";
        private const string PART_AverageValuesColumn = "PART_AverageValuesColumn";
        private const string PART_MeanValuesColumn = "PART_MeanValuesColumn";
        private const string PART_TotalValuesColumn = "PART_TotalValuesColumn";

        static SegmentsMetricsHorizontalControl()
        {
            // Points the default style key at this type, so the theme style keyed by this class
            // supplies the template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SegmentsMetricsHorizontalControl), new FrameworkPropertyMetadata(typeof(SegmentsMetricsHorizontalControl)));
        }

        /// <summary>
        /// Collections are created per instance here; a reference-type default in property metadata
        /// would be one object shared by every control.
        /// </summary>
        public SegmentsMetricsHorizontalControl()
        {
            MinimumValues = new ObservableCollection<string>();
            MaximumValues = new ObservableCollection<string>();
            AverageValues = new ObservableCollection<string>();
            MeanValues = new ObservableCollection<string>();
            TotalValues = new ObservableCollection<string>();
        }

        public ObservableCollection<string> MinimumValues
        {
            get { return GetValue(MinimumValuesProperty) as ObservableCollection<string>; }
            private set { SetValue(MinimumValuesPropertyKey, value); }
        }

        public ObservableCollection<string> MaximumValues
        {
            get { return GetValue(MaximumValuesProperty) as ObservableCollection<string>; }
            private set { SetValue(MaximumValuesPropertyKey, value); }
        }

        public ObservableCollection<string> AverageValues
        {
            get { return GetValue(AverageValuesProperty) as ObservableCollection<string>; }
            private set { SetValue(AverageValuesPropertyKey, value); }
        }

        public ObservableCollection<string> MeanValues
        {
            get { return GetValue(MeanValuesProperty) as ObservableCollection<string>; }
            private set { SetValue(MeanValuesPropertyKey, value); }
        }
        
        public ObservableCollection<string> TotalValues
        {
            get { return GetValue(TotalValuesProperty) as ObservableCollection<string>; }
            private set { SetValue(TotalValuesPropertyKey, value); }
        }

        public Style RegionsHeaderStyle
        {
            get { return (Style)GetValue(RegionsHeaderStyleProperty); }
            set { SetValue(RegionsHeaderStyleProperty, value); }
        }

        /// <summary>
        /// Static property-changed callback that forwards to the instance method of the same name.
        /// </summary>
        private static void OnRegionsHeaderStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SegmentsMetricsHorizontalControl)d;
            control.OnRegionsHeaderStyleChanged();
        }
        
        /// <summary>
        /// Style changes reach only the statistics columns already found in the template. Before
        /// OnApplyTemplate those fields are null and are skipped; OnApplyTemplate applies the style.
        /// </summary>
        private void OnRegionsHeaderStyleChanged()
        {
            if (m_minimumValuesColumn != null)
            {
                m_minimumValuesColumn.HeaderContainerStyle = RegionsHeaderStyle;
            }

            if (m_maximumValuesColumn != null)
            {
                m_maximumValuesColumn.HeaderContainerStyle = RegionsHeaderStyle;
            }

            if (m_averageValuesColumn != null)
            {
                m_averageValuesColumn.HeaderContainerStyle = RegionsHeaderStyle;
            }
            
            if (m_meanValuesColumn != null)
            {
                m_meanValuesColumn.HeaderContainerStyle = RegionsHeaderStyle;
            }

            if (m_totalValuesColumn != null)
            {
                m_totalValuesColumn.HeaderContainerStyle = RegionsHeaderStyle;
            }
        }

        /// <summary>
        /// The public C# setter writes through the key, so code can set the value, while styles and
        /// bindings cannot target it as a read-only property.
        /// </summary>
        public double NameRowHeight
        {
            get { return (double)GetValue(NameRowHeightProperty); }
            set { SetValue(NameRowHeightPropertyKey, value); }
        }

        protected override Boolean IsHorizontal => true;

        public override void OnApplyTemplate()
        {
            // Each part used below is null-checked before its events are hooked, so a template
            // without a part simply loses that behaviour.
            base.OnApplyTemplate();

            // Names

            if (TopLevelBorder != null)
            {
                // Size changes of the border and of the names list both recompute the horizontal
                // scroll viewer height.
                TopLevelBorder.SizeChanged += TopLevelBorder_SizeChanged;
            }

            if (MetricNamesListView != null)
            {
                MetricNamesListView.SizeChanged += MetricNamesListView_SizeChanged;
                // Wheel input over the names list goes to HandlePreviewMouseWheel with
                // MainVerticalScrollBar, the same way as for every value list, so every list
                // scrolls through the one bar.
                MetricNamesListView.PreviewMouseWheel += (s, e) =>
                {
                    HandlePreviewMouseWheel(s, e, MainVerticalScrollBar);
                };
            }

            if (MetricNamesScrollViewer != null)
            {
                // A scroll change in the names viewer, or a size change of its scroll bar, copies
                // its range onto MainVerticalScrollBar again.
                MetricNamesScrollViewer.ScrollChanged += MetricNamesScrollViewer_ScrollChanged;
                if (MetricNamesScrollBar != null)
                {
                    MetricNamesScrollBar.SizeChanged += MetricsNamesScrollBar_SizeChanged;
                }
            }

            m_headerGrid = GetTemplateChild(PART_HeaderGrid) as Grid;
            if (m_headerGrid != null)
            {
                // A header grid resize marks the columns or rows dirty unless an update is under
                // way; see the handler.
                m_headerGrid.SizeChanged += m_headerGrid_SizeChanged;
            }            

            m_horizontalScrollViewer = GetTemplateChild(PART_HorizontalScrollViewer) as ScrollViewer;
            if (m_horizontalScrollViewer != null)
            {
                // Builds the inner ScrollViewer's template now. Otherwise Template.FindName could
                // run before the template exists and return null for the scroll bar.
                m_horizontalScrollViewer.ApplyTemplate();
                m_horizontalScrollViewerScrollBar = m_horizontalScrollViewer.Template.FindName("PART_HorizontalScrollBar", m_horizontalScrollViewer) as System.Windows.Controls.Primitives.ScrollBar;
                if (m_horizontalScrollViewerScrollBar != null)
                {
                    m_horizontalScrollViewerScrollBar.IsVisibleChanged += m_horizontalScrollViewerScrollBar_IsVisibleChanged;                    
                }
            }

            m_namesColumn = GetTemplateChild(PART_NamesColumn) as GridViewColumn;

            // Values
            if (ValuesListView != null)
            {
                ValuesListView.PreviewMouseWheel += ValuesListView_PreviewMouseWheel;
                // StatusChanged fires as row containers are generated, which is when the first
                // row's height can be read into NameRowHeight.
                ValuesListView.ItemContainerGenerator.StatusChanged += ValuesListView_ItemContainerGenerator_StatusChanged;
            }

            // Minimum
            if (MinimumValuesListView != null)
            {
                // Every statistics list forwards wheel input to the shared vertical bar and
                // mouse-down to HandlePreviewMouseDown, in the same way as the value list.
                MinimumValuesListView.PreviewMouseWheel += MinimumValuesListView_PreviewMouseWheel;
                MinimumValuesListView.PreviewMouseDown += MinimumValuesListView_PreviewMouseDown;
            }

            m_minimumValuesColumn = GetTemplateChild(PART_MinimumValuesColumn) as GridViewColumn;

            // Maximum
            if (MaximumValuesListView != null)
            {
                MaximumValuesListView.PreviewMouseWheel += MaximumValuesListView_PreviewMouseWheel;
                MaximumValuesListView.PreviewMouseDown += MaximumValuesListView_PreviewMouseDown;
            }

            m_maximumValuesColumn = GetTemplateChild(PART_MaximumValuesColumn) as GridViewColumn;

            // Average
            if (AverageValuesListView != null)
            {
                AverageValuesListView.PreviewMouseWheel += AverageValuesListView_PreviewMouseWheel;
                AverageValuesListView.PreviewMouseDown += AverageValuesListView_PreviewMouseDown;
            }

            m_averageValuesColumn = GetTemplateChild(PART_AverageValuesColumn) as GridViewColumn;
            
            // Mean
            if (MeanValuesListView != null)
            {
                MeanValuesListView.PreviewMouseWheel += MeanValuesListView_PreviewMouseWheel;
                MeanValuesListView.PreviewMouseDown += MeanValuesListView_PreviewMouseDown;
            }

            m_meanValuesColumn = GetTemplateChild(PART_MeanValuesColumn) as GridViewColumn;

            // Total
            if (TotalValuesListView != null)
            {
                TotalValuesListView.PreviewMouseWheel += TotalValuesListView_PreviewMouseWheel;
                TotalValuesListView.PreviewMouseDown += TotalValuesListView_PreviewMouseDown;
            }

            m_totalValuesColumn = GetTemplateChild(PART_TotalValuesColumn) as GridViewColumn;
            // Applies the current RegionsHeaderStyle now that the columns are found, covering a
            // style that was set before the template existed.
            OnRegionsHeaderStyleChanged();

            // Scrollbar

            if (MainVerticalScrollBar != null)
            {
                // Showing or hiding the main vertical bar changes whether bottom spacing is
                // needed.
                MainVerticalScrollBar.IsVisibleChanged += MainVerticalScrollBar_IsVisibleChanged;
            }

            if (ValuesGridView != null)
            {
                // Read after the template is applied, so it counts only template-defined columns.
                // If ValuesGridView is null, the previous value stays (0 at first).
                m_keepColumns = ValuesGridView.Columns.Count;
            }
        }

        private void TopLevelBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateHorizontalScrollViewerHeight();
        }

        private void MetricNamesListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateHorizontalScrollViewerHeight();
        }

        private void MetricNamesScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateVerticalScrollBarProperties();
        }

        void m_headerGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Don't do this if someone is updating the control. Regions might be for another type of metric.
            if (!IsUpdating)
            {
                // Time regions changed...
                SetDirty(DirtyFlags.ColumnsOrRows);
            }
        }

        private void ValuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            HandlePreviewMouseWheel(sender, e, MainVerticalScrollBar);
        }

        /// <summary>
        /// These handlers all delegate the same way, so scrolling over any statistics list moves
        /// the shared vertical bar.
        /// </summary>
        private void MinimumValuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            HandlePreviewMouseWheel(sender, e, MainVerticalScrollBar);            
        }

        private void MinimumValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }
        
        private void MaximumValuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            HandlePreviewMouseWheel(sender, e, MainVerticalScrollBar);
        }

        private void MaximumValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        private void AverageValuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            HandlePreviewMouseWheel(sender, e, MainVerticalScrollBar);
        }

        private void AverageValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        private void MeanValuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            HandlePreviewMouseWheel(sender, e, MainVerticalScrollBar);
        }

        private void MeanValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        private void TotalValuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            HandlePreviewMouseWheel(sender, e, MainVerticalScrollBar);
        }

        private void TotalValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        void ValuesListView_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Only item 0 is measured. Before generation, or with no items, ContainerFromIndex
            // returns null and NameRowHeight keeps its previous value.
            var lvi = (ValuesListView.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem);
            if (lvi != null)
            {
                NameRowHeight = lvi.ActualHeight;
            }
        }

        /// <summary>
        /// Visibility of the inner horizontal bar decides whether bottom padding is needed.
        /// </summary>
        private void m_horizontalScrollViewerScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Margins and Spacings!
            UpdateBottomSpacing();
        }

        private void MetricsNamesScrollBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateVerticalScrollBarProperties();
        }

        private void MainVerticalScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Margins and Spacings!
            UpdateBottomSpacing();
        }
        
        /// <summary>
        /// Takes the smaller of the names list Height and the border Height: list 400 and border
        /// 300 gives 300. These are set Heights, not ActualHeights; if either is NaN the comparison
        /// is false and the border's Height is used.
        /// </summary>
        private void UpdateHorizontalScrollViewerHeight()
        {
            // Entire metrics height OR only the available height.
            m_horizontalScrollViewer.Height = MetricNamesListView.Height < TopLevelBorder.Height
                ? MetricNamesListView.Height
                : TopLevelBorder.Height;
        }

        private void UpdateBottomSpacing()
        {
            // Padding is added only when both bars are visible and the horizontal bar has an
            // explicit Height. Example: a Height of 17 gives Thickness(0,0,0,17) on the names list
            // padding and on the vertical bar margin. Otherwise padding returns to 0 and the
            // vertical bar keeps a 2-unit bottom margin.
            if (MainVerticalScrollBar.Visibility == Visibility.Visible && m_horizontalScrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible && !double.IsNaN(m_horizontalScrollViewerScrollBar.Height))
            {
                var margin = new Thickness(0, 0, 0, m_horizontalScrollViewerScrollBar.Height);
                MetricNamesListView.Padding = margin;
                MainVerticalScrollBar.Margin = margin;
            }
            else
            {
                MetricNamesListView.Padding = new Thickness(0);
                MainVerticalScrollBar.Margin = new Thickness(0, 0, 0, 2);
            }
        }

        private void UpdateVerticalScrollBarProperties()
        {
            if (MetricNamesScrollViewer != null && MainVerticalScrollBar != null)
            {
                // MainVerticalScrollBar mirrors the viewport size and range of the names list's
                // own scroll bar, so its Value maps directly onto the names viewer's offset.
                MainVerticalScrollBar.ViewportSize = MetricNamesScrollBar.ViewportSize;
                MainVerticalScrollBar.Minimum = MetricNamesScrollBar.Minimum;
                MainVerticalScrollBar.Maximum = MetricNamesScrollBar.Maximum;
                // Shown only when the content is taller than the viewport: extent 500 over
                // viewport 300 gives Visible. Hidden, unlike Collapsed, keeps the bar's layout
                // space.
                var newValue = MetricNamesScrollViewer.ExtentHeight > MetricNamesScrollViewer.ViewportHeight
                    ? Visibility.Visible
                    : Visibility.Hidden;
                MainVerticalScrollBar.Visibility = newValue;
                if (newValue != Visibility.Visible)
                {
                    // When the bar hides, every list is scrolled back to the top; no visible bar
                    // would be left to scroll them back otherwise.
                    MainVerticalScrollBar.Value = 0;
                    SetScrollViewersVerticalOffset(MainVerticalScrollBar.Value);
                }
            }
        }

        /// <summary>
        /// Applies one offset to the names viewer and every value viewer; the null-conditional
        /// calls skip viewers the template did not provide.
        /// </summary>
        protected override void SetScrollViewersVerticalOffset(double offset)
        {
            MetricNamesScrollViewer?.ScrollToVerticalOffset(offset);
            ValuesListScrollViewer?.ScrollToVerticalOffset(offset);
            MinimumValuesScrollViewer?.ScrollToVerticalOffset(offset);
            MaximumValuesScrollViewer?.ScrollToVerticalOffset(offset);
            AverageValuesScrollViewer?.ScrollToVerticalOffset(offset);
            MeanValuesScrollViewer?.ScrollToVerticalOffset(offset);
            TotalValuesScrollViewer?.ScrollToVerticalOffset(offset);
        }

        protected override void UpdateStatisticsVisibility()
        {
            // The local copy is read once, and the && short-circuit keeps the Show flags from
            // being read when there is no MetricTable.
            var metricTable = MetricTable;
            var hasMetricTable = metricTable != null;

            // Each list is shown only with a MetricTable whose matching Show flag is set. The
            // lambda stores the flag into the matching *Visible property, which UpdateStatistics
            // reads later.
            MinimumValuesListView.SetIsVisible(hasMetricTable && metricTable.ShowMinimum, b => MinimumValuesVisible = b);
            MaximumValuesListView.SetIsVisible(hasMetricTable && metricTable.ShowMaximum, b => MaximumValuesVisible = b);
            AverageValuesListView.SetIsVisible(hasMetricTable && metricTable.ShowAverage, b => AverageValuesVisible = b);
            MeanValuesListView.SetIsVisible(hasMetricTable && metricTable.ShowMean, b => MeanValuesVisible = b);
            TotalValuesListView.SetIsVisible(hasMetricTable && metricTable.ShowTotal, b => TotalValuesVisible = b);
        }

        protected override void UpdateColumnsOrRows()
        {            
            if (ValuesListView != null && ValuesGridView != null)
            {
                // Remove all columns except those that we should not overwrite
                if (m_keepColumns > 0)
                {
                    while (ValuesGridView.Columns.Count > m_keepColumns)
                    {
                        ValuesGridView.Columns.Remove(ValuesGridView.Columns.Last());
                    }
                }
                else
                {
                    ValuesGridView.Columns.Clear();
                }

                var metricTable = MetricTable;
                // With no MetricTable, the method stops after removing the old region columns,
                // leaving only the template columns.
                if (metricTable != null)
                {             
                    int columnIndex = 0;
                    var headerTemplate = RegionsHeaderTemplate;
                    var headerStyle = RegionsHeaderStyle;
                    // TimeRegionNames is indexed with the same counter as TimeRegions, so it needs
                    // at least as many entries as there are regions.
                    foreach (var timeRegion in TimeRegions)
                    {                        
                        // Create a column
                        var column = new GridViewColumn()
                        {
                            Header = TimeRegionNames[columnIndex],
                            HeaderTemplate = headerTemplate,
                            HeaderContainerStyle = headerStyle,
                            CellTemplate = CreateCellTemplate(columnIndex)
                        };                       

                        // Add column to the GridView
                        ValuesGridView.Columns.Add(column);

                        // The region index passed to CreateCellTemplate and to TimeRegionNames
                        // advances once per added column, so column n shows region n.
                        columnIndex = columnIndex + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Refills the five statistics collections; each fill uses its own visibility flag and
        /// value selector.
        /// </summary>
        protected override void UpdateStatistics()
        {
            UpdateStatistics(MinimumValues, MinimumValuesVisible, vm => vm.MinimumValue);
            UpdateStatistics(MaximumValues, MaximumValuesVisible, vm => vm.MaximumValue);
            UpdateStatistics(AverageValues, AverageValuesVisible, vm => vm.AverageValue);
            UpdateStatistics(MeanValues, MeanValuesVisible, vm => vm.MeanValue);
            UpdateStatistics(TotalValues, TotalValuesVisible, vm => vm.TotalValue);
        }

        /// <summary>
        /// Clears first, so a hidden statistic ends up as an empty list. When visible, the values
        /// are flattened in order, first by view model and then by child metric: 2 view models with
        /// 3 metrics each give 6 strings.
        /// </summary>
        private void UpdateStatistics(ObservableCollection<string> collection, bool visible, Func<TimeRegionsMetricViewModel, string> getValue)
        {
            collection.Clear();
            if (visible)
            {
                foreach (var model in ViewModels)
                {
                    foreach (var childModel in model.MetricViewModels)
                    {
                        collection.Add(getValue(childModel));
                    }
                }
            }
        }

        protected override void UpdateColumnWidths()
        {
            // Columns     
            if (ValuesGridView != null)
            {
                // Resizes every column now in the grid, template-defined ones included, followed
                // by the names column and the five statistics columns.
                foreach (var column in ValuesGridView.Columns)
                {
                    column.Resize();
                }
            }

            // Column Names
            m_namesColumn.Resize();
            m_minimumValuesColumn.Resize();
            m_maximumValuesColumn.Resize();
            m_averageValuesColumn.Resize();
            m_meanValuesColumn.Resize();
            m_totalValuesColumn.Resize();
        }

        /// <summary>
        /// Builds a cell template: a StackPanel with one bordered TextBlock per metric. The count
        /// comes from the first view model only, so with no view models the panel stays empty. Each
        /// TextBlock binds the row's MetricViewModels through converters given the metric index and
        /// this region index.
        /// </summary>
        private DataTemplate CreateCellTemplate(int timeRegionIndex)
        {
            var valueTemplate = new FrameworkElementFactory(typeof(StackPanel));
            valueTemplate.SetValue(MarginProperty, new Thickness(0));
            // A Transparent background, unlike a null one, makes the whole panel hit-testable.
            valueTemplate.SetValue(System.Windows.Controls.Panel.BackgroundProperty, System.Windows.Media.Brushes.Transparent);

            // Create one entry for each metric
            if (ViewModels.Any())
            {
                var metricCount = ViewModels[0].MetricViewModels.Count;
                
                for (int metricIndex = 0; metricIndex < metricCount; metricIndex++)
                {
                    // Textblock
                    var textBinding = new System.Windows.Data.Binding("MetricViewModels")
                    {
                        Mode = System.Windows.Data.BindingMode.OneWay,
                        Converter = new MetricViewModelValueConverter(metricIndex, timeRegionIndex),
                    };
                    var foregroundBinding = new System.Windows.Data.Binding("MetricViewModels")
                    {
                        Mode = System.Windows.Data.BindingMode.OneWay,
                        Converter = new MetricViewModelColourConverter(metricIndex, timeRegionIndex),
                    };

                    var textFactory = new FrameworkElementFactory(typeof(TextBlock));
                    textFactory.SetValue(StyleProperty, CreateTextBlockStyle(foregroundBinding));
                    textFactory.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
                    textFactory.SetValue(VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
                    textFactory.SetValue(MarginProperty, new Thickness(3, 0, 3, 0));
                    textFactory.SetBinding(TextBlock.TextProperty, textBinding);                    

                    // Grid border
                    var gridFactory = new FrameworkElementFactory(typeof(Border));
                    // Border brush and height come from this control's GridBrush and RowHeight
                    // (Source = this), not from the row's data item.
                    gridFactory.SetValue(Border.BorderBrushProperty, new System.Windows.Data.Binding("GridBrush") { Source = this });
                    // Each cell draws only its right and bottom edges, so neighbouring cells meet
                    // in single grid lines.
                    gridFactory.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 1, 1));
                    gridFactory.SetValue(HeightProperty, new System.Windows.Data.Binding("RowHeight") { Source = this });
                    gridFactory.AppendChild(textFactory);

                    valueTemplate.AppendChild(gridFactory);
                }
            }

            // create our data template and use our factory as the Visual Tree
            DataTemplate itemTemplate = new DataTemplate();
            // WPF instantiates this factory tree once for each cell that uses the template.
            itemTemplate.VisualTree = valueTemplate;

            return itemTemplate;
        }
    }
}
