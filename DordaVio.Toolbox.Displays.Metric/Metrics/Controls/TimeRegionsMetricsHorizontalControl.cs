using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using System.Collections.Generic;
using DordaVio.Toolbox.Displays.ViewModels;
using DordaVio.Toolbox.Displays.Utility;
using DordaVio.Toolbox.Displays.Metrics.Converters;
using DordaVio.Toolbox.Metrics;

namespace DordaVio.Toolbox.Displays.Metrics.Controls
{
    [TemplatePart(Name = PART_GridView, Type = typeof(GridView))]
    [TemplatePart(Name = PART_MinimumValuesColumn, Type = typeof(GridViewColumn))]
    [TemplatePart(Name = PART_MaximumValuesColumn, Type = typeof(GridViewColumn))]
    [TemplatePart(Name = PART_AverageValuesColumn, Type = typeof(GridViewColumn))]
    [TemplatePart(Name = PART_MeanValuesColumn, Type = typeof(GridViewColumn))]
    [TemplatePart(Name = PART_TotalValuesColumn, Type = typeof(GridViewColumn))]
    /// <summary>
    /// Represents a control in which the table columns are positioned horizontally as shown in the 
    /// following illustration. Examples of such columns include a laptime column with a separate column 
    /// for each timed region and the minimum value column.
    /// 
    /// 
    ///      |-----------|  |-----------|<-- ScrollBar    ->|-----------|
    ///      |           |  |           |                  |           |
    ///      |---|-------|  |---|-------|                  |---|-------|
    ///      |---|-------|  |---|-------|-----------|      |---|-------|
    ///      |---|-------|  |---|-------|-----------|      |---|-------|
    ///      |---|-------|  |---|-------|-----------|      |---|-------|
    ///      |---|-------|  |---|-------|-----------|      |---|-------|
    ///      |---|-------|  |---|-------|-----------|      |---|-------|
    ///      |---|-------|  |---|-------|-----------|      |---|-------|
    ///      |---|-------|  |---|-------|-----------|      |---|-------|
    ///    Col 1        Col 2              Col 3....                Col x
    /// </summary>
    public class TimeRegionsMetricsHorizontalControl : TimeRegionsMetricsControlBase
    {
        #region Public Static DependencyProperties

        /// <summary>
        /// Registered with TimeRegionsMetricsControlBase as owner type although declared here; the
        /// value is set from the header grid width.
        /// </summary>
        public static readonly DependencyProperty MinimumColumnWidthProperty =
            DependencyProperty.Register(
            nameof(MinimumColumnWidth),
            typeof(double),
            typeof(TimeRegionsMetricsControlBase),
            new FrameworkPropertyMetadata()
            );

		public static readonly DependencyProperty RegionsHeaderStyleProperty =
		DependencyProperty.Register(
		nameof(RegionsHeaderStyle),
		typeof(Style),
		typeof(TimeRegionsMetricsHorizontalControl),
		new FrameworkPropertyMetadata(OnRegionsHeaderStyleChanged)
		);

        public static readonly DependencyProperty VerticalScrollBarProperty =
            DependencyProperty.Register(
            nameof(VerticalScrollBar),
            typeof(ScrollBar),
            typeof(TimeRegionsMetricsHorizontalControl),
            new FrameworkPropertyMetadata(OnVerticalScrollBarChanged)
            );

		static void OnRegionsHeaderStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var TimeRegionControl = (TimeRegionsMetricsHorizontalControl)d;
			TimeRegionControl.OnRegionsHeaderStyleChanged((Style)e.NewValue);
		}
		/// <summary>
		/// Before OnApplyTemplate the statistic column fields are null; the style is applied to
		/// them again when the template is applied.
		/// </summary>
		void OnRegionsHeaderStyleChanged(Style regionsHeaderStyle)
		{
			if (m_minimumValuesColumn != null) m_minimumValuesColumn.HeaderContainerStyle = regionsHeaderStyle;
			if (m_maximumValuesColumn != null) m_maximumValuesColumn.HeaderContainerStyle = regionsHeaderStyle;
			if (m_averageValuesColumn != null) m_averageValuesColumn.HeaderContainerStyle = regionsHeaderStyle;
			if (m_meanValuesColumn != null) m_meanValuesColumn.HeaderContainerStyle = regionsHeaderStyle;
			if (m_totalValuesColumn != null) m_totalValuesColumn.HeaderContainerStyle = regionsHeaderStyle;
		}
		public Style RegionsHeaderStyle
		{
			get { return (Style)GetValue(RegionsHeaderStyleProperty); }
			set { SetValue(RegionsHeaderStyleProperty, value); }
		}

		#endregion Public Static DependencyProperties

		#region Public Properties

		/// <summary>
		/// Only this control writes the value, from HeaderGrid_SizeChanged, as header width plus
		/// s_headerOffset.
		/// </summary>
		public double MinimumColumnWidth
        {
            get { return (double)GetValue(MinimumColumnWidthProperty); }
            private set { SetValue(MinimumColumnWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the scroll bar that drives the vertical offset of all value lists.
        /// </summary>
        public ScrollBar VerticalScrollBar
        {
            get { return (ScrollBar)GetValue(VerticalScrollBarProperty); }
            set { SetValue(VerticalScrollBarProperty, value); }
        }

        /// <summary>
        /// Event handler triggered when the value of <see cref="VerticalScrollBarProperty"/> changes.
        /// </summary>
        static void OnVerticalScrollBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var metricsControl = (TimeRegionsMetricsHorizontalControl)d;
            metricsControl.OnVerticalScrollBarChanged(e.OldValue as ScrollBar, e.NewValue as ScrollBar);
        }

        /// <summary>
        /// Called when the value of the <see cref="VerticalScrollBarProperty"/> dependency property changed.
        /// </summary>
        void OnVerticalScrollBarChanged(ScrollBar oldValue, ScrollBar newValue)
        {
            // Unregister events from old control.
            if (oldValue != null)
            {
                oldValue.Scroll -= VerticalScrollBar_Scroll;
                oldValue.ValueChanged -= VerticalScrollBar_ValueChanged;
            }

            // Register events from new control.
            if (newValue != null)
            {
                newValue.Scroll += VerticalScrollBar_Scroll;
                newValue.ValueChanged += VerticalScrollBar_ValueChanged;
            }
        }

        #endregion Public Properties

        #region IDataSelectionsMetricsControl Interface Overrides

        /// <summary>
        /// Determines if the display shows an additional statistic row. 
        /// </summary>
        public bool ShowMultipleStatisticsRows => ShowLapPerformance || (m_parentDataSelectionsMetricsControl?.UseDoubleRowHeight ?? false);

        /// <summary>
        /// Handles the base class notification that the <see cref="TimeRegionsMetricsControlBase.ShowLapPerformance"/> value
        /// has changed.
        /// </summary>
        protected override void OnShowLapPerformanceChanged()
        {
            base.OnShowLapPerformanceChanged();
            // ShowMultipleStatisticsRows depends on ShowLapPerformance, so bindings to it are
            // notified here as well.
            OnPropertyChanged(nameof(ShowMultipleStatisticsRows));
        }

        #endregion IDataSelectionsMetricsControl Interface Overrides

        #region Private/Internal Const Strings

		const string PART_GridView = "PART_GridView";
		const string PART_MinimumValuesColumn = "PART_MinimumValuesColumn";
		const string PART_MaximumValuesColumn = "PART_MaximumValuesColumn";
		const string PART_AverageValuesColumn = "PART_AverageValuesColumn";
		const string PART_MeanValuesColumn = "PART_MeanValuesColumn";
		const string PART_TotalValuesColumn = "PART_TotalValuesColumn";

        const string s_noRegionsText = "No Regions";

        /// <summary>
        /// Added to the header grid width to get MinimumColumnWidth, e.g. a header of 80 gives a
        /// minimum column width of 81.
        /// </summary>
        const double s_headerOffset = 1;

        #endregion Private/Internal Const Strings

        #region Constructors

        /// <summary>
        /// Initializes the static members of the <see cref="TimeRegionsMetricsHorizontalControl"/> class.
        /// </summary>
        static TimeRegionsMetricsHorizontalControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TimeRegionsMetricsHorizontalControl),
                new FrameworkPropertyMetadata(typeof(TimeRegionsMetricsHorizontalControl))
                );
        }

        #endregion Constructors

        #region Overrides

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			//
			// Notify toolbox of columns if headers are resized.

			if (HeaderGrid != null)
			{
				// Handlers are added on every template application and never removed, so applying
				// a template again adds them a second time.
				HeaderGrid.SizeChanged += HeaderGrid_SizeChanged;
			}

			if (ValuesListView != null)
			{
				ValuesListView.PreviewMouseWheel += ValuesListView_PreviewMouseWheel;
				ValuesListView.PreviewMouseDown += ValuesListView_PreviewMouseDown;
			}

			if (MinimumValuesListView != null)
			{
				MinimumValuesListView.PreviewMouseWheel += MinimumValuesListView_PreviewMouseWheel;
				MinimumValuesListView.PreviewMouseDown += MinimumValuesListView_PreviewMouseDown;
			}

			// Column fields are read from the template without a null check; the width code later
			// relies on them being present.
			m_minimumValuesColumn = (GridViewColumn)GetTemplateChild(PART_MinimumValuesColumn);
			//
			// Hook event handlers on modal column listviews.

			if (MaximumValuesListView != null)
			{
				MaximumValuesListView.PreviewMouseWheel += MaximumValuesListView_PreviewMouseWheel;
				MaximumValuesListView.PreviewMouseDown += MaximumValuesListView_PreviewMouseDown;
			}
            m_maximumValuesColumn = (GridViewColumn)GetTemplateChild(PART_MaximumValuesColumn);

            if (AverageValuesListView != null)
			{
				AverageValuesListView.PreviewMouseWheel += AverageValuesListView_PreviewMouseWheel;
				AverageValuesListView.PreviewMouseDown += AverageValuesListView_PreviewMouseDown;
			}
            m_averageValuesColumn = (GridViewColumn)GetTemplateChild(PART_AverageValuesColumn);

            if (MeanValuesListView != null)
			{
				MeanValuesListView.PreviewMouseWheel += MeanValuesListView_PreviewMouseWheel;
				MeanValuesListView.PreviewMouseDown += MeanValuesListView_PreviewMouseDown;
			}
            m_meanValuesColumn = (GridViewColumn)GetTemplateChild(PART_MeanValuesColumn);

            if (TotalValuesListView != null)
			{
				TotalValuesListView.PreviewMouseWheel += TotalValuesListView_PreviewMouseWheel;
				TotalValuesListView.PreviewMouseDown += TotalValuesListView_PreviewMouseDown;
			}
            m_totalValuesColumn = (GridViewColumn)GetTemplateChild(PART_TotalValuesColumn);
            OnRegionsHeaderStyleChanged(RegionsHeaderStyle);

			m_grid = (GridView)this.GetTemplateChild(PART_GridView);
			//
			// Search through parents until we find the DataSelectionsMetricsHorizontalControl. 

			DependencyObject parent = this;

			// Walks up the visual tree; if no DataSelectionsMetricsHorizontalControl is an
			// ancestor, parent ends as null and the parent field stays null.
			while (parent != null && !(parent is DataSelectionsMetricsHorizontalControl))
			{
				parent = VisualTreeHelper.GetParent(parent);
			}

			m_parentDataSelectionsMetricsControl = (DataSelectionsMetricsHorizontalControl)parent;

			//
			// If the giid has been created set the full list of column names and
			// set the column width and tell derived class to create columns.

			if (ValuesListView != null && m_grid != null)
			{
				//
				// Internally, we use the empty column(s) in the xaml to reserve screen space.
				// This is necessary because the xaml needs something to bind to the SizeChanged event.

				m_keepColumns = m_grid.Columns.Count;

				//
				// Notify the toolbox to create the columns.

				SetDirty(DirtyFlags.ColumnsOrRows);
			}
		}

		#endregion Overrides

		#region Private/Internal Members

		/// <summary>
		/// When the header grid's size changes (that is the header resource dictionary changes the size of the 
		/// header and that affects the whole grid as well), the whole table must be resized.
		/// </summary>
		private void HeaderGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // DesiredSize is used rather than the new actual size; the minimum width only changes
            // when that value differs, which avoids rebuilding columns on every resize.
            double newWidth = HeaderGrid.DesiredSize.Width + s_headerOffset;

            if (newWidth != MinimumColumnWidth)
            {
                MinimumColumnWidth = newWidth;

                // A height-only change updates MinimumColumnWidth but does not rebuild the
                // columns.
                if (e.WidthChanged && ValuesListView != null)
                {
                    SetDirty(DirtyFlags.ColumnsOrRows);
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="ValuesListView.PreviewMouseWheel"/> event.
        /// </summary>
        private void ValuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            HandlePreviewMouseWheel(sender, e);
        }

        /// <summary>
        /// Handles the <see cref="ValuesListView.PreviewMouseDown"/> event.
        /// </summary>
        private void ValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        /// <summary>
        /// Handles the <see cref="MinimumValuesListView.PreviewMouseWheel"/> event.
        /// </summary>
        private void MinimumValuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            HandlePreviewMouseWheel(sender, e);
        }

        /// <summary>
        /// Handles the <see cref="MinimumValuesListView.PreviewMouseDown"/> event.
        /// </summary>
        private void MinimumValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        /// <summary>
        /// Handles the <see cref="MaximumValuesListView.PreviewMouseWheel"/> event.
        /// </summary>
        private void MaximumValuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            HandlePreviewMouseWheel(sender, e);
        }

        /// <summary>
        /// Handles the <see cref="MaximumValuesListView.PreviewMouseDown"/> event.
        /// </summary>
        private void MaximumValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        /// <summary>
        /// Handles the <see cref="AverageValuesListView.PreviewMouseWheel"/> event.
        /// </summary>
        private void AverageValuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            HandlePreviewMouseWheel(sender, e);
        }

        /// <summary>
        /// Handles the <see cref="AverageValuesListView.PreviewMouseDown"/> event.
        /// </summary>
        private void AverageValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        /// <summary>
        /// Handles the <see cref="MeanValuesListView.PreviewMouseWheel"/> event.
        /// </summary>
        private void MeanValuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            HandlePreviewMouseWheel(sender, e);
        }

        /// <summary>
        /// Handles the <see cref="MeanValuesListView.PreviewMouseDown"/> event.
        /// </summary>
        private void MeanValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        /// <summary>
        /// Handles the <see cref="TotalValuesListView.PreviewMouseWheel"/> event.
        /// </summary>
        private void TotalValuesListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            HandlePreviewMouseWheel(sender, e);
        }

        /// <summary>
        /// Handles the <see cref="TotalValuesListView.PreviewMouseDown"/> event.
        /// </summary>
        private void TotalValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        /// <summary>
        /// Handles the <see cref="ListView.PreviewMouseWheel"/> for all model value lists.
        /// </summary>
        private void HandlePreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			//
			// Important: if the event is handled, do not continue the handling.
			// Otherwise this event loops between ListViews and results in stackoverflow.

			if (!e.Handled)
			{
                if (VerticalScrollBar != null)
                {
                    // The original event is marked handled so the list does not scroll itself; the
                    // scroll bar then drives every list through its ValueChanged handler.
                    e.Handled = true;

                    // A new args object is needed because routed event args cannot be raised again
                    // once routed; the sender is kept as Source.
                    RoutedEventArgs newMouseWheelEvent = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                    {
                        RoutedEvent = PreviewMouseWheelEvent,
                        Source = sender
                    };

                    VerticalScrollBar.RaiseEvent(newMouseWheelEvent);
                }
			}
		}

		/// <summary>
		/// Handles the <see cref="ListView.PreviewMouseDown"/> for all model value lists.
		/// </summary>
		static void HandlePreviewMouseDown(MouseButtonEventArgs e)
		{
			// Remove selection on preview mouse down by eating up the event.

			if (e.LeftButton == MouseButtonState.Pressed)
			{
				e.Handled = true;
			}
		}

        /// <summary>
        /// Event handler trigered when verticle scroll bar of size-to-content values changes.
        /// </summary>
        private void VerticalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // Both Scroll and ValueChanged apply the offset; setting the same offset twice leaves
            // the lists unchanged.
            SetScrollViewersVerticalOffset(VerticalScrollBar.Value);
        }

        private void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetScrollViewersVerticalOffset(VerticalScrollBar.Value);
        }

        /// <summary>
        /// Applies one offset to every list so that all columns keep the same rows aligned; missing
        /// scroll viewers are skipped.
        /// </summary>
        private void SetScrollViewersVerticalOffset(double offset)
        {
            ValuesListScrollViewer?.ScrollToVerticalOffset(offset);
            MinimumValuesScrollViewer?.ScrollToVerticalOffset(offset);
            MaximumValuesScrollViewer?.ScrollToVerticalOffset(offset);
            AverageValuesScrollViewer?.ScrollToVerticalOffset(offset);
            MeanValuesScrollViewer?.ScrollToVerticalOffset(offset);
            TotalValuesScrollViewer?.ScrollToVerticalOffset(offset);
        }

        /// <summary>
        /// Adds or removes grid columns as needed.
        /// </summary>
        protected override void UpdateColumnsOrRows()
        {
            if (ValuesListView != null && m_grid != null)
            {
                //
                // Remove all columns appended after the keep count.

                if (m_keepColumns > 0)
                {
                    while (m_grid.Columns.Count > m_keepColumns)
                    {
                        // Removes from the end so the template columns at the front remain.
                        m_grid.Columns.Remove(m_grid.Columns.Last());
                    }
                }
                else
                {
                    m_grid.Columns.Clear();
                }

                //
                // If columns names were set, add single cell template to each column.

                if (DataSelectionItem?.TimeRegions != null)
                {
                    double minimumWidth = MinimumColumnWidth;

                    // Every region column shares one header template, chosen by whether the
                    // selection has regions.
                    var headerTemplate = DataSelectionItem.HaveRegions ? RegionsHeaderTemplate : NoRegionsHeaderTemplate;
                    var headerStyle = RegionsHeaderStyle;

                    int index = 0;

                    // The index is the position in TimeRegionNames and selects the matching entry
                    // of each row's Values list through the converters.
                    foreach (var name in TimeRegionNames)
                    {
                        var gridViewColumn = new BindableGridViewColumn(this)
                        {
                            Header = name,
                            HeaderTemplate = headerTemplate,
                            HeaderContainerStyle = headerStyle,
                            CellTemplate = CreateCellTemplate(index, minimumWidth)
                        };

                        m_grid.Columns.Add(gridViewColumn);

                        index++;
                    }
                }

                //  
                // Show or hide optional metric statistic columns.

                var metricTable = MetricTable;

                // When statistics are disabled or no metric table exists, all five statistic lists
                // are hidden; metricTable is only read when it is not null.
                var toggleStatistics = EnableStatistics && metricTable != null;

                // Workaround for Microsoft bug such that the row headers do not appear if you hide columns for all columns of a
                // ListView. The workaround leaves the columns visible but changes their width to zero; thereby making them invisible!
                // This workaround must appear prior to the Visibility change because changing the Visibility
                // removes all columns and the Widths must be changed before the removal takes place.

                MinimumValuesListView.SetIsVisible(toggleStatistics && metricTable.ShowMinimum, b => MinimumValuesVisible = b);
                MaximumValuesListView.SetIsVisible(toggleStatistics && metricTable.ShowMaximum, b => MaximumValuesVisible = b);
                AverageValuesListView.SetIsVisible(toggleStatistics && metricTable.ShowAverage, b => AverageValuesVisible = b);
                MeanValuesListView.SetIsVisible(toggleStatistics && metricTable.ShowMean, b => MeanValuesVisible = b);
                TotalValuesListView.SetIsVisible(toggleStatistics && metricTable.ShowTotal, b => TotalValuesVisible = b);
            }

            //
            // UpdateLayout required to prevent the display of a placeholder on the HeaderList.

            UpdateLayout();
        }

        /// <summary>
        /// Resizes the column widths in the GridView.
        /// </summary>
        protected override void UpdateColumnWidths()
        {
            if (m_grid != null)
            {
                foreach (var column in m_grid.Columns)
                {
                    // Template columns and added region columns are both resized.
                    column.Resize();
                }
            }

            //
            // The statistic columns are resized separately from the grid columns.

            m_minimumValuesColumn.Resize();
            m_maximumValuesColumn.Resize();
            m_averageValuesColumn.Resize();
            m_meanValuesColumn.Resize();
            m_totalValuesColumn.Resize();
        }

        protected override void ScrollDisplayToTimeRegion(int timeRegionIndex)
        {
            if (EnableAutoScrolling)
            {
                // m_grid is not checked for null here; with no parent control nothing scrolls.
                m_parentDataSelectionsMetricsControl?.ScrollToTimeRegion(this,m_grid.Columns,timeRegionIndex);
            }
        }

        /// <summary>
        /// Creates a datatemplate with the given width for the given index into the Values collection.
        /// </summary>
        private System.Windows.DataTemplate CreateCellTemplate(int index, double width)
        {
            //
            // Create a datatemplate for this column so that every value displayed is at the specified
            // width for this column.

            var textValueBinding = new System.Windows.Data.Binding(nameof(TimeRegionsMetricViewModel.Values))
            {
                Mode = BindingMode.OneWay,
                Converter = new IndexedValueConverter(index)
            };

            // Foreground comes from a colour converter on the same Values list; when it gives null
            // the trigger falls back to this control's Foreground.
            var textBackColorBinding = new System.Windows.Data.Binding(nameof(TimeRegionsMetricViewModel.Values))
            {
                Mode = BindingMode.OneWay,
                Converter = new IndexedColourConverter(index)
            };

            var textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));

            textBlockFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            textBlockFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            // Keeps 3 units of space on each side of right-aligned text, since the row presenter
            // removes cell margins.
            textBlockFactory.SetValue(MarginProperty, new Thickness(3.0, 0.0, 3.0, 0.0));
            textBlockFactory.SetBinding(TextBlock.TextProperty, textValueBinding);
           
            //
            // Set the times to the font color. 
            var textStyle = new Style(typeof(TextBlock));

            textStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, textBackColorBinding));

            var textTrigger = new DataTrigger { Binding = textBackColorBinding, Value = null };

            textTrigger.Setters.Add(new Setter(TextBlock.ForegroundProperty, new Binding(nameof(Foreground)) { Source = this }));

            textStyle.Triggers.Add(textTrigger);

            textBlockFactory.SetValue(FrameworkElement.StyleProperty, textStyle);

            var coloredBorderFactory = new FrameworkElementFactory(typeof(Border));

            coloredBorderFactory.SetValue(Border.BorderBrushProperty, new Binding(nameof(GridBrush)) { Source = this });
            coloredBorderFactory.SetValue(Border.BorderThicknessProperty, new Thickness(0.0, 0.0, 1.0, 1.0));
            // The width is fixed when the template is built; a change in MinimumColumnWidth only
            // reaches the cells after the columns are rebuilt.
            coloredBorderFactory.SetValue(FrameworkElement.MinWidthProperty, width);
            // Row height is bound to the parent control, so every column keeps the same row
            // height; with no parent the binding has no source.
            coloredBorderFactory.SetValue(FrameworkElement.HeightProperty, new Binding(nameof(DataSelectionsMetricsHorizontalControl.RowHeight)) { Source = m_parentDataSelectionsMetricsControl });

            coloredBorderFactory.AppendChild(textBlockFactory);

            //
            // The cell data template is just the Text in the Border.

            System.Windows.DataTemplate cellTemplate = new System.Windows.DataTemplate
            {
                VisualTree = coloredBorderFactory
            };

            return cellTemplate;
        }

        #endregion Private/Internal Members

        #region Fields

        private GridView m_grid;

		private GridViewColumn m_minimumValuesColumn;

		private GridViewColumn m_maximumValuesColumn;

		private GridViewColumn m_averageValuesColumn;

		private GridViewColumn m_meanValuesColumn;

		private GridViewColumn m_totalValuesColumn;

		private DataSelectionsMetricsHorizontalControl m_parentDataSelectionsMetricsControl;

        /// <summary>
        /// Count of columns from the template that are kept when region columns are rebuilt.
        /// </summary>
        private int m_keepColumns;

		#endregion Fields
	}
}
