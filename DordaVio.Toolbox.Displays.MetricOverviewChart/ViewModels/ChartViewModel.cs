/*
 * Keeps the chart's metric series in step with a set of data selections, a list of metric names
 * and the settings of the hosting chart control. HookupDataSelections brings DataSelections into
 * line with the task's data selections and its sort order. The CollectionChanged handler then
 * creates or removes one MetricViewModel per metric name for each data selection, picks a selected
 * metric and rebuilds the x-axis series. MetricViewModels is the layout that the chart binds to:
 * in flat mode, one inner collection holds every series; in tiled mode, there is one inner
 * collection per metric name. UpdateMetrics and UpdateMetricOrder keep MetricNames, that layout
 * and each data selection's Metrics list in the same order. Dispose detaches from the control and
 * disposes every hooked-up data selection view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Qualefen.UI;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.MetricOverviewChart.Controls;
using DordaVio.Toolbox.Metrics;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.ViewModels
{

    // ========================================================================
    //  IMPORTANT NON-TILED CHART NOTES
    // ========================================================================
    //  The original non-tiled chart worked on a premise to always 'reset' the
    //  entire DataSelections collection with the updated source data because the
    //  metrics available (and order prescribed) were the same for each data
    //  selection. With the update to make the order modifiable, we have had to
    //  add the DataSelectionViewModel logic and updates.
    //
    //  When the sort order is modified, the DataSelectionViewModel sorting logic
    //  automatically updates the underlying Metrics collection. However, this
    //  also affects the 'Chart.MetricViewModels' collection (which is Mirrored
    //  appropriately in the chart control). What this means is that we cannot
    //  just clear and re-populate the chart controls as was done before. So
    //  logic has been added to remove/add metrics from the charts accordingly.
    // ========================================================================
    public class ChartViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Constructors -----------------------------------------------------------------------------------------

        /// <summary>
        /// Subscribes to the control and to both collections before anything is added, so that even
        /// the first data selection added runs through DataSelections_CollectionChanged and gets
        /// its metric view models.
        /// </summary>
        internal ChartViewModel(MetricOverviewChartControl control)
        {
            if (control == null) throw new ArgumentNullException(nameof(control));

            Control = control;
            Control.ShowGridChanged += Control_ShowGridChanged;
            Control.IncludeSlowLapsChanged += Control_IncludeSlowLapsChanged;

            // _isEmpty starts as true, so at this point ShowEmptyGrid simply follows
            // Control.ShowGrid.
            ShowEmptyGrid = Control.ShowGrid && IsEmpty;

            DataSelections.CollectionChanged += DataSelections_CollectionChanged;
            m_metricViewModels.CollectionChanged += MetricViewModels_CollectionChanged;

            CursorRegionViewModel = new CursorRegionViewModel(this);
            SelectMetric = new SimpleCommand<MetricViewModel>(OnSelectMetric);
        }
        #endregion Constructors

        #region Implementation ---------------------------------------------------------------------------------------

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// DataSelections is cleared while its handler is still attached: the resulting Reset
        /// removes and disposes every hooked-up data selection view model. Control is nulled last
        /// because that handler still reads it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DataSelections.Clear();
                DataSelections.CollectionChanged -= DataSelections_CollectionChanged;
                m_metricViewModels.CollectionChanged -= MetricViewModels_CollectionChanged;
                CursorRegionViewModel.Dispose();
                Control.ShowGridChanged -= Control_ShowGridChanged;
                Control.IncludeSlowLapsChanged -= Control_IncludeSlowLapsChanged;
                Control = null;
            }
        }

        /// <summary>
        /// Set to null by Dispose, so members that dereference it must not run after disposal.
        /// </summary>
        public MetricOverviewChartControl Control { get; private set; }

        /// <summary>
        /// Indicates whether or not there is any data to display.
        /// </summary>
        public bool IsEmpty
        {
            get { return _isEmpty; }
            private set
            {
                if (value != _isEmpty)
                {
                    _isEmpty = value;
                    OnPropertyChanged(s_isEmptyPropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Indicates whether or not an empty grid should be displayed when there
        /// is no data to display.
        /// </summary>
        public bool ShowEmptyGrid
        {
            get { return _showEmptyGrid; }
            private set
            {
                if (value != _showEmptyGrid)
                {
                    _showEmptyGrid = value;
                    OnPropertyChanged(s_showEmptyGridPropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets the command which can be used to select the metric passed in.
        /// </summary>
        public System.Windows.Input.ICommand SelectMetric { get; }

        /// <summary>
        /// Gets the currently selected metric view model.
        /// </summary>
        public MetricViewModel SelectedMetric
        {
            get { return _selectedMetric; }
            // Deselects the previous metric, selects the new one and makes its data selection the
            // task's active one. It then refreshes the y-axes, notifies listeners and pushes the
            // series data context to the control. Assigning null clears the selection and leaves
            // Control.Active null.
            set
            {
                if (value != _selectedMetric)
                {
                    if (_selectedMetric != null)
                        _selectedMetric.IsSelected = false;
                    _selectedMetric = value;
                    DataSelection selectedMetricDataSelection = null;
                    if (_selectedMetric != null)
                    {
                        _selectedMetric.IsSelected = true;
                        selectedMetricDataSelection = _selectedMetric.DataSelectionViewModel.DataSelection;
                        // This must come before UpdateYAxesVisibility, which in tiled mode shows
                        // only the axes of the task's active data selection.
                        selectedMetricDataSelection.Task.ActiveDataSelection = selectedMetricDataSelection;
                    }

                    UpdateYAxesVisibility();
                    OnPropertyChanged(s_selectedMetricPropertyChangedEventArgs);
                    SetSelectedSeriesDataContext(selectedMetricDataSelection);
                    // While the control has no names, Active stays null even if a metric is
                    // selected.
                    Control.Active = Control.Names.Any() ? SelectedMetric?.QuantifiedName : null;
                }
            }
        }

        /// <summary>
        /// Layout bound by the chart. In flat mode everything sits in the first inner collection.
        /// In tiled mode each inner collection groups the view models that share the QuantifiedName
        /// of its first item.
        /// </summary>
        public ObservableCollection<ObservableCollection<MetricViewModel>> MetricViewModels
        {
            get { return m_metricViewModels; }
        }

        /// <summary>
        /// Starts with one empty inner collection, so flat-mode adds can go straight into First()
        /// and IsEmpty can read the first collection.
        /// </summary>
        private ObservableCollection<ObservableCollection<MetricViewModel>> m_metricViewModels = new ObservableCollection<ObservableCollection<MetricViewModel>>
        {
            new ObservableCollection<MetricViewModel>()
        };

        /// <summary>
        /// One placeholder entry per distinct time region, built by UpdateXAxis and replaced as a
        /// whole so that bindings see a property change.
        /// </summary>
        public ObservableCollection<MetricValueViewModel> OrderedChartSeries
        {
            get { return _orderedChartSeries; }
            private set
            {
                if (value != _orderedChartSeries)
                {
                    _orderedChartSeries = value;
                    OnPropertyChanged(s_orderedChartSeriesPropertyChangedEventArgs);
                }
            }
        }

        private ObservableCollection<MetricValueViewModel> _orderedChartSeries = new ObservableCollection<MetricValueViewModel>();

        public CursorRegionViewModel CursorRegionViewModel { get; }

        public bool IsTiled
        {
            get { return _isTiled; }
            // Switching mode rebuilds the layout by re-adding every existing metric view model
            // under the new rule, then recomputes the axes and the selected-series context.
            set
            {
                if (value != _isTiled)
                {
                    _isTiled = value;
                    UpdateMetricViewModelsStructure();
                    UpdateYAxesVisibility();
                    if (SelectedMetric != null)
                        SetSelectedSeriesDataContext(SelectedMetric.DataSelectionViewModel.DataSelection);
                }
            }
        }

        /// <summary>
        /// True when at least one data selection is real-time; false when there are none.
        /// </summary>
        public void UpdateIsRealTime()
        {
            Control.IsRealTime = DataSelections.Any(ds => ds.IsRealTime);
        }

        /// <summary>
        /// Updates the axis using the displayed data selections.
        /// </summary>
        public void UpdateXAxis()
        {
            // Collects the time regions of all data selections, keeps one per identifier and sorts
            // them. For example, regions {1,2} and {2,3} give 1, 2, 3, which become series entries
            // with indices 0, 1 and 2. Labels are shown only if every region has an identifier.
            if (DataSelections.Any())
            {
                var regions = DataSelections
                    .SelectMany(ds => ds.TimeRegions)
                    .Distinct(TimeRegionIdentifierComparer.Instance)
                    .OrderBy(tr => tr.Identifier)
                    .ToList();

                XAxis.DisplayLabels = regions.All(tr => tr.HasIdentifier);

                var series = new ObservableCollection<MetricValueViewModel>();
                int index = 0;
                foreach (TimeRegion timeRegion in regions)
                {
                    series.Add(new MetricValueViewModel(null, timeRegion.Identifier, index) { Value = 10 });
                    index++;
                }

                OrderedChartSeries = series;
            }
            else
            {
                // With no data selections the existing collection is emptied in place, so no
                // OrderedChartSeries property change is raised.
                OrderedChartSeries.Clear();
            }
        }

        public void RefreshValueIndices()
        {
            foreach (DataSelectionViewModel dataSelection in DataSelections)
                dataSelection.RefreshValueIndices();
        }

        public void RefreshMetricProperties(QuantifiedName quantifiedName)
        {
            foreach (DataSelectionViewModel dataSelection in DataSelections)
                dataSelection.RefreshMetricProperties(quantifiedName);
        }

        /// <summary>
        /// Walks the new order, moving each name to destinationIndex in MetricNames, in the layout
        /// and in every data selection's Metrics. Every name passed in must already be in
        /// MetricNames, and each data selection must hold exactly one view model for it.
        /// </summary>
        public void UpdateMetricOrder(IList<QuantifiedName> metrics)
        {
            int destinationIndex = 0;
            foreach (QuantifiedName quantifiedName in metrics)
            {
                int currentIndex = MetricNames.IndexOf(quantifiedName);
                MetricNames.Move(currentIndex, destinationIndex);

                if (IsTiled)
                {
                    // Single expects exactly one tile whose first view model has this name, so
                    // every tile must be non-empty here.
                    var seriesViewModels = m_metricViewModels.Single(c => c[0].QuantifiedName.Equals(quantifiedName));
                    currentIndex = m_metricViewModels.IndexOf(seriesViewModels);
                    m_metricViewModels.Move(currentIndex, destinationIndex);
                }
                else
                {
                    var seriesViewModels = m_metricViewModels[0];
                    int dataSelectionCount = DataSelections.Count;

                    // In flat mode the layout is grouped by metric, with one entry per data
                    // selection, so group k starts at k times the data selection count. For
                    // example, with 3 selections, destination 1 starts at index 3.
                    int destinationSeriesIndex = destinationIndex * dataSelectionCount;

                    currentIndex = seriesViewModels.IndexOf(seriesViewModels.First(vm => vm.QuantifiedName.Equals(quantifiedName)));

                    // Move from the old (current) index to the new destination index
                    // for each data selection, stepping the destination position each
                    // time. When we move an element, elements that were after it move
                    // one to the right - see the following as an example of the
                    // forward step movements:
                    //
                    // A, B, C, D, E, F, G, H, I, J, K, L, M
                    // ^  !               *                  <- Elements A, E, I (current = 0)
                    //
                    // A, E, B, C, D, F, G, H, I, J, K, L, M
                    //    ^  !               *               <- Elements E, I, B (current = 1)
                    //
                    // A, E, I, B, C, D, F, G, H, J, K, L, M
                    //       ^  !               *            <- Next step ...
                    //
                    // A, E, I, B, C, F, G, H, J, K, L, D, M
                    //          ^  !               *
                    //
                    // A, E, I, B, C, G, H, J, K, L, D, F, M
                    //             ^  !               *
                    //
                    // A, E, I, B, C, H, J, K, L, D, F, G, M
                    //                ^  !               *
                    //
                    // A, E, I, B, C, J, K, L, D, F, G, H, M
                    //                   ^  !               *

                    for (int step = 0; step < dataSelectionCount; step++)
                    {
                        seriesViewModels.Move(currentIndex, destinationSeriesIndex);
                        currentIndex++;
                        destinationSeriesIndex++;
                    }
                }

                // Update indices in the data selection metric lists.
                foreach (DataSelectionViewModel dataSelectionViewModel in DataSelections)
                {
                    ObservableCollection<MetricViewModel> dataSelectionMetricViewModels = dataSelectionViewModel.Metrics;
                    // Single throws if a data selection lacks this metric or holds it twice.
                    MetricViewModel metricViewModel = dataSelectionMetricViewModels.Single(vm => vm.QuantifiedName.Equals(quantifiedName));
                    currentIndex = dataSelectionMetricViewModels.IndexOf(metricViewModel);
                    dataSelectionMetricViewModels.Move(currentIndex, destinationIndex);
                }

                destinationIndex++;
            }
        }

        /// <summary>
        /// Applies a new metric list. It removes view models for names that were dropped, then for
        /// each requested name either moves the existing view model to its position or creates,
        /// inserts and lays out a new one. MetricNames is rebuilt in the requested order, and a
        /// selection is chosen afterwards.
        /// </summary>
        public void UpdateMetrics(IList<QuantifiedName> metrics)
        {
            // Set the metrics on each data selection - which will fire events to update the metric models for each one.
            foreach (DataSelectionViewModel dataSelectionViewModel in DataSelections)
                dataSelectionViewModel.SetMetrics(metrics);

            List<QuantifiedName> currentMetricNames = MetricNames.ToList();
            MetricNames.Clear();

            MetricViewModel newSelectedMetric = null;
            // The old position is remembered for the fallback below. For example, names [A,B,C]
            // with C selected give index 2; if the new list is [A,B], the index is clamped to 1
            // and B is chosen.
            int selectedMetricIndex = SelectedMetric != null ? currentMetricNames.IndexOf(SelectedMetric.QuantifiedName) : 0;

            foreach (QuantifiedName quantifiedName in currentMetricNames.Except(metrics))
            {
                foreach (DataSelectionViewModel dataSelectionViewModel in DataSelections)
                {
                    // Removal matches on Name only, while the lookup further down compares the
                    // full QuantifiedName.
                    MetricViewModel metricViewModel = dataSelectionViewModel.Metrics.Where(m => m.QuantifiedName.Name.Equals(quantifiedName.Name)).FirstOrDefault();
                    if (metricViewModel != null)
                    {
                        dataSelectionViewModel.Metrics.Remove(metricViewModel);
                        RemoveMetricViewModel(metricViewModel);
                    }
                }
            }

            int destinationIndex = 0;
            foreach (QuantifiedName quantifiedName in metrics)
            {
                if (newSelectedMetric == null)
                {
                    // Keeps the current selection if its name survives. However, a newly created
                    // view model later in the loop still replaces it.
                    if (quantifiedName == SelectedMetric?.QuantifiedName)
                    {
                        newSelectedMetric = SelectedMetric;
                    }
                }

                foreach (DataSelectionViewModel dataSelectionViewModel in DataSelections)
                {
                    MetricViewModel metricViewModel = dataSelectionViewModel.Metrics
                        .SingleOrDefault(m => m.QuantifiedName == quantifiedName);
                    if (metricViewModel != null)
                    {
                        var currentIndex = dataSelectionViewModel.Metrics.IndexOf(metricViewModel);
                        dataSelectionViewModel.Metrics.Move(currentIndex, destinationIndex);
                    }
                    else
                    {
                        metricViewModel = new MetricViewModel(quantifiedName, dataSelectionViewModel);
                        dataSelectionViewModel.Metrics.Insert(destinationIndex, metricViewModel);

                        AddMetricViewModel(metricViewModel);
                        // Each new view model overwrites the candidate, so after metrics are
                        // added, the last one created becomes the selection.
                        newSelectedMetric = metricViewModel;
                    }
                }

                MetricNames.Add(quantifiedName);
                destinationIndex++;
            }

            if (newSelectedMetric == null)
            {
                int metricCount = MetricNames.Count;
                if (selectedMetricIndex >= metricCount)
                    selectedMetricIndex = metricCount - 1;

                // The fallback looks only in the task's active data selection. If there is no task
                // source or no match, the selection ends up null.
                var dataSelectionViewModel = DataSelections
                    .Where(d => d.DataSelection == Control.TaskSource?.Task.ActiveDataSelection)
                    .FirstOrDefault();
                newSelectedMetric = dataSelectionViewModel?.Metrics
                    .Where(vm => vm.QuantifiedName.Equals(MetricNames[selectedMetricIndex]))
                    .FirstOrDefault();
            }
            SelectedMetric = newSelectedMetric;

            // Empty means the first inner collection has no items; a missing collection also
            // counts as empty.
            IsEmpty = !MetricViewModels?.FirstOrDefault()?.Any() ?? true;
            ShowEmptyGrid = Control.ShowGrid && IsEmpty;
            UpdateYAxesVisibility();
        }

        /// <summary>
        /// Steps through metrics column by column. Moving down goes to the same metric in the next
        /// data selection, and after the last selection goes to the next metric in the first one.
        /// Moving up reverses this. For example, with selections 1 and 2 and metrics [A,B], the
        /// order is A1, A2, B1, B2, and down from B2 wraps to A1.
        /// </summary>
        public void MoveSelectedMetric(bool moveUp)
        {
            if (SelectedMetric != null)
            {
                MetricViewModel moveToMetricViewModel = null;

                DataSelectionViewModel dataSelection = SelectedMetric.DataSelectionViewModel;

                int metricIndex = dataSelection.Metrics.IndexOf(SelectedMetric);

                int dataSelectionIndex = DataSelections.IndexOf(dataSelection);
                int dataSelectionCount = DataSelections.Count;
                if (moveUp)
                {
                    if (dataSelectionIndex != 0)
                    {
                        var previousDataSelection = DataSelections[dataSelectionIndex - 1];

                        var metrics = previousDataSelection.Metrics;
                        if (metrics.Any())
                        {
                            // Clamps to the last metric when the previous data selection has fewer
                            // metrics than the current index.
                            moveToMetricViewModel = metrics[metricIndex >= metrics.Count ? metrics.Count - 1 : metricIndex];
                        }
                    }
                    else if (metricIndex != 0)
                    {
                        moveToMetricViewModel = DataSelections.Last().Metrics[metricIndex - 1];
                    }
                    else
                    {
                        // Up from the first metric of the first data selection wraps to the very
                        // last metric of the last data selection.
                        moveToMetricViewModel = DataSelections.Last().Metrics.Last();
                    }
                }
                else if (dataSelectionCount != 0 && dataSelectionIndex != dataSelectionCount - 1)
                {
                    moveToMetricViewModel = DataSelections[dataSelectionIndex + 1].Metrics[metricIndex];
                }
                else if (metricIndex != dataSelection.Metrics.Count - 1)
                {
                    moveToMetricViewModel = DataSelections.First().Metrics[metricIndex + 1];
                }
                else
                {
                    moveToMetricViewModel = DataSelections.First().Metrics.First();
                }

                SelectedMetric = moveToMetricViewModel;
            }
        }

        // Updates the selected metric (conditionally based on whether or not there is an
        // 'active' data selection - see comments below).
        public void UpdateSelectedMetric()
        {
            MetricViewModel newSelectedMetric = null;

            // Note that if there is no 'active' data selection, we should ensure that we still
            // resolve a data selection for the selected metric.
            DataSelection activeDataSelection = Control.TaskSource?.Task.ActiveDataSelection;
            // If an active data selection exists but no view model wraps it, SingleOrDefault
            // yields null and the selection is cleared below.
            var dataSelection = activeDataSelection != null ?
                DataSelections.Where(d => d.DataSelection == activeDataSelection).SingleOrDefault() :
                DataSelections.FirstOrDefault();

            if (dataSelection != null)
            {
                if (SelectedMetric != null)
                {
                    string name = SelectedMetric.QuantifiedName.Name;

                    // Matching by Name keeps the same metric selected while the active data
                    // selection changes.
                    newSelectedMetric = dataSelection.Metrics.FirstOrDefault(m => m.QuantifiedName.Name.Equals(name));
                }
                else
                {
                    newSelectedMetric = dataSelection.Metrics.FirstOrDefault();
                }
            }

            SelectedMetric = newSelectedMetric;
        }

        public bool AllowDataRefreshing
        {
            get { return _allowDataRefreshing; }
            // Only the change to true asks every data selection to rebuild its value view models;
            // setting false does nothing else here.
            set
            {
                if (value != _allowDataRefreshing)
                {
                    _allowDataRefreshing = value;
                    if (_allowDataRefreshing)
                    {
                        foreach (DataSelectionViewModel dataSelection in DataSelections)
                            dataSelection.RefreshValueViewModels();
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }

        /// <summary>
        /// In tiled mode, gathers every view model belonging to the given data selection across all
        /// tiles, in tile order. In flat mode, passes only the selected metric, which may be null.
        /// The control receives both this list and SelectedMetric.
        /// </summary>
        private void SetSelectedSeriesDataContext(DataSelection activeDataSelection)
        {
            var metricViewModels = new List<object>();
            if (IsTiled)
            {
                foreach (var seriesViewModels in m_metricViewModels)
                {
                    foreach (var metricViewModel in seriesViewModels)
                    {
                        if (metricViewModel.DataSelectionViewModel.DataSelection == activeDataSelection)
                            metricViewModels.Add(metricViewModel);
                    }
                }
            }
            else
            {
                metricViewModels.Add(SelectedMetric);
            }

            Control.SetSelectedSeriesDataContext(SelectedMetric, metricViewModels);
        }

        /// <summary>
        /// Takes a snapshot, clears the outer collection and re-adds each view model under the
        /// current IsTiled rule. Going to tiled mode therefore groups items by name in the order
        /// met, and going back concatenates the tiles. Each add also refreshes the data context and
        /// IsEmpty.
        /// </summary>
        private void UpdateMetricViewModelsStructure()
        {
            var viewModels = m_metricViewModels.ToList();
            m_metricViewModels.Clear();
            foreach (var seriesViewModels in viewModels)
            {
                foreach (var metricViewModel in seriesViewModels)
                    AddMetricViewModel(metricViewModel);
            }

            // With no metric view models, this restores the single empty inner collection that the
            // rest of the class relies on.
            if (!m_metricViewModels.Any())
                m_metricViewModels.Add(new ObservableCollection<MetricViewModel>());
        }

        /// <summary>
        /// In tiled mode, each axis is visible when there are no data selections or its data
        /// selection is the active one; it uses min/max ticks only and shows a title only when
        /// selected. In flat mode, only the selected metric's axis is shown, with a title and full
        /// ticks.
        /// </summary>
        private void UpdateYAxesVisibility()
        {
            bool isMultipleDataSelection = DataSelections.Count != 0;
            foreach (var seriesMetricViewModels in m_metricViewModels)
            {
                foreach (var metricViewModel in seriesMetricViewModels)
                {
                    bool isSelected = metricViewModel == SelectedMetric;
                    if (IsTiled)
                    {
                        var dataSelection = metricViewModel.DataSelectionViewModel.DataSelection;
                        metricViewModel.YAxis.IsVisible = (!isMultipleDataSelection ||
                            dataSelection == dataSelection.Task.ActiveDataSelection);
                        metricViewModel.YAxis.DisplayAxisTitle = isSelected;
                        metricViewModel.YAxis.DisplayMinMaxTicksOnly = true;
                    }
                    else
                    {
                        metricViewModel.YAxis.IsVisible = isSelected;
                        metricViewModel.YAxis.DisplayAxisTitle = isSelected;
                        metricViewModel.YAxis.DisplayMinMaxTicksOnly = false;
                    }
                }
            }
        }

        #endregion Implementation

        #region Event Handling --------------------------------------------------------------------

        private void DataSelections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Add, Remove and Replace are handled incrementally, after which the selection and
                // x-axis are recomputed.
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                {
                    if (e.OldItems != null)
                        RemoveMetricViewModels(e.OldItems.Cast<DataSelectionViewModel>());
                    if (e.NewItems != null)
                        AddMetricViewModels(e.NewItems.Cast<DataSelectionViewModel>());
                    UpdateSelectedMetric();
                    UpdateXAxis();
                    break;
                }
                // Reset carries no old items, so m_hookedUpDataSelections supplies them. This path
                // leaves the selected metric and the x-axis series as they are.
                case NotifyCollectionChangedAction.Reset:
                {
                    // ToList takes a snapshot because RemoveMetricViewModels removes entries from
                    // m_hookedUpDataSelections while it iterates.
                    RemoveMetricViewModels(m_hookedUpDataSelections.ToList());
                    AddMetricViewModels(DataSelections);
                    break;
                }
                // A move changes nothing in the metric layout here.
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    throw new UnexpectedEnumValueException("Action", (int)e.Action, typeof(NotifyCollectionChangedAction));
            }

            // Per-selection colouring is used only when more than one data selection is shown.
            bool useDataSelectionColor = DataSelections.Count > 1;
            foreach (DataSelectionViewModel dataSelectionViewModel in DataSelections)
                dataSelectionViewModel.UseDataSelectionColor = useDataSelectionColor;

            UpdateYAxesVisibility();
            UpdateIsRealTime();
        }

        /// <summary>
        /// Gives each data selection one view model per current metric name, in MetricNames order,
        /// both in its own Metrics and in the layout. It then records the selection so that a later
        /// Reset can find it.
        /// </summary>
        private void AddMetricViewModels(IEnumerable<DataSelectionViewModel> dataSelections)
        {
            foreach (DataSelectionViewModel dataSelectionViewModel in dataSelections)
            {
                foreach (QuantifiedName metricName in MetricNames)
                {
                    var metricViewModel = new MetricViewModel(metricName, dataSelectionViewModel);

                    dataSelectionViewModel.Metrics.Add(metricViewModel);
                    AddMetricViewModel(metricViewModel);
                }

                m_hookedUpDataSelections.Add(dataSelectionViewModel);
            }
        }

        /// <summary>
        /// Removes the selection's view models from the layout and disposes the data selection view
        /// model, which this class owns once it is hooked up. Its Metrics list itself is not
        /// cleared here.
        /// </summary>
        private void RemoveMetricViewModels(IEnumerable<DataSelectionViewModel> dataSelectionViewModels)
        {
            foreach (DataSelectionViewModel dataSelectionViewModel in dataSelectionViewModels)
            {
                foreach (MetricViewModel metricViewModel in dataSelectionViewModel.Metrics)
                    RemoveMetricViewModel(metricViewModel);

                dataSelectionViewModel.Dispose();
                m_hookedUpDataSelections.Remove(dataSelectionViewModel);
            }
        }

        /// <summary>
        /// Raised only for changes to the outer collection; changes inside a tile update IsEmpty
        /// through AddMetricViewModel and RemoveMetricViewModel instead.
        /// </summary>
        private void MetricViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsEmpty = !m_metricViewModels.Any() || !m_metricViewModels.First().Any();

            ShowEmptyGrid = Control.ShowGrid && IsEmpty;
        }

        private void Control_ShowGridChanged(object sender, EventArgs e)
        {
            ShowEmptyGrid = Control.ShowGrid && IsEmpty;
        }

        private void Control_IncludeSlowLapsChanged(object sender, EventArgs e)
        {
            foreach (DataSelectionViewModel dataSelectionViewModel in DataSelections)
                dataSelectionViewModel.SetIncludeSlowLaps(Control.IncludeSlowLaps);
        }

        private void OnSelectMetric(MetricViewModel metric)
        {
            SelectedMetric = metric;
        }

        #endregion Event Handling



        #region Private Members --------------------------------------------------------------------

        /// <summary>
        /// In tiled mode, puts the view model into the first tile that is empty or keyed by the
        /// same name, or starts a new tile at the end. For example, [[]] plus A1 gives [[A1]], plus
        /// B1 gives [[A1],[B1]], and plus A2 gives [[A1,A2],[B1]]. In flat mode it appends to the
        /// first collection.
        /// </summary>
        private void AddMetricViewModel(MetricViewModel metricViewModel)
        {
            if (IsTiled)
            {
                bool added = false;

                foreach (var metricCollection in m_metricViewModels)
                {
                    if (!metricCollection.Any() || metricCollection[0].QuantifiedName == metricViewModel.QuantifiedName)
                    {
                        metricCollection.Add(metricViewModel);
                        added = true;
                        break;
                    }
                }

                if (!added)
                    m_metricViewModels.Add(new ObservableCollection<MetricViewModel>() { metricViewModel });
            }
            else
            {
                if (m_metricViewModels.Any())
                    m_metricViewModels.First().Add(metricViewModel);
                else
                    m_metricViewModels.Add(new ObservableCollection<MetricViewModel>() { metricViewModel });
            }

            SetSelectedSeriesDataContext(SelectedMetric?.DataSelectionViewModel?.DataSelection);
            IsEmpty = !m_metricViewModels.Any() || !m_metricViewModels.First().Any();
            ShowEmptyGrid = Control.ShowGrid && IsEmpty;
        }

        private void RemoveMetricViewModel(MetricViewModel metricViewModel)
        {
            // Removes the view model from whichever tile holds it. A tile left empty is dropped
            // unless it is the only one, so at least one inner collection remains.
            if (IsTiled)
            {
                ObservableCollection<MetricViewModel> collectionToRemove = null;
                foreach (var metricCollection in m_metricViewModels)
                {
                    if (metricCollection.Remove(metricViewModel))
                    {
                        if (metricCollection.Any())
                            break;
                        else
                            collectionToRemove = metricCollection;

                        break;
                    }
                }

                if (collectionToRemove != null && m_metricViewModels.Count != 1)
                    m_metricViewModels.Remove(collectionToRemove);
            }
            else
            {
                if (m_metricViewModels.Any())
                    m_metricViewModels.First().Remove(metricViewModel);
            }

            SetSelectedSeriesDataContext(SelectedMetric?.DataSelectionViewModel?.DataSelection);
            IsEmpty = !m_metricViewModels.Any() || !m_metricViewModels.First().Any();
            ShowEmptyGrid = Control.ShowGrid && IsEmpty;
        }

        /// <summary>
        /// Shared event args, reused for every notification of the same property.
        /// </summary>
        private static readonly PropertyChangedEventArgs s_isEmptyPropertyChangedEventArgs = new PropertyChangedEventArgs("IsEmpty");
        private static readonly PropertyChangedEventArgs s_showEmptyGridPropertyChangedEventArgs = new PropertyChangedEventArgs("ShowEmptyGrid");
        private static readonly PropertyChangedEventArgs s_selectedMetricPropertyChangedEventArgs = new PropertyChangedEventArgs("SelectedMetric");
        private static readonly PropertyChangedEventArgs s_orderedChartSeriesPropertyChangedEventArgs = new PropertyChangedEventArgs("OrderedChartSeries");

        #endregion Private Members

        #region Internal Methods -------------------------------------------------------------------

        /// <summary>
        /// Reconciles DataSelections with the given set. Selections no longer present are removed
        /// and new ones appended, with each change going through the CollectionChanged handler. The
        /// result is then reordered by the task's sort order, and the x-axis and value indices are
        /// refreshed.
        /// </summary>
        internal void HookupDataSelections(DataSelections dataSelections)
        {
            List<DataSelectionViewModel> dataSelectionsToRemove = DataSelections
                .Where(ds => !Enumerable.Contains(dataSelections, ds.DataSelection)).ToList();
            foreach (var dataSelectionToRemove in dataSelectionsToRemove)
                DataSelections.Remove(dataSelectionToRemove);

            foreach (DataSelection dataSelection in dataSelections)
            {
                var selection = DataSelections.FirstOrDefault(d => d.DataSelection == dataSelection);
                if (selection == null)
                    DataSelections.Add(new DataSelectionViewModel(dataSelection, this));
            }

            foreach (var taskOrder in Control.TaskSource.Task.SortOrder)
            {
                // Each sort-order entry serves both as the index into the given collection and as
                // the destination position in DataSelections.
                DataSelection dataSelection = dataSelections[taskOrder];
                DataSelectionViewModel dataSelectionViewModel = DataSelections.FirstOrDefault(d => d.DataSelection == dataSelection);
                if (dataSelectionViewModel != null)
                {
                    int index = DataSelections.IndexOf(dataSelectionViewModel);
                    DataSelections.Move(index, taskOrder);

                    // Each cursor-region list is moved to the same position, so its order matches
                    // the reordered data selections.
                    foreach (var cursorRegionViewModel in CursorRegionViewModel.MetricCursorValuesViewModels)
                    {
                        index = cursorRegionViewModel.MetricViewModels
                            .IndexOf(cursorRegionViewModel.MetricViewModels
                            .FirstOrDefault(x => x.DataSelectionViewModel.DataSelection == dataSelection));
                        cursorRegionViewModel.MetricViewModels.Move(index, taskOrder);
                    }
                }
            }

            UpdateXAxis();
            RefreshValueIndices();
        }

        internal void UnhookDataSelections()
        {
            // The Reset raised here removes and disposes every hooked-up data selection view
            // model.
            DataSelections.Clear();
        }

        /// <summary>
        /// Its order is the data selection order used by MoveSelectedMetric and by the flat-layout
        /// grouping in UpdateMetricOrder.
        /// </summary>
        public ObservableCollection<DataSelectionViewModel> DataSelections { get; } = new ObservableCollection<DataSelectionViewModel>();
        /// <summary>
        /// Its order is the metric order that every data selection's Metrics list and the layout
        /// follow.
        /// </summary>
        public ObservableCollection<QuantifiedName> MetricNames { get; } = new ObservableCollection<QuantifiedName>();

        public AxisViewModel XAxis { get; } = new AxisViewModel();
        public AxisViewModel YAxis { get; } = new AxisViewModel();

        private bool _showEmptyGrid;
        private bool _allowDataRefreshing;
        private bool _isTiled;
        private bool _isEmpty = true;
        private MetricViewModel _selectedMetric;

        /// <summary>
        /// Mirrors the membership of DataSelections, because a Reset notification does not say
        /// which items were removed.
        /// </summary>
        private readonly List<DataSelectionViewModel> m_hookedUpDataSelections = new List<DataSelectionViewModel>();
        #endregion Internal Methods
    }
}
