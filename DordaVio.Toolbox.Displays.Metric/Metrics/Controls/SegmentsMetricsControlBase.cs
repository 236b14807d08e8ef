using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Metrics;
using DordaVio.Toolbox.Displays.ViewModels;
using DordaVio.Toolbox.Displays.Utility;
using Task = DordaVio.DataAnalysis.Task;

namespace DordaVio.Toolbox.Displays.Metrics.Controls
{
    /// <summary>
    /// Base class for metric display controls that segment metric data by lap segments.
    /// </summary>
    [TemplatePart(Name = PART_ListView, Type = typeof(ListView))]
    [TemplatePart(Name = PART_GridView, Type = typeof(GridView))]
    public abstract class SegmentsMetricsControlBase : MetricsControlBase
    {
        #region Fields

        /// <summary>
        /// The metrics to be displayed.
        /// </summary>
        public static readonly DependencyProperty ViewModelsProperty =
            DependencyProperty.Register("ViewModels", typeof(ObservableCollection<SegmentsMetricViewModel>), typeof(SegmentsMetricsControlBase), new FrameworkPropertyMetadata());

        /// <summary>
        /// Identifies the RegionsHeaderTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty RegionsHeaderTemplateProperty =
            DependencyProperty.Register("RegionsHeaderTemplate", typeof(DataTemplate), typeof(SegmentsMetricsControlBase), new FrameworkPropertyMetadata());

        /// <summary>
        /// The segments metric table.
        /// </summary>
        private SegmentsMetricTable m_metricTable;

        /// <summary>
        /// The task that this control is displaying metrics for.
        /// </summary>
        private Task m_task;

        /// <summary>
        /// Tracking items that need to be updated.
        /// </summary>
        private DirtyFlags m_dirty;

        /// <summary>
        /// Flags that updates are currently pending.
        /// </summary>
        private bool m_updatePending;

        /// <summary>
        /// The brushes to use when drawing data selection colors.
        /// </summary>
        private readonly ObservableCollection<Brush> m_dataSelectionBrushes = new ObservableCollection<Brush>();

        /// <summary>
        /// The current set of time regions.
        /// </summary>
        private IList<TimeRegion> m_timeRegions = new List<TimeRegion>();

        /// <summary>
        /// The current list of time region view model descriptions.
        /// </summary>
        private IList<TimeRegionDescriptorViewModel> m_timeRegionNames = new List<TimeRegionDescriptorViewModel>();

        /// <summary>
        /// Part PART_ListView is a template part used for <see cref="ValuesListView"/>.
        /// </summary>
        private const string PART_ListView = "PART_ListView";

        /// <summary>
        /// Part PART_GridView is a template part used for <see cref="ValuesGridView"/>.
        /// </summary>
        private const string PART_GridView = "PART_GridView";

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SegmentsMetricsControlBase"/> class.
        /// </summary>
        protected SegmentsMetricsControlBase()
        {
            // Each instance starts with its own collection. A shared default in the property
            // metadata would be used by every control.
            ViewModels = new ObservableCollection<SegmentsMetricViewModel>();
        }

        #endregion // Constructors

        #region Methods

        /// <summary>
        /// Updates the statistics.
        /// </summary>
        protected abstract void UpdateStatistics();

        /// <summary>
        /// Updates the column widths.
        /// </summary>
        protected abstract void UpdateColumnWidths();

        /// <summary>
        /// Updates the visibility of the statistics.
        /// </summary>
        protected abstract void UpdateStatisticsVisibility();

        /// <summary>
        /// Updates the columns and/or rows in the <see cref="ValuesListView"/>.
        /// </summary>
        protected abstract void UpdateColumnsOrRows();

        #endregion // Methods

        #region Properties

        /// <summary>
        /// Gets or sets the task that is associated with this control.
        /// </summary>
        protected override Task Task
        {
            get { return m_task; }
            set
            {
                if (value != m_task)
                {
                    // Handlers move from the old task to the new one, so only the current task can
                    // mark this control dirty.
                    if (m_task != null)
                    {
                        m_task.DataSelectionsChanged -= m_task_DataSelectionsChanged;
                        m_task.DatumChanged -= m_task_DatumChanged;
                        m_task.SortOrderChanged -= m_task_SortOrderChanged;
                    }

                    m_task = value;

                    if (m_task != null)
                    {
                        m_task.DataSelectionsChanged += m_task_DataSelectionsChanged;
                        m_task.DatumChanged += m_task_DatumChanged;
                        m_task.SortOrderChanged += m_task_SortOrderChanged;
                    }

                    // Colours, descriptors and the datum all come from the task, so all three are
                    // rebuilt on a change, including a change to null.
                    SetDirty(DirtyFlags.DataSelectionColors | DirtyFlags.Descriptors | DirtyFlags.Datum);
                }
            }
        }

        /// <summary>
        /// Gets the metrics to be displayed.
        /// </summary>
        public ObservableCollection<SegmentsMetricViewModel> ViewModels
        {
            get { return (ObservableCollection<SegmentsMetricViewModel>)GetValue(ViewModelsProperty); }
            set { SetValue(ViewModelsProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value associated with the header template for the region columns.
        /// </summary>
        public DataTemplate RegionsHeaderTemplate
        {
            get { return (DataTemplate)GetValue(RegionsHeaderTemplateProperty); }
            set { SetValue(RegionsHeaderTemplateProperty, value); }
        }

        /// <summary>
        /// Gets the current set of time regions.
        /// </summary>
        public IList<TimeRegion> TimeRegions
        {
            get { return m_timeRegions; }
            private set
            {
                // Null is rejected so that readers of TimeRegions can always enumerate it.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (m_timeRegions != value)
                {
                    m_timeRegions = value;
                    OnPropertyChanged("TimeRegions");
                }
            }
        }

        /// <summary>
        /// Gets the current list of time region view model descriptions.
        /// </summary>
        public IList<TimeRegionDescriptorViewModel> TimeRegionNames
        {
            get { return m_timeRegionNames; }
            private set
            {
                if (m_timeRegionNames != value)
                {
                    m_timeRegionNames = value;
                    OnPropertyChanged("TimeRegionNames");
                }
            }
        }

        /// <summary>
        /// Gets the ListView that displays the values.
        /// </summary>
        protected ListView ValuesListView { get; private set; }

        /// <summary>
        /// Gets the GridView that displays the values.
        /// </summary>
        protected GridView ValuesGridView { get; private set; }

        /// <summary>
        /// Gets the ScrollViewer associated with the values list view.
        /// </summary>
        protected ScrollViewer ValuesListScrollViewer { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the control is currently updating.
        /// </summary>
        protected bool IsUpdating { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this control is capable of updating.
        /// </summary>
        private bool CanUpdate
        {
            get { return IsControlLoaded && IsDisplayVisible && m_metricTable != null; }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate.
        /// In simplest terms, this means the method is called just before a UI element displays in an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Get a reference to the ListView.
            base.OnApplyTemplate();
            // Missing template parts are tolerated here. Columns are only flagged for building
            // once both the ListView and the GridView are found.
            ValuesListView = (ListView)GetTemplateChild(PART_ListView);
            if (ValuesListView != null)
            {
                ValuesListView.PreviewMouseDown += ValuesListView_PreviewMouseDown;
            }
            ValuesListScrollViewer = ValuesListView.GetScrollViewer();

            // Get a reference to the GridView.
            ValuesGridView = (GridView)GetTemplateChild(PART_GridView);

            // If we have both a ListView and a GridView it's time for an update pass.
            if (ValuesListView != null && ValuesGridView != null)
            {
                // ColumnsOrRows (bits 6,7,8) also refreshes statistics and widths for the new
                // template.
                SetDirty(DirtyFlags.ColumnsOrRows);
            }
        }

        /// <summary>
        /// This method is invoked when the RenderSize property changes.
        /// </summary>
        /// <param name="sizeInfo">Details of old and new size involved in the change.</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Only a height change marks widths dirty. A width-only change does not remeasure
            // columns.
            if (sizeInfo.HeightChanged)
            {
                SetDirty(DirtyFlags.Widths);
            }

            base.OnRenderSizeChanged(sizeInfo);
        }

        /// <summary>
        /// Invoked when the metric table changes.
        /// </summary>
        /// <param name="newValue">The new metric table.</param>
        protected override void OnMetricTableChanged(MetricTable newValue)
        {
            // Remove events and clean up.
            if (m_metricTable != null)
            {
                // The old table is unhooked and its view models disposed before the field changes,
                // so no handler from the old table outlives it.
                m_metricTable.CompareDatumChanged -= m_metricTable_CompareDatumChanged;
                CleanUpViewModels();
            }

            // The cast throws unless the table is a SegmentsMetricTable. A null table is allowed
            // and leaves CanUpdate false.
            m_metricTable = (SegmentsMetricTable)newValue;
            base.OnMetricTableChanged(newValue);

            // Subscribe to events and set flags for changes.
            if (m_metricTable != null)
            {
                m_metricTable.CompareDatumChanged += m_metricTable_CompareDatumChanged;
            }

            // A new table invalidates everything derived from it, but not the colours or the
            // datum, which come from the task.
            SetDirty(DirtyFlags.TimeRegions | DirtyFlags.Descriptors | DirtyFlags.ViewModels | DirtyFlags.StatisticsVisibility);
        }

        /// <summary>
        /// Invoked when the <see cref="MetricTable.Metrics"/> property changes.
        /// </summary>
        protected override void OnMetricsChanged()
        {
            SetDirty(DirtyFlags.Descriptors | DirtyFlags.ViewModels);
            base.OnMetricsChanged();
        }

        /// <summary>
        /// Invoked when the <see cref="MetricTable.ShowStats"/> property changes or when the <see cref="AppSettingsManager.ShowMetricStatistics"/>
        /// setting changes.
        /// </summary>
        protected override void OnStatsVisibilityChanged()
        {
            SetDirty(DirtyFlags.StatisticsVisibility);
            base.OnStatsVisibilityChanged();
        }

        /// <summary>
        /// Invoked when the <see cref="MetricTable.DataSelectionItems"/> property changes.
        /// </summary>
        protected override void OnDataSelectionsChanged()
        {
            SetDirty(DirtyFlags.TimeRegions | DirtyFlags.Descriptors | DirtyFlags.ViewModels);
            base.OnDataSelectionsChanged();
        }

        /// <summary>
        /// Subscribes to events associated with a <see cref="DataSelectionItem"/>.
        /// </summary>
        /// <param name="dataSelectionItem">The <see cref="DataSelectionItem"/> to subscribe events to.</param>
        protected override void SubscribeDataSelectionItem(DataSelectionItem dataSelectionItem)
        {
            dataSelectionItem.ColorChanged += dataSelectionItem_ColorChanged;
            dataSelectionItem.RegionsChanged += dataSelectionItem_RegionsChanged;
            base.SubscribeDataSelectionItem(dataSelectionItem);
        }

        /// <summary>
        /// Unsubscribes from events associated with a <see cref="DataSelectionItem"/>.
        /// </summary>
        /// <param name="dataSelectionItem">The <see cref="DataSelectionItem"/> to unsubscribe events from</param>
        protected override void UnsubscribeDataSelectionItem(DataSelectionItem dataSelectionItem)
        {
            dataSelectionItem.ColorChanged -= dataSelectionItem_ColorChanged;
            dataSelectionItem.RegionsChanged -= dataSelectionItem_RegionsChanged;
            base.UnsubscribeDataSelectionItem(dataSelectionItem);
        }

        /// <summary>
        /// Invoked when the <see cref="MetricsControlBase.MetricPropertyFactory"/> property changes.
        /// </summary>
        protected override void OnMetricPropertyFactoryChanged()
        {
            SetDirty(DirtyFlags.Descriptors | DirtyFlags.ViewModels);
            base.OnMetricPropertyFactoryChanged();
        }

        /// <summary>
        /// Invoked when an item's value in the <see cref="MetricPropertyFactory"/> changes.
        /// </summary>
        /// <param name="key">The key whose value has changed.</param>
        protected override void OnMetricPropertyFactoryPropertySetChanged(QuantifiedName key)
        {
            // Update the descriptor and view model.
            DirtyFlags flags = DirtyFlags.None;

            // A descriptor change can alter header text width, so it only needs Widths.
            if (UpdateDescriptor(key))
            {
                flags = DirtyFlags.Widths;
            }

            // A change to a view model's brushes needs the columns or rows rebuilt, and that mask
            // also covers Statistics and Widths.
            if (UpdateViewModel(key))
            {
                flags |= DirtyFlags.ColumnsOrRows;
            }

            // This avoids queuing a pass for a key that matched neither a descriptor nor a view
            // model.
            if (flags != DirtyFlags.None)
            {
                SetDirty(flags);
            }

            // Update the properties when done.
            base.OnMetricPropertyFactoryPropertySetChanged(key);
        }

        /// <summary>
        /// Invoked when the <see cref="MetricsControlBase.MetricPropertyFactory"/> property's Properties collection changes.
        /// </summary>
        protected override void OnMetricPropertyFactoryPropertyChanged()
        {
            SetDirty(DirtyFlags.Descriptors | DirtyFlags.ViewModels);
            base.OnMetricPropertyFactoryPropertyChanged();
        }

        /// <summary>
        /// Creates a <see cref="MetricDescriptorViewModel"/>.
        /// </summary>
        /// <param name="metric">The metric to create the view model for.</param>
        /// <param name="propertySet">The PropertySet to use for creation.</param>
        /// <returns>Returns the new <see cref="MetricDescriptorViewModel"/>.</returns>
        protected override MetricDescriptorViewModel CreateDescriptor(QuantifiedName metric, PropertySet propertySet)
        {
            // Passes the shared brush collection, so recolouring or re-sorting selections reaches
            // existing descriptors without rebuilding them.
            return new MetricDescriptorViewModel(metric.Name, m_dataSelectionBrushes)
            {
                DisplayName = propertySet.GetDisplayName(metric),
                MetricBrush = propertySet.GetBrush()
            };
        }

        /// <summary>
        /// Updates the control with the current metric data.
        /// </summary>
        protected override void UpdateControl()
        {
            // Cleared before the work, so any SetDirty raised during this pass queues another pass
            // rather than being absorbed. When CanUpdate is false, the flags stay in m_dirty until
            // a later pass runs.
            m_updatePending = false;

            if (CanUpdate)
            {
                IsUpdating = true;

                // Work from a snapshot so that each step tests the flags as they stood when the
                // pass began. A step may clear bits shared with later flags, yet those later steps
                // still run. Bits set by SetDirty during the pass survive only if no later clear
                // in this pass covers them.
                DirtyFlags flags = m_dirty;
                if (flags.HasFlag(DirtyFlags.TimeRegions))
                {
                    // Regions come first because descriptors, view models and columns are all
                    // built against TimeRegions and TimeRegionNames.
                    UpdateTimeRegions();
                    m_dirty &= ~DirtyFlags.TimeRegions;
                }

                if (flags.HasFlag(DirtyFlags.DataSelectionColors))
                {
                    UpdateDataSelectionColors();
                    m_dirty &= ~DirtyFlags.DataSelectionColors;
                }

                if (flags.HasFlag(DirtyFlags.Descriptors))
                {
                    UpdateDescriptors();
                    m_dirty &= ~DirtyFlags.Descriptors;
                }

                if (flags.HasFlag(DirtyFlags.ViewModels))
                {
                    // View models are rebuilt before Datum, ColumnsOrRows and Statistics, since
                    // those steps read the ViewModels collection. ViewModels (bits 3,4,6,7,8 =
                    // 472) includes Datum's bit 16, so a rebuild always relinks the datum.
                    UpdateViewModels();
                    m_dirty &= ~DirtyFlags.ViewModels;
                }

                if (flags.HasFlag(DirtyFlags.Datum))
                {
                    // This must follow UpdateViewModels. Otherwise newly created view models would
                    // keep no datum link until the next Datum change.
                    UpdateDatum();
                    m_dirty &= ~DirtyFlags.Datum;
                }

                if (flags.HasFlag(DirtyFlags.StatisticsVisibility))
                {
                    // StatisticsVisibility (bits 5,7,8) implies Statistics and Widths but not
                    // ColumnsOrRows, because bit 6 is missing.
                    UpdateStatisticsVisibility();
                    m_dirty &= ~DirtyFlags.StatisticsVisibility;
                }

                if (flags.HasFlag(DirtyFlags.ColumnsOrRows))
                {
                    UpdateColumnsOrRows();
                    m_dirty &= ~DirtyFlags.ColumnsOrRows;
                }

                if (flags.HasFlag(DirtyFlags.Statistics))
                {
                    UpdateStatistics();
                    m_dirty &= ~DirtyFlags.Statistics;
                }

                if (flags.HasFlag(DirtyFlags.Widths))
                {
                    // Widths (bit 8) is part of every mask except DataSelectionColors and Datum,
                    // so it is measured last, after any column, row or statistic change.
                    UpdateColumnWidths();
                    m_dirty &= ~DirtyFlags.Widths;
                }

                IsUpdating = false;
            }
        }

        /// <summary>
        /// Sets the <see cref="DirtyFlags"/> enumeration.
        /// </summary>
        /// <param name="flag">The <see cref="DirtyFlags"/> to apply to the <see cref="m_dirty"/> field.</param>
        protected void SetDirty(DirtyFlags flag)
        {
            // Each flag is a mask that includes the bits of every later step it implies.
            // UpdateControl uses HasFlag, which needs all of a mask's bits, so setting TimeRegions
            // (bits 0,1,6,7,8 = 451) also runs DataSelectionColors, ColumnsOrRows, Statistics and
            // Widths. It does not run Descriptors (bits 2,8), because bit 2 is not set.
            m_dirty |= flag;

            // Update in background.
            if (!m_updatePending && CanUpdate)
            {
                m_updatePending = true;
                // BeginInvoke defers the work to the dispatcher queue, so callers return at once
                // and run no layout work inline.
                Dispatcher.BeginInvoke(new Action(UpdateControl));
            }
        }

        /// <summary>
        /// Creates a text block style that uses the <see cref="MetricDescriptorViewModel.MetricBrush"/> as the foreground type, and <see cref="Control.Foreground"/>
        /// as a fallback if there isn't a metric brush set.
        /// </summary>
        /// <param name="metricBrushBinding">The binding to use as the metric brush.</param>
        /// <returns>Returns a <see cref="Style"/> that represents a <see cref="TextBlock"/>.</returns>
        protected Style CreateTextBlockStyle(Binding metricBrushBinding)
        {
            Style style = new Style(typeof(TextBlock));
            // The foreground follows the metric brush binding.
            style.Setters.Add(new Setter(TextBlock.ForegroundProperty, metricBrushBinding));
            // When that binding yields null, the trigger falls back to this control's Foreground.
            // That binding targets the control itself, so the fallback follows later Foreground
            // changes.
            DataTrigger trigger = new DataTrigger()
            {
                Binding = metricBrushBinding,
                Value = null,
            };
            trigger.Setters.Add(new Setter(TextBlock.ForegroundProperty, new Binding("Foreground") { Source = this }));
            style.Triggers.Add(trigger);
            return style;
        }

        /// <summary>
        /// Invoked when the compare datum has changed.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void m_metricTable_CompareDatumChanged(object sender, EventArgs e)
        {
            SetDirty(DirtyFlags.Datum);
        }

        /// <summary>
        /// Invoked when the user presses a mouse button over the <see cref="ListView"/>.
        /// </summary>
        /// <param name="sender">The originator of the event.</param>
        /// <param name="e">a <see cref="MouseButtonEventArgs"/> that contains the data for this event.</param>
        private void ValuesListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandlePreviewMouseDown(e);
        }

        /// <summary>
        /// Invoked when a <see cref="DataSelectionItem"/>'s Color has changed.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void dataSelectionItem_ColorChanged(object sender, EventArgs e)
        {
            SetDirty(DirtyFlags.DataSelectionColors);
        }

        /// <summary>
        /// Invoked when a <see cref="DataSelectionItem"/>'s time regions have changed.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void dataSelectionItem_RegionsChanged(object sender, EventArgs e)
        {
            // TimeRegions cascades into colours, columns, statistics and widths.
            SetDirty(DirtyFlags.TimeRegions);
        }

        /// <summary>
        /// Updates the time regions.
        /// </summary>
        private void UpdateTimeRegions()
        {
            // Get the data selection with the most region and out the user created region names.
            List<TimeRegion> regions = new List<TimeRegion>();
            List<TimeRegionDescriptorViewModel> regionNames = new List<TimeRegionDescriptorViewModel>();

            if (m_metricTable != null)
            {
                // Find the one with the most regions so we can get the descriptors associated.
                DataSelectionItem foundItem = null;
                foreach (DataSelectionItem item in m_metricTable.DataSelectionItems)
                {
                    // This keeps the item with the most regions. On a tie the earliest item wins,
                    // because only a strictly greater count replaces it. For counts 3, 5, 5 the
                    // second item is chosen.
                    if (foundItem == null || item.TimeRegions.Length > foundItem.TimeRegions.Count())
                    {
                        foundItem = item;
                    }
                }

                // If found item is null then the collection is empty, therefore no time regions.
                if (foundItem != null)
                {
                    // Every column takes its regions and names from this one item. Items with
                    // fewer regions are laid against its region list.
                    regions.AddRange(foundItem.TimeRegions);
                    string[,] descriptors = foundItem.RegionNames;
                    // One name per row of the two-dimensional array. Only column 0 is read, so a
                    // 4x2 array gives 4 names.
                    int count = descriptors.GetLength(0);
                    for (int i = 0; i < count; i++)
                    {
                        regionNames.Add(new TimeRegionDescriptorViewModel(descriptors[i, 0]));
                    }
                }
            }

            // Both lists are replaced, never changed in place, so bindings see a new instance and
            // a property-changed notification. An empty table gives empty lists, not null.
            TimeRegions = regions;
            TimeRegionNames = regionNames;
        }

        /// <summary>
        /// Updates the colors used when drawing data selections.
        /// </summary>
        private void UpdateDataSelectionColors()
        {
            // The collection is cleared and refilled in place, never replaced, because every
            // descriptor made in CreateDescriptor holds this same instance.
            m_dataSelectionBrushes.Clear();
            DataSelections selections = m_task?.DataSelections;
            if (selections != null)
            {
                // With no task or no selections the brushes stay empty.
                int length = selections.Count;
                ReadOnlyCollection<int> sortOrder = m_task.SortOrder;
                // Need to add in sort order, which changes the z index for each brush.
                for (int i = 0; i < length; i++)
                {
                    // Brushes follow the task's sort order, not selection order. With SortOrder
                    // [2,0,1] the first brush is selection 2's colour, which sets the drawing z
                    // order. SortOrder needs at least Count entries.
                    m_dataSelectionBrushes.Add(selections[sortOrder[i]].Color.ToBrush());
                }
            }
        }

        /// <summary>
        /// Invoked when the task's <see cref="Task.DataSelections"/> property has changed.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void m_task_DataSelectionsChanged(object sender, EventArgs e)
        {
            // A change of selections can move the datum and alter the descriptors, so both are
            // marked dirty.
            SetDirty(DirtyFlags.Descriptors | DirtyFlags.Datum);
        }

        /// <summary>
        /// Invoked when the task data's <see cref="Task.Datum"/> property has changed.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void m_task_DatumChanged(object sender, EventArgs e)
        {
            SetDirty(DirtyFlags.Datum);
        }

        /// <summary>
        /// Invoked when the task data's <see cref="Task.SortOrder"/> property has changed.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void m_task_SortOrderChanged(object sender, EventArgs e)
        {
            // A sort change only reorders brushes. Descriptors see it through the shared
            // collection.
            SetDirty(DirtyFlags.DataSelectionColors);
        }

        /// <summary>
        /// Updates the datum.
        /// </summary>
        private void UpdateDatum()
        {
            // Null when there is no task or no selections. DatumIndex has to be a valid index into
            // DataSelections whenever they exist.
            DataSelection datumDataSelection = m_task?.DataSelections?[m_task.DatumIndex];
            // Comparison is on only when a datum exists and the table asks to compare against it.
            // Otherwise every view model gets null below, which clears any earlier link.
            bool hasDatum = datumDataSelection != null && m_metricTable?.CompareDatum == true;
            foreach (SegmentsMetricViewModel segmentViewModel in ViewModels)
            {
                TimeRegionsMetricViewModel datumViewModel = null;
                if (hasDatum)
                {
                    // This finds the datum's own row within this metric. It stays null if the
                    // datum run is not among the displayed items.
                    datumViewModel = segmentViewModel.MetricViewModels.FirstOrDefault(svm => svm.DataSelectionItem?.DataSelection == datumDataSelection);
                }

                foreach (TimeRegionsMetricViewModel metricViewModel in segmentViewModel.MetricViewModels)
                {
                    // Every row of the metric points at the same datum row, including the datum
                    // row itself.
                    metricViewModel.DatumTimeRegionsMetricViewModel = datumViewModel;
                }
            }
        }

        /// <summary>
        /// Updates a <see cref="SegmentsMetricViewModel"/> based on a specific key.
        /// </summary>
        /// <param name="key">The key whose value needs updating.</param>
        /// <returns>Returns a flag indicating whether view model was updated.</returns>
        private bool UpdateViewModel(QuantifiedName key)
        {
            bool changed = false;

            // Find the value in the view model.
            SegmentsMetricViewModel viewModel = ViewModels.FirstOrDefault(v => v.QuantifiedName == key);
            if (viewModel != null)
            {
                // The key already matched a displayed view model, so its property set is read
                // directly from the factory.
                PropertySet propertySet = MetricPropertyFactory[key];

                // Update the brushes.
                Brush minBrush = propertySet.GetMinBrush();
                Brush maxBrush = propertySet.GetMaxBrush();
                viewModel.UpdateBrushes(minBrush, maxBrush);
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Updates the value controls.
        /// </summary>
        private void UpdateViewModels()
        {
            // ToList makes the filtered selections enumerate once and stay fixed while view models
            // are built. Items without a DataSelection are left out.
            IEnumerable<DataSelectionItem> selections = m_metricTable?.DataSelectionItems.Where(d => d.DataSelection != null).ToList();
            PropertyFactory<QuantifiedName> propertyFactory = MetricPropertyFactory;
            // With no usable selections or no property factory, all view models are disposed and
            // the table shows nothing.
            if (selections != null && selections.Any() && propertyFactory != null)
            {
                // Remove controls as necessary.
                ObservableCollection<SegmentsMetricViewModel> views = ViewModels;
                // These are metrics no longer displayed. They are unhooked and disposed here,
                // because the rebuild below only reuses names still in DisplayedNames.
                foreach (SegmentsMetricViewModel vmToRemove in views
                    .Where(vm => !m_metricTable.DisplayedNames.Contains(vm.QuantifiedName))
                    .ToList()) // To list to avoid enumeration error.
                {
                    // Remove it and any controls.
                    views.Remove(vmToRemove);
                    vmToRemove.ValuesChanged -= segmentViewModel_ValuesChanged;
                    vmToRemove.Dispose();
                }

                // Get existing views.
                List<SegmentsMetricViewModel> existingViewModels = views.ToList();

                // Rebuild.
                views.Clear();
                foreach (QuantifiedName metric in m_metricTable.DisplayedNames)
                {
                    // Get property set.
                    PropertySet properties = propertyFactory[metric];

                    // Get min and max brushes. Null is OK if min and max desired states are null.
                    Brush minBrush = properties.GetMinBrush();
                    Brush maxBrush = properties.GetMaxBrush();

                    // Get existing view model or create new.
                    SegmentsMetricViewModel viewModel = existingViewModels.SingleOrDefault(vm => vm.QuantifiedName == metric);
                    if (viewModel != null)
                    {
                        // Update it.
                        viewModel.UpdateViewModels(selections, minBrush, maxBrush);
                    }
                    else
                    {
                        // Create a a new one.
                        viewModel = new SegmentsMetricViewModel(metric, selections, minBrush, maxBrush);
                        // Only new view models are hooked. Reused ones already carry this handler,
                        // and hooking them again would raise Statistics twice.
                        viewModel.ValuesChanged += segmentViewModel_ValuesChanged;
                    }

                    // Add it.
                    views.Add(viewModel);
                }
            }
            else
            {
                CleanUpViewModels();
            }
        }

        /// <summary>
        /// Cleans up the view models and removes them.
        /// </summary>
        private void CleanUpViewModels()
        {
            ObservableCollection<SegmentsMetricViewModel> viewModels = ViewModels;
            // Each view model is unhooked before disposal, so a disposed model can no longer mark
            // statistics dirty.
            foreach (SegmentsMetricViewModel vm in viewModels)
            {
                vm.ValuesChanged -= segmentViewModel_ValuesChanged;
                vm.Dispose();
            }
            viewModels.Clear();
        }

        /// <summary>
        /// Invoked when the values of a segment have changed.
        /// </summary>
        /// <param name="sender">The operator that sent the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance with the event data.</param>
        private void segmentViewModel_ValuesChanged(object sender, EventArgs e)
        {
            // Any value change only recomputes statistics, and through that mask (bits 7,8) the
            // column widths too.
            SetDirty(DirtyFlags.Statistics);
        }

        #endregion // Methods

        #region DirtyFlags enumeration

        /// <summary>
        /// Flags indicating items that need to be updated.
        /// </summary>
        [Flags]
        protected enum DirtyFlags
        {
            /// <summary>
            /// Update nothing.
            /// </summary>
            None = 0,

            /// <summary>
            /// Update the regions that the data selections are regions in.
            /// </summary>
            TimeRegions = 1 << 0 | 1 << 1 | 1 << 6 | 1 << 7 | 1 << 8,

            /// <summary>
            /// Update the data selection colors.
            /// </summary>
            DataSelectionColors = 1 << 1,

            /// <summary>
            /// Update the metric descriptors.
            /// </summary>
            Descriptors = 1 << 2 | 1 << 8,

            /// <summary>
            /// Update the segment metric view models as well as the time region view models.
            /// </summary>
            ViewModels = 1 << 3 | 1 << 4 | 1 << 6 | 1 << 7 | 1 << 8,

            /// <summary>
            /// Update the data selection current value.
            /// </summary>
            Datum = 1 << 4,

            /// <summary>
            /// Update the statistics visibility.
            /// </summary>
            StatisticsVisibility = 1 << 5 | 1 << 7 | 1 << 8,

            /// <summary>
            /// Update the columns in the ListView.
            /// </summary>
            ColumnsOrRows = 1 << 6 | 1 << 7 | 1 << 8,

            /// <summary>
            /// Update the statistics values.
            /// </summary>
            Statistics = 1 << 7 | 1 << 8,

            /// <summary>
            /// Update the column widths.
            /// </summary>
            Widths = 1 << 8,
        }

        #endregion // DirtyFlags enumeration
    }
}
