/*
 * Extends the segment list so each current-map segment carries metric view models. Corner and
 * straight metric names are turned, through MetricAliasResolver, into four lists of
 * TimeRegionsMetricViewModel: corner and straight, each for the current and for the datum data
 * selection that Source returns. Each list's time regions are the segments of the matching type
 * from the current or the datum map, and they are refreshed when those segments or the names
 * change. When current segments rebuild, each segment gets a MapSegmentMetricsViewModel holding
 * the current and datum lists of its type and its index among segments of that type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Models;
using Qualefen.Toolbox.ViewModels;
using Qualefen.UI;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays;

namespace Qualefen.Toolbox.Controls
{
    public class MapSegmentsMetricsControl : MapSegmentsListBox
    {
        #region Source

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source",
                typeof(ITaskSource),
                typeof(MapSegmentsMetricsControl),
                new FrameworkPropertyMetadata(OnSourceChanged));

        public ITaskSource Source
        {
            get { return GetValue(SourceProperty) as ITaskSource; }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapSegmentsMetricsControl sender = (MapSegmentsMetricsControl)d;

            sender.OnSourceChanged();
        }

        private void OnSourceChanged()
        {
            // Null when Source does not implement IComparisonModeManager. The metric lists are
            // then rebuilt, because their data selections come from Source.
            ComparisonModeManager = Source as IComparisonModeManager;

            UpdateMetrics();
        }

        #endregion

        #region MetricAliasResolver

        public static readonly DependencyProperty MetricAliasResolverProperty =
            DependencyProperty.Register("MetricAliasResolver",
                typeof(MetricAliasResolver),
                typeof(MapSegmentsMetricsControl),
                new FrameworkPropertyMetadata(OnMetricAliasResolverChanged));

        public MetricAliasResolver MetricAliasResolver
        {
            get { return GetValue(MetricAliasResolverProperty) as MetricAliasResolver; }
            set { SetValue(MetricAliasResolverProperty, value); }
        }

        private static void OnMetricAliasResolverChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapSegmentsMetricsControl sender = (MapSegmentsMetricsControl)d;

            sender.OnMetricAliasResolverChanged();
        }

        private void OnMetricAliasResolverChanged()
        {
            UpdateMetrics();
        }

        #endregion

        #region ComparisonModeManager

        /// <summary>
        /// A read-only dependency property: only this class holds the key, and the private setter
        /// uses it.
        /// </summary>
        public static readonly DependencyPropertyKey ComparisonModeManagerPropertyKey =
            DependencyProperty.RegisterReadOnly("ComparisonModeManager",
            typeof(IComparisonModeManager),
            typeof(MapSegmentsMetricsControl),
            new FrameworkPropertyMetadata());

        public static readonly DependencyProperty ComparisonModeManagerProperty = ComparisonModeManagerPropertyKey.DependencyProperty;

        public IComparisonModeManager ComparisonModeManager
        {
            get { return (IComparisonModeManager)GetValue(ComparisonModeManagerProperty); }
            private set { SetValue(ComparisonModeManagerPropertyKey, value); }
        }

        #endregion

        #region Corner Metrics

        public static readonly DependencyProperty CornerMetricsProperty =
            DependencyProperty.Register("CornerMetrics",
            typeof(ObservableStringCollection),
            typeof(MapSegmentsMetricsControl),
            new FrameworkPropertyMetadata(OnCornerMetricsChanged));

        public ObservableStringCollection CornerMetrics
        {
            get { return (ObservableStringCollection)GetValue(CornerMetricsProperty); }
            set { SetValue(CornerMetricsProperty, value); }
        }

        private static void OnCornerMetricsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapSegmentsMetricsControl sender = (MapSegmentsMetricsControl)d;

            sender.OnCornerMetricsChanged();
        }

        /// <summary>
        /// Only the two corner lists are rebuilt; the straight lists are left untouched.
        /// </summary>
        private void OnCornerMetricsChanged()
        {
            UpdateMetrics(CornerMetrics, m_currentCornerMetrics, true, true);
            UpdateMetrics(CornerMetrics, m_datumCornerMetrics, true, false);
        }

        #endregion

        #region Straight Metrics

        public static readonly DependencyProperty StraightMetricsProperty =
            DependencyProperty.Register("StraightMetrics",
            typeof(ObservableStringCollection),
            typeof(MapSegmentsMetricsControl),
            new FrameworkPropertyMetadata(OnStraightMetricsChanged));

        public ObservableStringCollection StraightMetrics
        {
            get { return (ObservableStringCollection)GetValue(StraightMetricsProperty); }
            set { SetValue(StraightMetricsProperty, value); }
        }

        private static void OnStraightMetricsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapSegmentsMetricsControl sender = (MapSegmentsMetricsControl)d;

            sender.OnStraightMetricsChanged();
        }

        private void OnStraightMetricsChanged()
        {
            UpdateMetrics(StraightMetrics, m_currentStraightMetrics, false, true);
            UpdateMetrics(StraightMetrics, m_datumStraightMetrics, false, false);
        }

        #endregion

        /// <summary>
        /// These lists are readonly and are refilled in place rather than replaced, so the
        /// instances handed to MapSegmentMetricsViewModel in UpdateSegments remain the ones that
        /// later rebuilds update.
        /// </summary>
        private readonly List<TimeRegionsMetricViewModel> m_currentCornerMetrics = new List<TimeRegionsMetricViewModel>();
        private readonly List<TimeRegionsMetricViewModel> m_currentStraightMetrics = new List<TimeRegionsMetricViewModel>();
        private readonly List<TimeRegionsMetricViewModel> m_datumCornerMetrics = new List<TimeRegionsMetricViewModel>();
        private readonly List<TimeRegionsMetricViewModel> m_datumStraightMetrics = new List<TimeRegionsMetricViewModel>();

        public MapSegmentsMetricsControl() {}

        protected override void OnItemSelectedChanged()
        {
            base.OnItemSelectedChanged();

            // Forces OnRender to run again so the drawing reflects the new selection.
            InvalidateVisual();
        }

        /// <summary>
        /// The base hook is not called, so the list is built from MapSegmentMetricsViewModel items
        /// by UpdateSegments. Time regions are refreshed first, so the lists passed to the new
        /// items already carry the current segments.
        /// </summary>
        protected override void OnUpdateCurrentMapSegments()
        {
            UpdateMetricsTimeRegions(CurrentMapSegments, m_currentCornerMetrics, MapSegmentType.Corner);
            UpdateMetricsTimeRegions(CurrentMapSegments, m_currentStraightMetrics, MapSegmentType.Straight);

            UpdateSegments();
        }

        /// <summary>
        /// Only the datum lists' time regions change; the displayed list is not rebuilt.
        /// </summary>
        protected override void OnUpdateDatumMapSegments()
        {
            UpdateMetricsTimeRegions(DatumMapSegments, m_datumCornerMetrics, MapSegmentType.Corner);
            UpdateMetricsTimeRegions(DatumMapSegments, m_datumStraightMetrics, MapSegmentType.Straight);
        }
        
        /// <summary>
        /// Rebuilds all four lists; SelectableCollection itself is not rebuilt here.
        /// </summary>
        private void UpdateMetrics()
        {
            UpdateMetrics(CornerMetrics, m_currentCornerMetrics, true, true);
            UpdateMetrics(StraightMetrics, m_currentStraightMetrics, false, true);
            UpdateMetrics(CornerMetrics, m_datumCornerMetrics, true, false);
            UpdateMetrics(StraightMetrics, m_datumStraightMetrics, false, false);
        }

        /// <summary>
        /// Always clears first, so an empty or null name list, or a missing selection, leaves no
        /// metrics. Names the resolver does not know are skipped. A null Source also leaves no
        /// metrics.
        /// </summary>
        private void UpdateMetrics(ObservableStringCollection names, List<TimeRegionsMetricViewModel> timeRegionsMetrics, bool corners, bool current)
        {
            timeRegionsMetrics.Clear();
            if (names != null && names.Any() && Source != null)
            {
                // The current flag selects which selection is used: true for the current data,
                // false for the datum.
                var dataSelection = Source.GetDataSelection(current);
                if (dataSelection != null)
                {
                    // A null resolver leaves the list empty; the time-region step below still
                    // runs, but it finds no metrics to update.
                    if (MetricAliasResolver != null)
                    {
                        foreach (var metric in names)
                        {
                            // Names the resolver returns null for are skipped.
                            var metricDispProps = MetricAliasResolver[metric];
                            if (metricDispProps != null)
                            {
                                // Newly created metrics have no time regions until the step below
                                // assigns them.
                                var metricViewModel = new TimeRegionsMetricViewModel(null, dataSelection, metricDispProps);
                                timeRegionsMetrics.Add(metricViewModel);
                            }
                        }
                    }

                    // add time regions for metrics
                    if (corners)
                    {
                        // The corners and current flags pick the segment collection, the list and
                        // the segment type that match the list just filled.
                        if (current)
                            UpdateMetricsTimeRegions(CurrentMapSegments, m_currentCornerMetrics, MapSegmentType.Corner);
                        else
                            UpdateMetricsTimeRegions(DatumMapSegments, m_datumCornerMetrics, MapSegmentType.Corner);
                    }
                    else
                    {
                        if (current)
                            UpdateMetricsTimeRegions(CurrentMapSegments, m_currentStraightMetrics, MapSegmentType.Straight);
                        else
                            UpdateMetricsTimeRegions(DatumMapSegments, m_datumStraightMetrics, MapSegmentType.Straight);
                    }
                }
            }
        }

        private void UpdateMetricsTimeRegions(IEnumerable<MapSegmentModel> segments, IEnumerable<TimeRegionsMetricViewModel> metrics, MapSegmentType type)
        {
            // One collection of the matching segments, each used as an ITimeRegion, is created and
            // shared by every metric in the list. Example: segments [corner A, straight B, corner
            // C] with type Corner give {A, C}. Null segments give every metric null regions.
            var timeRegions = segments != null ?
                new ObservableCollection<ITimeRegion>(
                    from seg in segments
                    where seg.Type == type
                    select seg) :
                null;

            foreach (TimeRegionsMetricViewModel metric in metrics)
            {
                metric.TimeRegions = timeRegions;
            }
        }

        private void UpdateSegments()
        {
            // With no current segments, the existing list stays as it is.
            if (CurrentMapSegments == null)
                return;

            List<MapSegmentViewModel> segments = new List<MapSegmentViewModel>();
            int cornerCount = 0, straightCount = 0;
            // Read once so that every item built in this pass gets the same manager.
            var comparisonModeManager = ComparisonModeManager;
            foreach (MapSegmentModel segment in CurrentMapSegments)
            {
                // Any type other than Corner is treated as a straight. Indexes are counted per
                // type. Example: [corner, straight, corner, straight] gives corners 0 and 1 and
                // straights 0 and 1.
                if (segment.Type == MapSegmentType.Corner)
                {
                    segments.Add(new MapSegmentMetricsViewModel(Source, comparisonModeManager, segment, m_currentCornerMetrics, m_datumCornerMetrics, cornerCount));
                    cornerCount++;
                }
                else
                {
                    segments.Add(new MapSegmentMetricsViewModel(Source, comparisonModeManager, segment, m_currentStraightMetrics, m_datumStraightMetrics, straightCount));
                    straightCount++;
                }
            }
            SelectableCollection = new MapSegmentViewModelCollection(segments, CurrentMap);
        }
    }
}
