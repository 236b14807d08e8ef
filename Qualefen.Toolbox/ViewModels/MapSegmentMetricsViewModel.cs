/*
 * Builds a segment view model that pairs each current metric with the datum metric at the same
 * index, giving one comparison entry per pair, all sharing the given value index.
 */
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Models;
using DordaVio.Toolbox.Displays;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Qualefen.Toolbox.ViewModels
{
    public class MapSegmentMetricsViewModel : MapSegmentViewModel
    {
        public MapSegmentMetricsViewModel(ITaskSource taskSource, IComparisonModeManager comparisonModeManager, MapSegmentModel segment, List<TimeRegionsMetricViewModel> currentMetrics, List<TimeRegionsMetricViewModel> datumMetrics, int valueIndex)
            : base(segment)
        {
            Metrics = new ObservableCollection<MetricComparisonViewModel>();

            // If the list lengths differ, Metrics stays empty instead of pairing only part of the
            // lists.
            if (currentMetrics.Count == datumMetrics.Count)
            {
                for (int i = 0; i < currentMetrics.Count; i++)
                {
                    // Pairing is by position only, so both lists must share an order; for example,
                    // current[2] is compared only with datum[2].
                    Metrics.Add(new MetricComparisonViewModel(taskSource, comparisonModeManager, currentMetrics[i], datumMetrics[i], valueIndex));
                }
            }
        }

        public ObservableCollection<MetricComparisonViewModel> Metrics { get; private set; }
    }
}
