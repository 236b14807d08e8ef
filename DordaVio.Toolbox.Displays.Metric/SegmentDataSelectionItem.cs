using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// An instance of this class contains all the necessary information to display a
    /// metric with respect to a given <see cref="DataSelection"/>:
    /// a caption, Outing, a color, the metrics in question, and a set of regions in into which to break
    /// down the metrics.
    /// </summary>
    internal class SegmentDataSelectionItem : DataSelectionItem
    {
        /// <summary>
        /// Initializes an instance providing the <paramref name="dataSelection"/>,
        /// <paramref name="selectedMetrics"/> & <paramref name="parent"/> <see cref="MetricDisplay"/>
        /// supplied.
        /// </summary>
        /// <param name="dataSelection">The <see cref="DataSelection"/> to initialize with.</param>
        /// <param name="selectedMetrics">The metrics to initialize with.</param>
        /// <param name="parent">the parent this class exists within.</param>
        /// <param name="displayMode">The <see cref="MetricSegmentDisplayMode"/> to use to
        /// display segments.</param>
        public SegmentDataSelectionItem( DataSelection dataSelection, QuantifiedName[] selectedMetrics,
                                         MetricDisplay parent, MetricSegmentDisplayMode displayMode )
            : base( dataSelection, selectedMetrics, parent )
        {
            // Runs while m_displayMode holds its default, so a mode equal to that default does not
            // call MarkRegionsDirty here.
            SetDisplayMode( displayMode );
            m_segmentFinder = new SegmentFinder( "Map Position D" );
            m_segmentFinder.DataSelection = dataSelection;
            m_segmentFinder.Terminating += SegmentFinderTerminating;
            m_segmentFinder.Changed += SegmentFinderChanged;
        }

        /// <summary>
        /// Set the <see cref="MetricSegmentDisplayMode"/> to use while displaying.
        /// </summary>
        /// <param name="displayMode">The displayMode to use.</param>
        public void SetDisplayMode( MetricSegmentDisplayMode displayMode )
        {
            if ( m_displayMode != displayMode )
            {
                m_displayMode = displayMode;
                MarkRegionsDirty();
            }
        }

        /// <summary>
        /// Releases all resources.
        /// </summary>
        public override void Dispose()
        {
            if ( m_segmentFinder != null )
            {
                m_segmentFinder.Terminating -= SegmentFinderTerminating;
                m_segmentFinder.Changed -= SegmentFinderChanged;
                m_segmentFinder.DataSelection = null;
                m_segmentFinder = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Called to calculate the regions to use with this display.
        /// </summary>
        /// <param name="regionCount">Receives the number of regions.</param>
        /// <param name="names">Receives the names of the regions.</param>
        /// <param name="regions">Receives the regions.</param>
        /// <returns><c>True</c> if it was possible to calculate the regions; otherwise <c>false</c>
        /// if all results should be treated as invalid.</returns>
        protected override bool CalculateRegions( out int regionCount, out string[,] names, out TimeRegion[] regions )
        {
            bool result;
            if ( m_segmentFinder != null )
            {
                regionCount = 0;
                Segments segments = m_segmentFinder.Segments;
                int segmentCount = segments.Count;
                for ( int index = 0; index < segmentCount; index++ )
                {
                    Segment segment = segments[ index ];
                    MapSegment mapSegment = segment.MapSegment;
                    // This filter must match the second pass exactly, or the arrays will be sized
                    // wrongly. Any mode other than these three gives no regions.
                    if ( ( m_displayMode == MetricSegmentDisplayMode.Both ) ||
                         ( ( m_displayMode == MetricSegmentDisplayMode.Corners ) &&
                           ( mapSegment.Type == MapSegmentType.Corner ) ) ||
                         ( ( m_displayMode == MetricSegmentDisplayMode.Straights ) &&
                           ( mapSegment.Type == MapSegmentType.Straight ) ) )
                        regionCount++;
                }

                names = new string[ regionCount, 1 ];
                regions = new TimeRegion[ regionCount ];

                int regionIndex = 0;
                for ( int index = 0; index < segmentCount; index++ )
                {
                    Segment segment = segments[ index ];
                    MapSegment mapSegment = segment.MapSegment;
                    if ( ( m_displayMode == MetricSegmentDisplayMode.Both ) ||
                         ( ( m_displayMode == MetricSegmentDisplayMode.Corners ) &&
                           ( mapSegment.Type == MapSegmentType.Corner ) ) ||
                         ( ( m_displayMode == MetricSegmentDisplayMode.Straights ) &&
                           ( mapSegment.Type == MapSegmentType.Straight ) ) )
                    {
                        names[ regionIndex, 0 ] = mapSegment.Label;
                        // Regions follow the finder's segment order and keep the map labels, which
                        // may repeat.
                        regions[ regionIndex ] = segment.TimeRegion;
                        regionIndex++;
                    }
                }
                result = true;
            }
            else
            {
                regionCount = 1;
                names = new string[ 1, 1 ];
                names[ 0, 0 ] = "No Regions";
                regions = new TimeRegion[] { TimeRegion.EntireOuting };
                result = false; // We are not able to calculate the regions properly
            }
            return result;
        }

        #region Privates

        private void SegmentFinderChanged( object sender, System.EventArgs e )
        {
            MarkRegionsDirty();
        }

        private void SegmentFinderTerminating( object sender, System.EventArgs e )
        {
            MarkRegionsDirty();
            // MarkRegionsDirty comes before Dispose because Dispose clears the finder, so the next
            // calculation returns the "No Regions" fallback.
            Dispose();
        }

        #endregion Privates

        #region  Variables

        private SegmentFinder m_segmentFinder;
        /// <summary>
        /// With no initializer this starts at the enum's zero value.
        /// </summary>
        MetricSegmentDisplayMode m_displayMode;

        #endregion
    }
}
