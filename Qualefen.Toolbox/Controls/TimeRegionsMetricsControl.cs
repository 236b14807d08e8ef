/*
 * Shows a WPF grid with one row per metric and one column per time region, plus a separate list of
 * highlight values, one per row. Property changes, collection edits and view-model events do not
 * redraw directly; they OR flags into m_dirty through SetDirty. SetDirty queues one UpdateControl
 * on the dispatcher at Render priority, and the Loaded handler runs the same method to flush
 * anything recorded while the control was unloaded. UpdateMetrics rebuilds the view models from
 * the source's data selection. UpdateControl then rebuilds columns, refilters rows, recomputes
 * highlight values and font size, and refreshes column widths, in that order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Qualefen.Toolbox.Assets;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.ViewModels;
using Qualefen.UI;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays;

namespace Qualefen.Toolbox.Controls
{
	[TemplatePart(Name = PART_ListView, Type = typeof (ListView))]
	[TemplatePart(Name = PART_HighlightValuesListView, Type = typeof (ListView))]
	[TemplatePart(Name = PART_GridView, Type = typeof (GridView))]
	[TemplatePart(Name = PART_HighlightValuesColumn, Type = typeof (GridViewColumn))]
	public class TimeRegionsMetricsControl : ItemsControl, INotifyPropertyChanged
	{
	  #region private types

		/// <summary>
		/// Each flag contains the bits of the cheaper flags it implies. Values includes
		/// ColumnWidths, and Columns and Rows include Values. For example, Columns is 4|2|1 = 7, so
		/// setting it makes UpdateControl run the values and width stages too. A test such as
		/// (flags &amp; Values) == Values also passes for Columns or Rows.
		/// </summary>
		[Flags]
		private enum DirtyFlags
		{
			None = 0,
			ColumnWidths = 1 << 0,
			Values = 1 << 1 | ColumnWidths,
			Columns = 1 << 2 | Values,
			Rows = 1 << 3 | Values
		}

	  #endregion

	  #region PART defs

    private const string PART_GridView = "PART_GridView";
    private const string PART_ListView = "PART_ListView";
    private const string PART_HighlightValuesListView = "PART_HighlightValuesListView";
    private const string PART_HighlightValuesColumn = "PART_HighlightValuesColumn";

	  #endregion

	  #region DPs

    public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
			"Source",
			typeof (ITaskSource),
			typeof (TimeRegionsMetricsControl),
			new FrameworkPropertyMetadata(OnSourceChanged));

    public static readonly DependencyProperty MetricAliasResolverProperty = DependencyProperty.Register(
			"MetricAliasResolver",
			typeof (MetricAliasResolver),
			typeof (TimeRegionsMetricsControl),
			new FrameworkPropertyMetadata(OnMetricAliasResolverChanged));

    public static readonly DependencyProperty MetricsProperty = DependencyProperty.Register(
			"Metrics",
			typeof (ObservableStringCollection),
			typeof (TimeRegionsMetricsControl),
			new FrameworkPropertyMetadata(OnMetricsChanged));

    public static readonly DependencyProperty TimeRegionsProperty = DependencyProperty.Register(
			"TimeRegions",
			typeof (ObservableCollection<ITimeRegion>),
			typeof (TimeRegionsMetricsControl),
			new FrameworkPropertyMetadata(OnTimeRegionsChanged));

    /// <summary>
    /// The property wrapper's setter goes through this key, because a read-only property can only
    /// be set with it.
    /// </summary>
    public static readonly DependencyPropertyKey HighlightValuesPropertyKey = DependencyProperty.RegisterReadOnly(
			"HighlightValues",
			typeof (ObservableCollection<string>),
			typeof (TimeRegionsMetricsControl),
			new PropertyMetadata());

    public static readonly DependencyProperty HighlightValuesProperty = HighlightValuesPropertyKey.DependencyProperty
			;

    public static readonly DependencyProperty HighlightHeaderTextProperty = DependencyProperty.Register(
			"HighlightHeaderText",
			typeof (string),
			typeof (TimeRegionsMetricsControl),
			new FrameworkPropertyMetadata("Best"));

    public static readonly DependencyProperty HideUnavailableMetricsProperty = DependencyProperty.Register(
			"HideUnavailableMetrics",
			typeof (bool),
			typeof (TimeRegionsMetricsControl),
			new FrameworkPropertyMetadata(OnHideUnavailableMetricsChanged));

		/// <summary>
		/// This is registered under the name "ShowHighlightColumn" and has no change callback.
		/// UpdateColumns is the only reader, so a new value takes effect at the next column
		/// rebuild.
		/// </summary>
		public static readonly DependencyProperty HighlightColumnVisibilityProperty = DependencyProperty.Register(
			"ShowHighlightColumn",
			typeof (bool), typeof (TimeRegionsMetricsControl),
			new PropertyMetadata(true));

	  #endregion

	  #region Template

    private double m_headerHeight;
    private DataTemplate m_headerTemplate;
    private Style m_headerStyle;
    private GridView m_grid;
    private ListView m_listView;
    private ListView m_highlightValuesListView;
    private GridViewColumn m_highlightValuesColumn;
    private ScrollViewer m_scrollViewer;

    /// <summary>
    /// This is the count of columns that the template itself declares. UpdateColumns removes only
    /// the columns past this count, so the template's own columns survive a rebuild.
    /// </summary>
    private int m_keepColumns;
    ObservableStringCollection m_metrics;
    ObservableCollection<ITimeRegion> m_timeRegions;
    readonly ListCollectionView m_itemsSourceCollectionView;
    readonly ICollectionView m_highlightValuesCollectionView;

	  #endregion

	  #region property change support

    public event PropertyChangedEventHandler PropertyChanged;

    static readonly Size s_infinity = new Size(double.PositiveInfinity, double.PositiveInfinity);
		static readonly PropertyChangedEventArgs s_heightPerItemChanged = new PropertyChangedEventArgs("HeightPerItem");
    static readonly PropertyChangedEventArgs s_valueFontSizeChanged = new PropertyChangedEventArgs("ValueFontSize");

    protected void OnPropertyChanged(PropertyChangedEventArgs args)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, args);
      }
    }

	  #endregion

    /// <summary>
    /// UpdateColumns sets this flag. While it is false, UpdateHighlightValues leaves
    /// HighlightValues empty.
    /// </summary>
    private bool m_showingHighlightValues = true;

	  #region dirtyness

    private double m_valueFontSize;
    private double m_valueMinimumFontSize;
    private DirtyFlags m_dirty;
    /// <summary>
    /// SetDirty schedules an update only while this is true. Flags set before loading wait for the
    /// Loaded handler.
    /// </summary>
    private bool m_isLoaded;

    #endregion

	  #region ctors

    static TimeRegionsMetricsControl()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeRegionsMetricsControl), new FrameworkPropertyMetadata(typeof(TimeRegionsMetricsControl)));
    }

    public TimeRegionsMetricsControl()
    {
      ViewModels = new ObservableCollection<TimeRegionsMetricViewModel>();
      HighlightValues = new ObservableCollection<string>();

      ItemsSource = ViewModels;
			// The default view of an ObservableCollection is a ListCollectionView, so this cast
			// holds. The hide filter is applied to this view, and HeightPerItem and
			// UpdateValueFontSize count only the rows that pass it.
			m_itemsSourceCollectionView = (ListCollectionView) CollectionViewSource.GetDefaultView(ItemsSource);
			m_highlightValuesCollectionView = CollectionViewSource.GetDefaultView(HighlightValues);

      Loaded += TimeRegionsMetricsControl_Loaded;
      Unloaded += TimeRegionsMetricsControl_Unloaded;
    }

	  #endregion

	  #region life and death

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

			// These resource keys must exist, because unboxing a missing entry to double throws.
			m_headerHeight = (double) Application.Current.Resources["ListViewHeaderHeight"];
      m_headerTemplate = (DataTemplate) Application.Current.Resources["MetricsHeaderTemplate"];
      m_headerStyle = (Style) Application.Current.Resources["MetricsGridViewColumnHeaderStyle"];
      m_valueFontSize =  (double) Application.Current.Resources["DataValueDefaultFontSize"];
			m_valueMinimumFontSize =  (double) Application.Current.Resources["DataValueMinimumFontSize"];

      m_listView = GetTemplateChild(PART_ListView) as ListView;
      if(m_listView != null)
      {
        // This forces the ListView's template to build now, so FindChildren can find its
        // ScrollViewer.
        m_listView.ApplyTemplate();

        m_scrollViewer = m_listView.FindChildren<ScrollViewer>().FirstOrDefault();

        if(m_scrollViewer != null)
        {
          // hook mouse wheel
          m_listView.PreviewMouseWheel += m_listView_PreviewMouseWheel;
        }
      }

      m_grid = GetTemplateChild(PART_GridView) as GridView;
      m_highlightValuesListView = GetTemplateChild(PART_HighlightValuesListView) as ListView;
      m_highlightValuesColumn = GetTemplateChild(PART_HighlightValuesColumn) as GridViewColumn;

      if (m_listView != null && m_grid != null)
      {
        m_keepColumns = m_grid.Columns.Count;

        // Before the control loads, this only records the flag; the Loaded handler performs the
        // rebuild.
        SetDirty(DirtyFlags.Columns);
      }
    }

    private void TimeRegionsMetricsControl_Loaded(object sender, RoutedEventArgs e)
    {
      m_isLoaded = true;
      UpdateControl();
    }

    private void TimeRegionsMetricsControl_Unloaded(object sender, RoutedEventArgs e)
    {
      m_isLoaded = false;
    }

    /// <summary>
    /// When vertical scrolling is turned off, the wheel scrolls sideways instead. A positive delta
    /// (wheel up) moves left and a negative one moves right. The event is marked handled so the
    /// ListView does not also process it. With a usable vertical scrollbar, the default handling
    /// applies.
    /// </summary>
    private void m_listView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      if (m_scrollViewer.VerticalScrollBarVisibility == ScrollBarVisibility.Disabled || m_scrollViewer.VerticalScrollBarVisibility == ScrollBarVisibility.Hidden)
      {
        if (e.Delta > 0)
        {
          m_scrollViewer.LineLeft();
        }
        else
        {
          m_scrollViewer.LineRight();
        }

        e.Handled = true;
      }
    }

	  #endregion

	  #region Source

    public ITaskSource Source
    {
      get { return GetValue(SourceProperty) as ITaskSource; }
      set { SetValue(SourceProperty, value); }
    }

    private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      TimeRegionsMetricsControl owner = (TimeRegionsMetricsControl)d;
      owner.OnSourceChanged();
    }

    private void OnSourceChanged()
    {
      UpdateMetrics();
    }

    #endregion

	  #region MetricAliasResolver

    public MetricAliasResolver MetricAliasResolver
    {
      get { return GetValue(MetricAliasResolverProperty) as MetricAliasResolver; }
      set { SetValue(MetricAliasResolverProperty, value); }
    }

    private static void OnMetricAliasResolverChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      TimeRegionsMetricsControl owner = (TimeRegionsMetricsControl)d;
      owner.OnMetricAliasResolverChanged();
    }

    private void OnMetricAliasResolverChanged()
    {
      UpdateMetrics();
    }

	  #endregion

	  #region HeightPerItem

    /// <summary>
    /// This is the list's height, less the header and the horizontal scrollbar, shared among the
    /// rows that pass the filter, and never below 0. For example, a height of 400, a header of 30,
    /// a scrollbar of 17 and 5 rows give 70.6. With no rows the result is 0.
    /// </summary>
    public double HeightPerItem
    {
      get
      {
        double result = 0;

        int count = m_itemsSourceCollectionView.Count;

        if (count > 0)
        {
          result = Math.Max(0, (m_listView.ActualHeight - m_headerHeight - SystemParameters.HorizontalScrollBarHeight)/(count));
        }
        return result;
      }
    }

	  #endregion

		#region ShowHighlightColumn

		public bool ShowHighlightColumn
		{
			get { return (bool)GetValue(HighlightColumnVisibilityProperty); }
			set { SetValue(HighlightColumnVisibilityProperty, value); }
		}

		#endregion

		#region OnRenderSizeChanged

    /// <summary>
    /// A height change alters the space per row, so the font size is refitted at once, listeners
    /// are told HeightPerItem changed, and a width refresh is queued.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      base.OnRenderSizeChanged(sizeInfo);

      if (sizeInfo.HeightChanged)
      {
        UpdateValueFontSize();

				OnPropertyChanged(s_heightPerItemChanged);

				SetDirty(DirtyFlags.ColumnWidths);
      }
    }

		#endregion

	  #region Metrics

    public ObservableStringCollection Metrics
    {
      get { return GetValue(MetricsProperty) as ObservableStringCollection; }
      set { SetValue(MetricsProperty, value); }
    }

    static void OnMetricsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      TimeRegionsMetricsControl owner = (TimeRegionsMetricsControl)d;
      owner.OnMetricsChanged();
    }

    /// <summary>
    /// The handler is detached from the old collection before the new one is attached, so edits to
    /// a replaced collection stop triggering rebuilds.
    /// </summary>
    void OnMetricsChanged()
    {
      if (m_metrics != null)
      {
        m_metrics.CollectionChanged -= m_metrics_CollectionChanged;
      }

      m_metrics = Metrics;

      if (m_metrics != null)
      {
        m_metrics.CollectionChanged += m_metrics_CollectionChanged;
      }

      UpdateMetrics();
    }

    #endregion

	  #region TimeRegions

    public ObservableCollection<ITimeRegion> TimeRegions
    {
      get { return GetValue(TimeRegionsProperty) as ObservableCollection<ITimeRegion>; }
      set { SetValue(TimeRegionsProperty, value); }
    }

    private static void OnTimeRegionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      TimeRegionsMetricsControl owner = d as TimeRegionsMetricsControl;
      owner.OnTimeRegionsChanged();
    }

    private void OnTimeRegionsChanged()
    {
      if (m_timeRegions != null)
      {
        m_timeRegions.CollectionChanged -= TimeRegions_CollectionChanged;
      }

      m_timeRegions = TimeRegions;

      if (m_timeRegions != null)
      {
        m_timeRegions.CollectionChanged += TimeRegions_CollectionChanged;
      }

      // Existing view models receive the new collection instead of being rebuilt. The Columns flag
      // then rebuilds the columns and, through its implied bits, the values and widths.
      foreach (TimeRegionsMetricViewModel timeRegionsMetricViewModel in ViewModels)
      {
        timeRegionsMetricViewModel.TimeRegions = m_timeRegions;
      }

      SetDirty(DirtyFlags.Columns);
    }

    #endregion

		#region HideUnavailableMetrics

    public bool HideUnavailableMetrics
    {
      get { return (bool)GetValue(HideUnavailableMetricsProperty); }
      set { SetValue(HideUnavailableMetricsProperty, value); }
    }

    private static void OnHideUnavailableMetricsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      TimeRegionsMetricsControl owner = d as TimeRegionsMetricsControl;
      owner.OnHideUnavailableMetricsChanged();
    }

    /// <summary>
    /// Assigning Filter refreshes each view at once. The two filters are switched together so the
    /// highlight list keeps matching the visible rows.
    /// </summary>
    private void OnHideUnavailableMetricsChanged()
    {
      if (HideUnavailableMetrics)
      {
        m_itemsSourceCollectionView.Filter = ItemHasAvailableData;
        m_highlightValuesCollectionView.Filter = HighlightIsForItemWithAvailableData;
      }
      else
      {
				m_itemsSourceCollectionView.Filter = null;
				m_highlightValuesCollectionView.Filter = null;
      }
    }

	  #endregion
		
    #region ViewModels

		public ObservableCollection<TimeRegionsMetricViewModel> ViewModels { get; private set; }

    #endregion

	  #region HighlightValues

    public ObservableCollection<string> HighlightValues
    {
      get { return GetValue(HighlightValuesProperty) as ObservableCollection<string>; }
      set { SetValue(HighlightValuesPropertyKey, value); }
    }

	  #endregion

	  #region HighlightHeaderText

    public string HighlightHeaderText
    {
      get { return GetValue(HighlightHeaderTextProperty) as string; }
      set { SetValue(HighlightHeaderTextProperty, value); }
    }

	  #endregion

	  #region ValueFontSize

    public double ValueFontSize
    {
      get { return m_valueFontSize; }
      set
      {
        if (value != m_valueFontSize)
        {
          m_valueFontSize = value;

          OnPropertyChanged(s_valueFontSizeChanged);
        }
      }
    }

    #endregion

		#region OnManipulationBoundaryFeedback

    protected override void OnManipulationBoundaryFeedback(ManipulationBoundaryFeedbackEventArgs e)
    {
      e.Handled = true;
      base.OnManipulationBoundaryFeedback(e);
    }

	  #endregion

		#region events

    private void m_metrics_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      UpdateMetrics();
    }

    private void TimeRegions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      SetDirty(DirtyFlags.Columns);
    }
    
    #endregion

  	#region data

    /// <summary>
    /// The view models are always cleared first. If Source, Metrics or the resolver is null, or the
    /// selection is null, the control is left empty. Metrics the resolver returns null for are
    /// skipped. Every view model shares the same regions and selection. Values is marked dirty in
    /// every case.
    /// </summary>
    private void UpdateMetrics()
    {
      CleanUpViewModels();

      ITaskSource source = Source;

      if (source != null && m_metrics != null && MetricAliasResolver != null)
      {
				DataSelection selection = source.GetDataSelection(true);

        if (selection != null)
        {
          ObservableCollection<ITimeRegion> regions = TimeRegions;

          foreach (string metric in m_metrics)
          {
            MetricDisplayProperties props = MetricAliasResolver[metric];
            if (props != null)
            {
              TimeRegionsMetricViewModel model = new TimeRegionsMetricViewModel(regions, selection, props);

              model.ValueChanged += model_ValueChanged;
              model.IsDataAvailableChanged += model_IsDataAvailableChanged;

              ViewModels.Add(model);
            }
          }
        }
      }

      SetDirty(DirtyFlags.Values);
    }

    /// <summary>
    /// Handlers are detached before the clear so discarded models can no longer mark the control
    /// dirty.
    /// </summary>
    private void CleanUpViewModels()
    {
      foreach (TimeRegionsMetricViewModel model in ViewModels)
      {
        model.ValueChanged -= model_ValueChanged;
        model.IsDataAvailableChanged -= model_IsDataAvailableChanged;
      }

      ViewModels.Clear();
    }

    private void model_ValueChanged(object sender, EventArgs e)
    {
      SetDirty(DirtyFlags.Values);
    }

    private void model_IsDataAvailableChanged(object sender, EventArgs e)
    {
      // A change in availability can change which rows pass the filter. Rows also implies Values,
      // so highlight values and font size follow.
      SetDirty(DirtyFlags.Rows);
    }

    #endregion

    #region update methods

    private void UpdateHighlightValues()
    {
      HighlightValues.Clear();

      if (m_showingHighlightValues)
      {

        // One entry per view model, in the same order, so HighlightValues[i] belongs to
        // ViewModels[i]. Each entry is its own string instance, so equal texts stay apart.
        foreach (TimeRegionsMetricViewModel model in ViewModels)
        {
          // A HighlightValueIndex of -1 is shown as the no-value text instead of reading
          // HighlightValue.
          if (model.HighlightValueIndex == -1)
          {
            HighlightValues.Add(CopyOf(ToolboxAssets.String_NoValue));
          }
          else
          {
            HighlightValues.Add(CopyOf(model.HighlightValue));
          }

        }
      }
    }

    /// <summary>
    /// String.Copy returns a new instance, so HighlightIsForItemWithAvailableData can tell apart
    /// entries with equal text by reference. Null stays null.
    /// </summary>
    private static string CopyOf(string value)
    {
      return value == null ? null : String.Copy(value);
    }

    private void UpdateColumnWidths()
    {
      if (m_highlightValuesColumn != null)
      {
        ResizeColumn(m_highlightValuesColumn);
      }
      
      if (m_grid != null)
      {
        foreach (GridViewColumn column in m_grid.Columns)
        {
          ResizeColumn(column);
        }
      }
    }

    /// <summary>
    /// A Width of NaN makes a GridView column size to its content. If the width is already NaN,
    /// assigning NaN again is no change, so it is set to 1 first to force a new measure.
    /// </summary>
    private void ResizeColumn(GridViewColumn column)
    {
      if (double.IsNaN(column.Width))
      {
        column.Width = 1;
      }

      column.Width = double.NaN;
    }

		/// <summary>
		/// Text sizes are fitted by measuring an off-screen row. It uses a TextBlock with the value
		/// style inside a ListViewItem with the row style, and measures every value of every
		/// visible row with unlimited space. While the rounded-up height is at least the floored
		/// row height and the font is above the minimum, the font shrinks by 5. The size carries
		/// over from string to string, so the last size reached is applied to ValueFontSize and to
		/// every model. For example, with a row height of 40.7 the limit is 40: a font of 30
		/// measuring 45 drops to 25, which measures 38, and the loop stops. Nothing changes when
		/// there are no rows or the limit is 0.
		/// </summary>
		private void UpdateValueFontSize()
    {
			// This snapshot keeps both loops over the same rows.
			ICollection<TimeRegionsMetricViewModel> collection = m_itemsSourceCollectionView.Cast<TimeRegionsMetricViewModel>().ToList();
			
			if (m_listView != null && collection.Any())
			{
				TextBlock tb = new TextBlock
				{
					Style = (Style) Application.Current.Resources["CurrentValueDefaultStyle"]
				};

				ListViewItem item = new ListViewItem
				{
					Style = (Style) Resources["ListViewItemStyle"],
					Content = tb
				};

				double max = Math.Floor(HeightPerItem);
				if(max > 0)
				{
					foreach (TimeRegionsMetricViewModel model in collection)
					{
						foreach (string s in model.Values)
						{
							tb.Text = s;

							item.UpdateLayout();
							item.Measure(s_infinity);

							while (Math.Ceiling(item.DesiredSize.Height) >= max && tb.FontSize > m_valueMinimumFontSize)
							{
								tb.FontSize -= 5;

								item.UpdateLayout();
								item.Measure(s_infinity);
							}
						}
					}
					ValueFontSize = tb.FontSize;
					foreach (TimeRegionsMetricViewModel model in collection)
					{
						model.ValueFontSize = tb.FontSize;
					}
				}
			}
    }

    /// <summary>
    /// Columns added earlier are removed, then one column is added per region in order. Each
    /// column's selector gets the region's index and ranking flag. The number of ranked regions
    /// decides the highlight list. For example, with three regions of which two are ranked, count
    /// is 2, and the list shows if ShowHighlightColumn is true. With one ranked region, or without
    /// the highlight list part, m_showingHighlightValues becomes false.
    /// </summary>
    private void UpdateColumns()
    {
      if (m_listView != null && m_grid != null)
      {
        //remove old columns
        while (m_grid.Columns.Count > m_keepColumns)
        {
          m_grid.Columns.Remove(m_grid.Columns.Last());
        }

        int count = 0;

        if (TimeRegions != null)
        {
          int index = 0;
          foreach (ITimeRegion region in TimeRegions)
          {
            GridViewColumn column = new GridViewColumn
            {
              Header = region,
              HeaderTemplate = m_headerTemplate,
              HeaderContainerStyle = m_headerStyle,
              CellTemplateSelector = new TimeRegionsMetricsCellTemplateSelector(index, region.IncludeInPerformanceRanking)
            };

            m_grid.Columns.Add(column);

            if (region.IncludeInPerformanceRanking)
            {
              count++;
            }
            index++;
          }
        }

        if (m_highlightValuesListView != null)
        {
          if (ShowHighlightColumn && count > 1)
          {
            m_showingHighlightValues = true;
            m_highlightValuesListView.Visibility = Visibility.Visible;
          }
          else
          {
            m_showingHighlightValues = false;
            m_highlightValuesListView.Visibility = Visibility.Collapsed;  
          }
        }
        else
        {
          m_showingHighlightValues = false;
        }
      }
    }

    /// <summary>
    /// Without HideUnavailableMetrics no filter is set, so there is nothing to re-run. Both views
    /// are refreshed together so rows and highlight values stay matched.
    /// </summary>
    private void UpdateRows()
    {
      if (HideUnavailableMetrics)
      {
        m_itemsSourceCollectionView.Refresh();
        m_highlightValuesCollectionView.Refresh();
      }
    }

    /// <summary>
    /// The call does nothing if every bit of the flag is already set. An update is queued only when
    /// the control goes from clean to dirty while loaded. For example, Values followed by Columns
    /// in one pass queues one UpdateControl, and the second call only adds bits.
    /// </summary>
    private void SetDirty(DirtyFlags flag)
    {
      if ((m_dirty & flag) != flag)
      {
        bool clean = m_dirty == DirtyFlags.None;
        m_dirty |= flag;

        if (clean && m_isLoaded)
        {
          Dispatcher.InvokeAsync(UpdateControl, DispatcherPriority.Render);
        }
      }
    }

    /// <summary>
    /// The flags are copied and cleared first, so any SetDirty call during the update queues a new
    /// pass instead of being lost. Columns run before the values stage because UpdateColumns sets
    /// m_showingHighlightValues, which UpdateHighlightValues reads. Widths come last, after
    /// contents and font size have changed.
    /// </summary>
    private void UpdateControl()
    {
      DirtyFlags flags = m_dirty;
      m_dirty = DirtyFlags.None;

      if ((flags & DirtyFlags.Columns) == DirtyFlags.Columns)
      {
        UpdateColumns();
      }

      if ((flags & DirtyFlags.Rows) == DirtyFlags.Rows)
      {
        UpdateRows();
      }

      if ((flags & DirtyFlags.Values) == DirtyFlags.Values)
      {
        UpdateHighlightValues();
        UpdateValueFontSize();

        OnPropertyChanged(s_heightPerItemChanged);
      }
      
      if ((flags & DirtyFlags.ColumnWidths) == DirtyFlags.ColumnWidths)
      {
        UpdateColumnWidths();
      }
    }

    #endregion

    #region Data Visibility

    /// <summary>
    /// This is the filter for the item view. Each item must be a MetricViewModel.
    /// </summary>
    public bool ItemHasAvailableData(object obj)
    {
      return ((MetricViewModel)obj).IsDataAvailable;
    }

    /// <summary>
    /// This is the filter for the highlight view. It finds the entry's position by reference, so a
    /// text that appears in several rows maps to its own row. IndexOf only gives a starting value,
    /// which the reference match overwrites. HighlightValues and ViewModels are filled in the same
    /// order, so that position selects the matching view model.
    /// </summary>
    public bool HighlightIsForItemWithAvailableData(object obj)
    {
      int index = HighlightValues.IndexOf((string)obj);

      for (int i = 0; i < HighlightValues.Count; i++)
      {
        if (ReferenceEquals(HighlightValues[i], obj))
        {
          index = i;
          break;
        }
      }

      return ViewModels[index].IsDataAvailable;
    }

	  #endregion

	}
}
