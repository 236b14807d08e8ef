/*
 * Keeps one TimeRegionsMetricViewModel per data selection for a single metric, reusing, creating
 * or disposing them as the selection list changes. Each child it creates is subscribed to
 * ValuesChanged. A child change or a selection update is forwarded both as this object's
 * ValuesChanged and as a property change of MetricViewModels. The minimum and maximum value
 * brushes are pushed into every child.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.Metrics;

namespace DordaVio.Toolbox.Displays.ViewModels
{
    /// <summary>
    /// One metric of a segments table: a <see cref="TimeRegionsMetricViewModel"/> per data selection,
    /// in the order of the data selections. Dispose to detach from them.
    /// </summary>
    public class SegmentsMetricViewModel : NotifyPropertyChangedBase, IDisposable
    {
        public SegmentsMetricViewModel(QuantifiedName quantifiedName, IEnumerable<DataSelectionItem> dataSelectionItems, Brush minValueBrush, Brush maxValueBrush)
        {
            QuantifiedName = quantifiedName;
            UpdateViewModels(dataSelectionItems, minValueBrush, maxValueBrush);
        }

        public QuantifiedName QuantifiedName { get; }

        public ObservableCollection<TimeRegionsMetricViewModel> MetricViewModels { get; } = new ObservableCollection<TimeRegionsMetricViewModel>();

        /// <summary>
        /// Raised when the values of any data selection change, or the data selections do.
        /// </summary>
        public event EventHandler ValuesChanged;

        /// <summary>
        /// Follows the data selections given: a data selection kept keeps its view model.
        /// </summary>
        public void UpdateViewModels(IEnumerable<DataSelectionItem> dataSelectionItems, Brush minValueBrush, Brush maxValueBrush)
        {
            // Snapshot taken before clearing so existing children can be matched by
            // DataSelectionItem reference; whatever is still in previous after the loop belongs to
            // removed selections.
            List<TimeRegionsMetricViewModel> previous = MetricViewModels.ToList();
            MetricViewModels.Clear();
            foreach (DataSelectionItem item in dataSelectionItems)
            {
                // A reused child already has its subscription, so it only gets the new brushes;
                // subscribing again would raise events twice.
                TimeRegionsMetricViewModel viewModel = previous.FirstOrDefault(vm => vm.DataSelectionItem == item);
                if (viewModel != null)
                {
                    previous.Remove(viewModel);
                    viewModel.MinValueBrush = minValueBrush;
                    viewModel.MaxValueBrush = maxValueBrush;
                }
                else
                {
                    viewModel = new TimeRegionsMetricViewModel(item, QuantifiedName, minValueBrush, maxValueBrush);
                    viewModel.ValuesChanged += viewModel_ValuesChanged;
                }
                MetricViewModels.Add(viewModel);
            }
            // Children of removed selections are unsubscribed before disposal so they cannot raise
            // events into this object afterwards.
            foreach (TimeRegionsMetricViewModel viewModel in previous)
            {
                viewModel.ValuesChanged -= viewModel_ValuesChanged;
                viewModel.Dispose();
            }
            // Raised once per update even when nothing changed; from the constructor it fires
            // before anyone can have subscribed.
            OnValuesChanged();
        }

        public void UpdateBrushes(Brush minValueBrush, Brush maxValueBrush)
        {
            foreach (TimeRegionsMetricViewModel viewModel in MetricViewModels)
            {
                viewModel.MinValueBrush = minValueBrush;
                viewModel.MaxValueBrush = maxValueBrush;
            }
        }

        private void viewModel_ValuesChanged(object sender, EventArgs e)
        {
            OnValuesChanged();
        }

        private void OnValuesChanged()
        {
            ValuesChanged?.Invoke(this, EventArgs.Empty);
            // Bindings re-read MetricViewModels even though the collection instance never changes.
            OnPropertyChanged(nameof(MetricViewModels));
        }

        public void Dispose()
        {
            // Unsubscribes and disposes every child, then clears the collection; a later
            // UpdateViewModels would build fresh children.
            foreach (TimeRegionsMetricViewModel viewModel in MetricViewModels)
            {
                viewModel.ValuesChanged -= viewModel_ValuesChanged;
                viewModel.Dispose();
            }
            MetricViewModels.Clear();
        }
    }
}
