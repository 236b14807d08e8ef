using System.Drawing;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// An instance of this class contains all the necessary information to display a
    /// metric with respect to a given <see cref="DataSelection"/>:
    /// a caption, Outing, a color, the metrics in question, and a set of regions in into which to break
    /// down the metrics.  This class should be overridden in order to customize the regions.
    /// </summary>
    internal class DataSelectionItem
    {
        /// <summary>
        /// Initializes an instance providing the <paramref name="dataSelection"/>,
        /// <paramref name="selectedMetrics"/> & <paramref name="parent"/> <see cref="MetricDisplay"/>
        /// supplied.
        /// </summary>
        /// <param name="dataSelection">The <see cref="DataSelection"/> to initialize with.</param>
        /// <param name="selectedMetrics">The metrics to initialize with.</param>
        /// <param name="parent">the parent this class exists within.</param>
        public DataSelectionItem( DataSelection dataSelection, QuantifiedName[] selectedMetrics,
                                  MetricDisplay parent )
        {
            // The list must exist before MetricsChanged runs, because ClearMetrics enumerates it.
            m_metrics = new System.Collections.Generic.List<MetricInfo>();

            m_dataSelection = dataSelection;
            // Each subscription here is undone in Dispose; keep the two lists in step or handlers
            // will outlive the item.
            m_dataSelection.Terminating += DataSelectionTerminating;
            m_dataSelection.CaptionChanged += DataSelectionCaptionChanged;
            m_dataSelection.ColorChanged += DataSelectionColorChanged;
            m_dataSelection.TimesChanged += DataSelectionTimesChanged;
            m_dataSelection.OutingChanged += DataSelectionOutingChanged;

            m_parent = parent;
            // Regions start dirty so the first GetRegionCount calls CalculateRegions, which a
            // derived class may override.
            m_regionsDirty = true;
            m_color = m_dataSelection.Color;

            // Runs last because it calls m_parent.InvalidateTable, so the parent must already be
            // set.
            MetricsChanged( selectedMetrics );
        }

        /// <summary>
        /// Releases all resources.
        /// </summary>
        public virtual void Dispose()
        {
            // Metric handlers are detached before the selection is released; ClearMetrics does not
            // depend on m_dataSelection.
            ClearMetrics();
            if ( m_dataSelection != null )
            {
                m_dataSelection.Terminating -= DataSelectionTerminating;
                m_dataSelection.CaptionChanged -= DataSelectionCaptionChanged;
                m_dataSelection.ColorChanged -= DataSelectionColorChanged;
                m_dataSelection.TimesChanged -= DataSelectionTimesChanged;
                m_dataSelection.OutingChanged -= DataSelectionOutingChanged;
                // Setting this to null makes a second Dispose do nothing here and makes later
                // MetricsChanged calls add no metrics.
                m_dataSelection = null;
            }
        }

        /// <summary>
        /// Gets whether regions will be shown by the underlying metric display.  This is always <c>false</c>.
        /// </summary>
        public static bool ShowRegions
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the <see cref="DataSelection"/> being displayed.
        /// </summary>
        public DataSelection DataSelection
        {
            get { return m_dataSelection; }
        }

        /// <summary>
        /// Gets the caption for the <see cref="DataSelection"/> being displayed.
        /// </summary>
        public string OutingCaption
        {
            get
            {
                // The caption is cached, and a missing outing becomes an empty string so that the
                // lookup is not repeated on every read. Caption and outing changes reset it to
                // null.
                if ( m_outingCaption == null )
                {
                    if ( m_dataSelection != null )
                    {
                        Outing outing = m_dataSelection.Outing;
                        if ( outing != null )
                            m_outingCaption = outing.Caption;
                    }
                    if ( m_outingCaption == null )
                        m_outingCaption = string.Empty;
                }
                return m_outingCaption;
            }
        }

        /// <summary>
        /// Gets the color associated with the <see cref="DataSelection"/>being displayed.
        /// </summary>
        public Color Color
        {
            get { return m_color; }
        }

        /// <summary>
        /// Returns the name of each segment.
        /// </summary>
        /// <remarks>
        /// It is expected that the number of columns should be one.  If more than one is to be non-empty,
        /// then this is treated as if the set of columns were concatenated in series.
        /// </remarks>
        public string[,] RegionNames
        {
            get
            {
                // Called for its side effect of recalculating m_names when the regions are dirty.
                GetRegionCount();
                return m_names;
            }
        }

        /// <summary>
        /// Notifies this instance that the metrics to view have changed.
        /// </summary>
        /// <param name="selectedMetrics">The new set of metrics to view.</param>
        public void MetricsChanged( QuantifiedName[] selectedMetrics )
        {
            // Old handlers are always removed first, so a call with null or an empty array leaves
            // no metrics.
            ClearMetrics();
            if ( ( m_dataSelection != null ) && ( selectedMetrics != null ) )
            {
                foreach ( QuantifiedName quanifiedName in selectedMetrics )
                {
                    Metric dataMetric = m_dataSelection.GetMetric( quanifiedName );
                    // Names that the selection cannot resolve are skipped, so metric indices
                    // follow the list of found metrics and not selectedMetrics.
                    if ( dataMetric != null )
                    {
                        m_metrics.Add( new MetricInfo( dataMetric, true ) );
                        dataMetric.Terminating += MetricTerminating;
                        dataMetric.StateChanged += MetricStateChanged;
                        dataMetric.DataChanged += MetricDataChanged;
                    }
                }
            }

            // The cache arrays are sized by metric count, so they must be rebuilt after the list
            // changes.
            ClearCache();

            m_parent.InvalidateTable( false );
        }

        /// <summary>
        /// Notifies this instance that a particular metric has changed.
        /// </summary>
        /// <param name="metric">The changed metric instance.</param>
        public void MetricsChanged( Metric metric )
        {
            // A state change discards every cached value and statistic, not just the ones for this
            // metric.
            ClearCache();

            int metricIndex = GetIndexOfMetric( metric );
            if ( metricIndex != -1 )
                m_metrics[ metricIndex ].StateResolveRequired = true;

            m_parent.InvalidateTable( false );
        }

        /// <summary>
        /// Gets the value of the <paramref name="summaryStatistics"/> for the metric at index
        /// <paramref name="metricIndex"/>.
        /// </summary>
        /// <param name="summaryStatistics">The <see cref="SummaryStatistic"/> to return.</param>
        /// <param name="metricIndex">The index of the metric to summarize.</param>
        /// <returns>The value of the <paramref name="summaryStatistics"/> for the metric at index
        /// <paramref name="metricIndex"/>.</returns>
        public double GetStatistic( SummaryStatistic summaryStatistics, int metricIndex )
        {
            // Builds the value and statistic arrays if they are missing; both are indexed [stat,
            // metric].
            GetCache();

            int summaryStatisticIndex = (int)summaryStatistics;
            if ( !m_statValid[ summaryStatisticIndex, metricIndex ] )
            {
                double result = 0.0;
                int regionCount = GetRegionCount();
                switch ( summaryStatistics )
                {
                    case SummaryStatistic.Min:
                        // A seed of MaxValue that survives the loop (for example with no regions)
                        // is reported as NaN. NaN values never compare less, so they are skipped.
                        result = double.MaxValue;
                        for ( int index = 0; index < regionCount; index++ )
                        {
                            double value = GetMetricValue( metricIndex, index );
                            if ( value < result )
                                result = value;
                        }
                        if ( result == double.MaxValue )
                            result = double.NaN;
                        break;
                    case SummaryStatistic.Max:
                        result = double.MinValue;
                        for ( int index = 0; index < regionCount; index++ )
                        {
                            double value = GetMetricValue( metricIndex, index );
                            if ( value > result )
                                result = value;
                        }
                        if ( result == double.MinValue )
                            result = double.NaN;
                        break;
                    case SummaryStatistic.Average:
                        for ( int index = 0; index < regionCount; index++ )
                            result += GetMetricValue( metricIndex, index );
                        // With zero regions this is 0/0, giving NaN. One NaN region value makes
                        // the whole average NaN.
                        result /= regionCount;
                        break;
                    case SummaryStatistic.Total:
                        for ( int index = 0; index < regionCount; index++ )
                            result += GetMetricValue( metricIndex, index );
                        break;
                    case SummaryStatistic.Mean:
                        double weightedTotal = 0.0;
                        double weights = 0.0;
                        for ( int index = 0; index < regionCount; index++ )
                        {
                            // A region's duration in seconds is its weight; for example, values 10
                            // over 2 s and 20 over 6 s give (20 + 120) / 8 = 17.5.
                            double weight = Time.ToSeconds( m_regions[ index ].End - m_regions[ index ].Start );
                            weightedTotal += GetMetricValue( metricIndex, index ) * weight;
                            weights += weight;
                        }
                        result = weightedTotal / weights;
                        break;
                    case SummaryStatistic.TotalTimes:
                        for ( int index = 0; index < regionCount; index++ )
                        {
                            double seconds = Time.ToSeconds( m_regions[ index ].End - m_regions[ index ].Start );
                            result += seconds;
                        }
                        break;
                    default:
                        // Statistics not handled above return whatever is stored in the cache
                        // without marking it valid.
                        return m_statValues[ summaryStatisticIndex, metricIndex ];
                }
                m_statValues[ summaryStatisticIndex, metricIndex ] = result;
            }
            return m_statValues[ summaryStatisticIndex, metricIndex ];
        }

        /// <summary>
        /// Returns the value of the metric at the given indices
        /// </summary>
        /// <param name="metricIndex">The index of the desired metric.</param>
        /// <param name="regionIndex">The index of the desired region.</param>
        /// <returns>The value of the specified metric in the specified region.</returns>
        public double GetMetricValue( int metricIndex, int regionIndex )
        {
            GetCache();

            double value = double.NaN;
            // Out-of-range metric indices and failed region calculation both yield NaN and not an
            // exception.
            if ( ( m_metrics.Count > metricIndex ) && ( m_haveRegions ) )
            {
                if ( !m_valid[ metricIndex, regionIndex ] )
                {
                    // Suppresses MetricChanged while the metric is being read, so that reading
                    // data does not invalidate the cache being filled.
                    m_ignoreMetricChanged = true;
                    Metric dataMetric = m_metrics[ metricIndex ].Metric;
                    bool stateIsValid = true;
                    if ( m_metrics[ metricIndex ].StateResolveRequired )
                    {
                        // The selection may now return a different Metric instance for this name;
                        // if so, handlers move to that instance.
                        Metric dataSelectionMetric = m_dataSelection.GetMetric( dataMetric.Name );
                        if ( dataMetric != dataSelectionMetric )
                        {
                            dataMetric.Terminating -= MetricTerminating;
                            dataMetric.StateChanged -= MetricStateChanged;
                            dataMetric.DataChanged -= MetricDataChanged;

                            m_metrics[ metricIndex ] = new MetricInfo( dataSelectionMetric, true );
                            dataMetric = dataSelectionMetric;

                            dataMetric.Terminating += MetricTerminating;
                            dataMetric.StateChanged += MetricStateChanged;
                            dataMetric.DataChanged += MetricDataChanged;
                        }
                        stateIsValid = dataMetric.State == DataState.Resolved;
                        // The state is checked again on each read until the metric reports
                        // Resolved.
                        m_metrics[ metricIndex ].StateResolveRequired = !stateIsValid;
                    }
                    if ( stateIsValid )
                    {
                        Scalar scalar = dataMetric.Data;
                        // Reading Data can trigger events that drop the cache, so it is made sure
                        // again before writing into it.
                        GetCache();
                        if ( scalar != null )
                        {
                            // The scalar is narrowed to this region before asking for a display
                            // value.
                            scalar.TimeRegion = m_regions[ regionIndex ];
                            m_values[ metricIndex, regionIndex ] = dataMetric.GetDisplayValue( scalar );
                            // A null scalar leaves the entry invalid, so it is tried again on the
                            // next read.
                            m_valid[ metricIndex, regionIndex ] = true;
                        }
                    }
                    else
                        m_values[ metricIndex, regionIndex ] = double.NaN;

                    m_ignoreMetricChanged = false;
                }
                value = m_values[ metricIndex, regionIndex ];
            }
            return value;
        }

        /// <summary>
        /// Returns the metric value as a <see cref="string"/> formated using the `DisplayNameDataItemProperty` for the
        /// metric at the given indices
        /// </summary>
        /// <param name="metricIndex">The index of the desired metric.</param>
        /// <param name="regionIndex">The index of the desired region.</param>
        /// <returns>The <see cref="string"/> presentation of the value of the specified metric in the specified region.</returns>
        public string GetMetricString( int metricIndex, int regionIndex )
        {
            return string.Format( GetDisplayNameDataItemProperty( m_metrics[ metricIndex ].Metric.Name ),
                                  GetMetricValue( metricIndex, regionIndex ) );
        }

        /// <summary>
        /// Returns the metric at the given index
        /// </summary>
        /// <param name="metricIndex">The index of the desired metric.</param>
        /// <returns>The metric at the given index.</returns>
        public Metric GetMetric( int metricIndex )
        {
            return m_metrics[ metricIndex ].Metric;
        }

        /// <summary>
        /// Returns the number of regions being measured
        /// </summary>
        /// <returns>The number of regions being measured.</returns>
        public int GetRegionCount()
        {
            if ( m_regionsDirty )
            {
                // Rebuilding the regions changes the array sizes, so the value cache is thrown
                // away with it.
                m_haveRegions = CalculateRegions( out m_regionCount, out m_names, out m_regions );
                ClearCache();
                m_regionsDirty = false;
            }
            return m_regionCount;
        }

        /// <summary>
        /// Called to calculate the regions to use with this display.
        /// </summary>
        /// <param name="regionCount">Receives the number of regions.</param>
        /// <param name="names">Receives the names of the regions.</param>
        /// <param name="regions">Receives the regions.</param>
        /// <returns><c>True</c> if it was possible to calculate the regions; otherwise <c>false</c>
        /// if all results should be treated as invalid.</returns>
        protected virtual bool CalculateRegions( out int regionCount, out string[,] names, out TimeRegion[] regions )
        {
            // The base item shows a single unnamed region covering the selection, or the whole
            // outing when there is no selection.
            regionCount = 1;
            names = new string[ 1, 1 ];
            names[ 0, 0 ] = string.Empty;
            TimeRegion region = TimeRegion.EntireOuting;
            if ( m_dataSelection != null )
                region = m_dataSelection.TimeRegion;
            regions = new TimeRegion[] { region };
            return true;
        }

        /// <summary>
        /// Called when the <see cref="DataSelection"/> is to be terminated.
        /// </summary>
        /// <param name="sender">The object initiating the event.</param>
        /// <param name="e">The event arguments associated with the termination.</param>
        protected virtual void DataSelectionTerminating( object sender, System.EventArgs e )
        {
            // Termination releases all subscriptions, including those a derived Dispose adds.
            Dispose();
        }

        /// <summary>
        /// Called when the caption for the <see cref="DataSelection"/> has changed.
        /// </summary>
        /// <param name="sender">The object initiating the event.</param>
        /// <param name="e">The event arguments associated with the change.</param>
        protected virtual void DataSelectionCaptionChanged( object sender, System.EventArgs e )
        {
            m_outingCaption = null;
            m_parent.InvalidateTable( false );
        }

        /// <summary>
        /// Called when the color of the <see cref="DataSelection"/> has changed.
        /// </summary>
        /// <param name="sender">The object initiating the event.</param>
        /// <param name="e">The event arguments associated with the change.</param>
        protected virtual void DataSelectionColorChanged( object sender, System.EventArgs e )
        {
            m_color = m_dataSelection.Color;
            // Only the color change passes true to InvalidateTable; the caption and data changes
            // pass false.
            m_parent.InvalidateTable( true );
        }

        /// <summary>
        /// Called when the times of the <see cref="DataSelection"/> have changed.
        /// </summary>
        /// <param name="sender">The object initiating the event.</param>
        /// <param name="e">The event arguments associated with the change.</param>
        protected virtual void DataSelectionTimesChanged( object sender, System.EventArgs e )
        {
            MarkRegionsDirty();
        }

        /// <summary>
        /// Called when the Outing for the <see cref="DataSelection"/> has changed.
        /// </summary>
        /// <param name="sender">The object initiating the event.</param>
        /// <param name="e">The event arguments associated with the change.</param>
        protected virtual void DataSelectionOutingChanged( object sender, System.EventArgs e )
        {
            m_outingCaption = null;
            m_parent.InvalidateTable( false );
        }

        /// <summary>
        /// Marks the regions as dirty (something has happened to invalidata the "current" regions..
        /// </summary>
        protected void MarkRegionsDirty()
        {
            // The cache is dropped at once, but the regions are only rebuilt on the next
            // GetRegionCount.
            m_cacheExists = false;
            m_regionsDirty = true;
            m_parent.OnRegionsChanged( this );
        }

        #region Privates

        private void ClearCache()
        {
            m_values = null;
            m_valid = null;
            m_statValues = null;
            m_statValid = null;
            m_cacheExists = false;
        }

        private void GetCache()
        {
            if ( !m_cacheExists )
            {
                int regionCount = GetRegionCount();
                int metricCount = m_metrics != null ? m_metrics.Count : 0;
                m_values = new double[ metricCount, regionCount ];
                m_valid = new bool[ metricCount, regionCount ];

                // One row per SummaryStatistic enum value; the cast in GetStatistic assumes the
                // values run from 0 with no gaps.
                int statCount = System.Enum.GetValues( typeof( SummaryStatistic ) ).Length;
                m_statValues = new double[ statCount, metricCount ];
                m_statValid = new bool[ statCount, metricCount ];

                m_cacheExists = true;
            }
        }

        private void ClearMetrics()
        {
            foreach ( MetricInfo metricInfo in m_metrics )
            {
                Metric dataMetric = metricInfo.Metric;
                if ( dataMetric != null )
                {
                    dataMetric.Terminating -= MetricTerminating;
                    dataMetric.StateChanged -= MetricStateChanged;
                    dataMetric.DataChanged -= MetricDataChanged;
                }
            }
            m_metrics.Clear();
        }

        private string GetDisplayNameDataItemProperty( QuantifiedName quantifiedName )
        {
            string propertyValue = null;

            MetricPropertyFactory metricPropertyFactory = m_parent.MetricPropertyFactory;
            if ( metricPropertyFactory != null )
            {
                // Returns null when there is no factory; string.Format then throws in
                // GetMetricString.
                string propertyName = DordaVio.DataAnalysis.MetricPropertyFactory.GetStandardPropertyDisplayName( StandardMetricProperty.DisplayName );
                propertyValue = metricPropertyFactory[ quantifiedName ].GetPropertyValue( propertyName ) as string;
            }

            return propertyValue;
        }

        private void MetricTerminating( object sender, System.EventArgs e )
        {
            // When any single metric terminates, every metric is dropped, not just the one that
            // ended.
            ClearMetrics();
        }

        private int GetIndexOfMetric( Metric metric )
        {
            int index = -1;
            for ( int i = 0; i < m_metrics.Count; i++ )
            {
                if ( m_metrics[ i ].Metric == metric )
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        private void MetricChanged( Metric metric, TimeRegion region )
        {
            // Ignored during this item's own reads and when no cache exists, because there is
            // nothing to invalidate.
            if ( !m_ignoreMetricChanged && m_cacheExists )
            {
                bool invalidatedRegion = false;
                int metricIndex = GetIndexOfMetric( metric );
                if ( metricIndex >= 0 )
                {
                    int regionCount = GetRegionCount();
                    for ( int index = 0; index < regionCount; index++ )
                    {
                        // Only regions that overlap the changed span are invalidated, but all
                        // statistics for the metric are reset.
                        if ( region.Intersects( m_regions[ index ] ) )
                        {
                            invalidatedRegion = true;
                            m_valid[ metricIndex, index ] = false;
                        }
                    }

                    if ( invalidatedRegion )
                    {
                        int statCount = System.Enum.GetValues( typeof( SummaryStatistic ) ).Length;
                        for ( int index = 0; index < statCount; index++ )
                            m_statValid[ index, metricIndex ] = false;
                        m_parent.InvalidateTable( false );
                    }
                }
            }
        }

        private void MetricDataChanged( object sender, DataChangedEventArgs e )
        {
            var metric = sender as Metric;
            if ( metric != null )
                MetricChanged( metric, e.Region );
        }

        private void MetricStateChanged( object sender, StateChangedEventArgs e )
        {
            var metric = sender as Metric;
            if ( metric != null )
                MetricsChanged( metric );
        }

        #endregion Privates

        #region  Types

        private class MetricInfo
        {
            public MetricInfo( Metric metric, bool stateResolveRequired )
            {
                m_metric = metric;
                m_stateResolveRequired = stateResolveRequired;
            }

            public Metric Metric
            {
                get { return m_metric; }
            }

            public bool StateResolveRequired
            {
                get { return m_stateResolveRequired; }
                set { m_stateResolveRequired = value; }
            }

            Metric m_metric;
            bool m_stateResolveRequired;
        }

        #endregion

        #region  Variables

        private DataSelection m_dataSelection;
        private System.Collections.Generic.List<MetricInfo> m_metrics;
        private MetricDisplay m_parent;
        private bool m_ignoreMetricChanged;

        private string m_outingCaption;
        private Color m_color;

        private bool m_regionsDirty;

        private string[,] m_names;
        private TimeRegion[] m_regions;
        private int m_regionCount;
        private bool m_haveRegions;

        private bool m_cacheExists;
        private double[,] m_values;
        private bool[,] m_valid;
        private double[,] m_statValues;
        private bool[,] m_statValid;

        #endregion
    }
}
