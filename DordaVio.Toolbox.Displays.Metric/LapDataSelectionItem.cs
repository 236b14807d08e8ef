using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// An instance of this class contains all the necessary information to display a
    /// metric with respect to a given <see cref="DataSelection"/>:
    /// a caption, Outing, a color, the metrics in question, and a set of regions in into which to break
    /// down the metrics.
    /// </summary>
    internal class LapDataSelectionItem : DataSelectionItem
    {
        /// <summary>
        /// Initializes an instance providing the <paramref name="dataSelection"/>,
        /// <paramref name="selectedMetrics"/> & <paramref name="parent"/> <see cref="MetricDisplay"/>
        /// supplied.
        /// </summary>
        /// <param name="dataSelection">The <see cref="DataSelection"/> to initialize with.</param>
        /// <param name="selectedMetrics">The metrics to initialize with.</param>
        /// <param name="parent">the parent this class exists within.</param>
        /// <param name="cutOff">The number of seconds of regions to exclude.  0 indicates that all
        /// regions are to be included, -1 indicates that the average lap length will be used.</param>
        public LapDataSelectionItem( DataSelection dataSelection, QuantifiedName[] selectedMetrics, MetricDisplay parent, int cutOff )
            : base( dataSelection, selectedMetrics, parent )
        {
            // Runs before m_regions is assigned; MarkRegionsDirty only flags the regions, so
            // nothing reads m_regions yet.
            SetCutOff( cutOff );
            m_regions = dataSelection.TimeRegions;
            m_regions.Changed += RegionsChanged;
            m_regions.Terminating += RegionsTerminating;
        }

        /// <summary>
        /// Sets the cutoff time to use.
        /// </summary>
        /// <remarks><paramref name="seconds"/> 0 is all, or -1 is the average</remarks>
        /// <param name="seconds">The minimum number of seconds to include.</param>
        public void SetCutOff( int seconds )
        {
            // Stored in ticks of 100 ns, so 30 s gives 300,000,000. Zero uses MinValue so every
            // region passes; MaxValue marks that the average is still to be computed.
            if ( 0 == seconds )
                m_cutOffTime = long.MinValue;
            else if ( -1 == seconds )
                m_cutOffTime = long.MaxValue;
            else
                m_cutOffTime = seconds * 10000000L;

            m_cutOff = seconds;
            MarkRegionsDirty();
        }

        /// <summary>
        /// Releases all resources.
        /// </summary>
        public override void Dispose()
        {
            if ( m_regions != null )
            {
                m_regions.Changed -= RegionsChanged;
                m_regions.Terminating -= RegionsTerminating;
                m_regions = null;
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
            if ( m_regions != null )
            {
                int count = m_regions.Count;
                // The average cutoff is worked out once and then cached in m_cutOffTime;
                // RegionsChanged resets the marker when the mode is -1.
                if ( m_cutOffTime == long.MaxValue )
                {
                    m_cutOffTime = long.MinValue;
                    // With fewer than 5 regions, none are dropped; for example, laps of 90, 92,
                    // 60, 91 and 92 s average 85 s, so only the 60 s lap is dropped.
                    if ( count >= 5 )
                    {
                        // Determine the average length of regions - this will be used as a cut off
                        long totalLength = 0;
                        for ( int index = 0; index < count; index++ )
                        {
                            TimeRegion region = m_regions[ index ];
                            totalLength += region.End - region.Start;
                        }
                        m_cutOffTime = totalLength / count;
                    }
                }

                regionCount = 0;
                for ( int index = 0; index < count; index++ )
                {
                    TimeRegion region = m_regions[ index ];
                    // The test is strict, so a region exactly as long as the cutoff is left out.
                    // The same test must appear in both passes so the array sizes match.
                    if ( ( region.End - region.Start ) > m_cutOffTime )
                        regionCount++;
                }

                names = new string[ regionCount, 1 ];
                regions = new TimeRegion[ regionCount ];

                int regionIndex = 0;
                for ( int index = 0; index < count; index++ )
                {
                    TimeRegion region = m_regions[ index ];
                    if ( ( region.End - region.Start ) > m_cutOffTime )
                    {
                        names[ regionIndex, 0 ] = region.Description;
                        regions[ regionIndex ] = region;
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
                // Returning false makes every value NaN while still showing a single "No Regions"
                // row.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Called when the Outing for the <see cref="DataSelection"/> has changed.
        /// </summary>
        /// <param name="sender">The object initiating the event.</param>
        /// <param name="e">The event arguments associated with the change.</param>
        protected override void DataSelectionOutingChanged( object sender, System.EventArgs e )
        {
            // An outing change also changes the lap regions, so they are marked dirty before the
            // caption is reset.
            MarkRegionsDirty();

            base.DataSelectionOutingChanged( sender, e );
        }

        #region Privates

        private void RegionsChanged( object sender, System.EventArgs e )
        {
            if ( m_cutOff == -1 )
                m_cutOffTime = long.MaxValue;
            MarkRegionsDirty();
        }

        private void RegionsTerminating( object sender, System.EventArgs e )
        {
            if ( m_regions != null )
            {
                m_regions.Changed -= RegionsChanged;
                m_regions.Terminating -= RegionsTerminating;
                m_regions = null;
            }
            MarkRegionsDirty();
        }

        #endregion Privates

        #region  Variables

        private TimeRegions m_regions;
        private int m_cutOff;
        private long m_cutOffTime;

        #endregion
    }
}
