/*
 * Computes a channel that places each sample at a position along a map, counting laps, so that
 * each time region (lap) adds one map length to the value. For each dirty range of a data block,
 * CalculateBlock finds the time region of the first usable sample. It then either matches GPS
 * position and altitude against the map through MapDistanceMaths, when a track or datum map is
 * valid, or scales the distance channel linearly over the lap. Matching runs sample by sample and
 * keeps the last placed value, its index and its time in shared fields, filling gaps between
 * placed samples by time interpolation. Changes to the settings, the map data or the time regions
 * trigger recalculation, and the task and data selection subscriptions are attached when the
 * selection changes and dropped when either one terminates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Models;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox
{

    #region MapDistanceChannel

    /// <summary>
    /// Math channel whose values are lap-cumulative map distances derived from four source channels
    /// and a map provider.
    /// </summary>
    internal class MapDistanceChannel : MathChannel
    {

        #region Constructor

        /// <summary>
        /// Passes all five sources to the base, then validates each argument, subscribes to map and
        /// settings changes, and pushes the current map points into the maths before registering
        /// CalculateBlock as the handler for invalid blocks.
        /// </summary>
        public MapDistanceChannel(
            Channel altitude, 
            Channel distance, 
            Channel latitude, 
            Channel longitude, 
            MapDataProvider mapDataProvider,
            IMapSettings mapSettings)
            : base(new DataProvider[] { altitude, distance, latitude, longitude, mapDataProvider })
        {
            if (altitude == null) { throw new ArgumentNullException("altitude"); }
            if (distance == null) { throw new ArgumentNullException("distance"); }
            if (latitude == null) { throw new ArgumentNullException("latitude"); }
            if (longitude == null) { throw new ArgumentNullException("longitude"); }
            if (mapDataProvider == null) { throw new ArgumentNullException("mapDataProvider"); }
            if (mapSettings == null) { throw new ArgumentNullException("mapSettings"); }

            m_altitude = altitude;
            m_distance = distance;
            m_latitude = latitude;
            m_longitude = longitude;

            m_mapDataProvider = mapDataProvider;
            // Map data changes rebuild the maths map, so later block calculations match against
            // the new points.
            m_mapDataProvider.DataChanged += this.m_mapDataProvider_DataChanged;

            m_mapSettings = mapSettings;
            // All four weight and limit settings share one handler, which batches them into a
            // single deferred data-changed notification.
            m_mapSettings.InlineDisplacementWeightChanged += this.m_mapSettings_SettingsChanged;
            m_mapSettings.DifferenceInMapDistanceWeightChanged += this.m_mapSettings_SettingsChanged;
            m_mapSettings.MaxAllowedChangeInMapDistanceChanged += this.m_mapSettings_SettingsChanged;
            m_mapSettings.PerpendicularDisplacmentWeightChanged += this.m_mapSettings_SettingsChanged;

            distance.Key = true;

            m_mapDistanceMaths = new MapDistanceMaths(mapSettings);
            // Must run after m_mapDistanceMaths is created, because UpdateMathsMap writes into it.
            this.UpdateMathsMap();

            // From here the base calls CalculateBlock for each block range that needs recomputing.
            base.SetInvalidBlockHandler(this.CalculateBlock);
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Unsubscribes from the map provider and the settings so they no longer call into this
        /// channel, and disposes the maths object created in the constructor; the source channels
        /// are only dereferenced, not disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_altitude = null;
                m_distance = null;
                m_latitude = null;
                m_longitude = null;

                if (m_mapDataProvider != null)
                {
                    m_mapDataProvider.DataChanged -= this.m_mapDataProvider_DataChanged;
                    m_mapDataProvider = null;
                }

                if (m_mapDistanceMaths != null)
                {
                    m_mapDistanceMaths.Dispose();
                    m_mapDistanceMaths = null;
                }

                if (m_mapSettings != null)
                {
                    m_mapSettings.InlineDisplacementWeightChanged -= this.m_mapSettings_SettingsChanged;
                    m_mapSettings.DifferenceInMapDistanceWeightChanged -= this.m_mapSettings_SettingsChanged;
                    m_mapSettings.MaxAllowedChangeInMapDistanceChanged -= this.m_mapSettings_SettingsChanged;
                    m_mapSettings.PerpendicularDisplacmentWeightChanged -= this.m_mapSettings_SettingsChanged;
                    m_mapSettings = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Member Data


        /// <summary>
        /// Task of the current data selection; its Terminating event tears down both the task and
        /// selection subscriptions.
        /// </summary>
        private Task m_task;

        private DataSelection m_dataSelection;



        /// <summary>
        /// Lap time regions of the current data selection, read again at the start of each
        /// CalculateBlock.
        /// </summary>
        private TimeRegions m_timeRegions;

        /// <summary>
        /// Index of the first region that ends after the first data sample; that region counts as
        /// lap zero for map distance offsets.
        /// </summary>
        private int? m_firstRegionIndex;


        private Channel m_altitude;

        private Channel m_distance;

        private Channel m_latitude;

        private Channel m_longitude;


        private IMapSettings m_mapSettings;

        private bool m_mapSettingsUpdating;

        private MapDataProvider m_mapDataProvider;

        /// <summary>
        /// Map length added per lap; it is read from the provider only when the first block is
        /// calculated from its first sample.
        /// </summary>
        private double m_mapLength;


        /// <summary>
        /// Cached data blocks of this channel; FindBestMatchInFutureBlocks temporarily swaps
        /// m_times to other blocks and restores it afterwards.
        /// </summary>
        private IDataBlocks m_blocks;

        private int m_blockIndex;

        private ITimeArray m_times;

        /// <summary>
        /// Region (lap) containing m_time. The fields below hold its map distance bounds (lap index
        /// × map length, and one map length beyond) and the distance channel values at its start
        /// and end; the track length is the difference of those two values.
        /// </summary>
        private TimeRegion m_timeRegion;

        private double m_timeRegionStartMapDistance;

        private double m_timeRegionEndMapDistance;

        private double m_timeRegionStartDistance;

        private double m_timeRegionEndDistance;

        private double m_timeRegionTrackLength;

        /// <summary>
        /// Time of the sample being processed; UpdateTimeRegion and GetSourceValues both read it,
        /// so it must be set before either is called.
        /// </summary>
        private long m_time;


        /// <summary>
        /// Last placed sample: its index in the current block (-1 when it lies before the block),
        /// its value and its time. Interpolated fills start from here.
        /// </summary>
        private int m_previousMapDistanceIndex = -1;

        private double m_previousMapDistance;

        private long m_previousMapDistanceTime;


        private MapDistanceMaths m_mapDistanceMaths;


        #endregion

        #region Properties

        #region CanCompareTimeRegion

        /// <summary>
        /// True when a region is set and the maths accepts the region's track length for matching;
        /// otherwise samples are placed by scaled GPS circuit distance instead of by map matching.
        /// </summary>
        private bool CanCompareTimeRegion
        {
            get { return m_timeRegion != null && m_mapDistanceMaths.CanCompareDistances(m_timeRegionTrackLength); }
        }

        #endregion

        #endregion

        #region Methods

        #region Task and DataSelection

        /// <summary>
        /// Clears any old subscriptions first, then attaches to the new selection's task and to the
        /// selection itself; a selection without a task gets no subscriptions.
        /// </summary>
        private void HookupTask(DataSelection dataSelection)
        {
            UnhookTask();

            if (dataSelection != null && dataSelection.Task != null)
            {
                m_task = dataSelection.Task;
                m_task.Terminating += this.m_task_Terminating;

                this.HookupDataSelection(dataSelection);
            }
        }

        private void UnhookTask()
        {
            this.UnhookDataSelection();

            if (m_task != null)
            {
                m_task.Terminating -= this.m_task_Terminating;
                m_task = null;
            }
        }

        /// <summary>
        /// When the task ends, both the task and the selection subscriptions are removed.
        /// </summary>
        private void m_task_Terminating(object sender, EventArgs e)
        {
            this.UnhookTask();
        }

        /// <summary>
        /// Subscribes to termination and time region changes of the given selection, but only when
        /// the channel's DataSelection property is non-null.
        /// </summary>
        private void HookupDataSelection(DataSelection dataSelection)
        {
            this.UnhookDataSelection();

            if (this.DataSelection != null)
            {
                m_dataSelection = dataSelection;
                m_dataSelection.Terminating += this.m_dataSelection_Terminating;
                m_dataSelection.TimeRegionsChanged += this.m_dataSelection_TimeRegionsChanged;
            }
        }

        private void UnhookDataSelection()
        {
            if (m_dataSelection != null)
            {
                m_dataSelection.Terminating -= this.m_dataSelection_Terminating;
                m_dataSelection.TimeRegionsChanged -= this.m_dataSelection_TimeRegionsChanged;
                m_dataSelection = null;
            }
        }

        private void m_dataSelection_Terminating(object sender, EventArgs e)
        {
            this.UnhookDataSelection();
        }

        /// <summary>
        /// Region changes alter lap boundaries and offsets, so the whole channel is reported as
        /// changed.
        /// </summary>
        private void m_dataSelection_TimeRegionsChanged(object sender, EventArgs e)
        {
            this.OnDataChanged(this.DataChangedEventArgsHelper.GetDataChangedEventArgs(this));
        }

        #endregion

        #region CalculateBlock

        /// <summary>
        /// Seeds the previous-sample state from the sample before the dirty range: from this block,
        /// else from the last sample of the previous block, else zero at the range start time. That
        /// last case applies to the first block only and also reads the map length. The method then
        /// advances the start past samples outside any region and picks either map matching or
        /// distance scaling. If no sample in the range lies in a region, values are left untouched.
        /// </summary>
        private void CalculateBlock(MathDataBlock block, ref double[] values, int dirtyRangeStartIndex, int dirtyRangeEndIndex)
        {
            if (m_blocks != this.Data)
            {
                m_blocks = this.Data;
            }

            // Position of this block in the block list, needed to reach neighbouring blocks.
            var blockIndex = m_blocks.ToList().IndexOf(block);

            var times = block.Times;
            var startTime = times[dirtyRangeStartIndex];

            // Index -1 means the previous value lies in an earlier block or is the zero seed;
            // FillValuesUpTo treats -1 as "start at index 0".
            m_previousMapDistanceIndex = dirtyRangeStartIndex - 1;

            if (dirtyRangeStartIndex > 0)
            {
                m_previousMapDistance = block.Values[dirtyRangeStartIndex - 1];
                m_previousMapDistanceTime = block.Times[dirtyRangeStartIndex - 1];
            }
            else if (blockIndex > 0)
            {
                var previousBlock = m_blocks[blockIndex - 1];
                m_previousMapDistance = previousBlock.Values.LastOrDefault();
                m_previousMapDistanceTime = previousBlock.Times.LastOrDefault();
            }
            else
            {
                m_previousMapDistance = 0;
                m_previousMapDistanceTime = startTime;
                m_mapLength = m_mapDataProvider.Length;
            }

            m_blockIndex = blockIndex;
            m_times = times;
            m_time = startTime;

            m_timeRegions = this.DataSelection.TimeRegions;

            this.UpdateTimeRegion();

            // Skips samples that lie before the first region or between regions. For example, with
            // a region starting at time 500 and samples at 400, 450 and 500, the start moves to
            // index 2.
            while (m_timeRegion == null && dirtyRangeStartIndex < dirtyRangeEndIndex)
            {
                dirtyRangeStartIndex++;
                m_time = times[dirtyRangeStartIndex];
                this.UpdateTimeRegion();
            }

            if (m_timeRegion != null)
            {
                // Map matching needs a valid track or datum map; otherwise the position follows
                // the distance channel only.
                if (m_mapDataProvider.TrackMapValid || m_mapDataProvider.DatumMapValid)
                {
                    this.CalculateBlockFromSources(ref values, dirtyRangeStartIndex, dirtyRangeEndIndex);
                }
                else
                {
                    this.CalculateBlockFromDistance(ref values, dirtyRangeStartIndex, dirtyRangeEndIndex);
                }
            }
        }

        /// <summary>
        /// Walks the range sample by sample. In matchable laps it places samples by the best map
        /// match, accepting only matches that don't go backwards and interpolating the skipped
        /// samples. In unmatchable laps it scales GPS circuit distance instead. Crossing a region
        /// end closes out the old lap first. If the first sample is out of range of the map, the
        /// whole range falls back to CalculateBlockFromDistance.
        /// </summary>
        private void CalculateBlockFromSources(ref double[] values, int dirtyRangeStartIndex, int dirtyRangeEndIndex)
        {
            var completingFirstLocation = true;
            var currentLocationIsAccurate = true;
            var canCompareTimeRegion = this.CanCompareTimeRegion;
            var previousBestMatchIndex = 0;
            // True when the previous sample precedes the region start, so the first placed value
            // must come from the lap start rather than from a match.
            var needToFillFromBeginning = this.IsFirstSampleOfLap(dirtyRangeStartIndex);

            for (int valueIndex = dirtyRangeStartIndex; valueIndex <= dirtyRangeEndIndex; valueIndex++)
            {
                m_time = m_times[valueIndex];

                if (m_timeRegion != null)
                {
                    // Entering a new lap. The last region is never closed, because
                    // UpdateTimeRegion maps later times to it.
                    if (m_time >= m_timeRegion.End && m_timeRegion != m_timeRegions.Last())
                    {
                        this.FillValuesToEndOfPreviousTimeRegion(values, canCompareTimeRegion, valueIndex);
                        canCompareTimeRegion = this.CanCompareTimeRegion;

                        // Matching restarts at the beginning of the map for the new lap.
                        previousBestMatchIndex = 0;
                        needToFillFromBeginning = true;
                    }

                    this.GetSourceValues();

                    // Only the first sample's accuracy is checked; if it is off the map the loop
                    // stops and the range is recomputed from distance below.
                    if (completingFirstLocation)
                    {
                        currentLocationIsAccurate = m_mapDistanceMaths.CurrentLocationIsInRangeOfMap;
                        if (!currentLocationIsAccurate)
                        {
                            break;
                        }

                        completingFirstLocation = false;
                    }

                    // Reads as canCompare || (needToFill && previous != 0), so an unmatchable lap
                    // still takes its first value here when an earlier nonzero value exists.
                    if (canCompareTimeRegion || needToFillFromBeginning && m_previousMapDistance != 0)
                    {
                        double? mapDistance = null;
                        if (needToFillFromBeginning)
                        {
                            needToFillFromBeginning = false;

                            // A zero previous value means no earlier sample was placed, so the lap
                            // start plus the first location's map distance is used.
                            if (m_previousMapDistance == 0)
                            {
                                mapDistance = m_timeRegionStartMapDistance + m_mapDistanceMaths.MapDistanceAtFirstLocation;
                            }
                            else if (m_previousMapDistance == m_timeRegionStartMapDistance)
                            {
                                mapDistance = m_timeRegionStartMapDistance;
                            }
                            else
                            {
                                // Interpolates linearly in time from the previous value towards
                                // the lap start. For example: previous 900 at time 100, region
                                // start at time 200 with start map distance 1000, and a sample at
                                // time 150 give ratio 0.5 and a value of 950.
                                double ratio = (double)(m_time - m_previousMapDistanceTime) / (double)(m_timeRegion.Start - m_previousMapDistanceTime);
                                mapDistance = m_previousMapDistance + ratio * (m_timeRegionStartMapDistance - m_previousMapDistance);
                            }

                            values[valueIndex] = mapDistance.Value;
                            previousBestMatchIndex = 0;
                        }
                        else if (this.IsLastSampleOfLap(valueIndex, m_blockIndex))
                        {
                            // At the lap's last sample the value is the current location's map
                            // distance in this lap, never below the previous value, and the gap
                            // before it is filled by interpolation.
                            mapDistance = Math.Max(m_timeRegionStartMapDistance + m_mapDistanceMaths.MapDistanceAtCurrentLocation, m_previousMapDistance);
                            this.FillValuesUpTo(values, m_previousMapDistance, m_previousMapDistanceIndex, mapDistance.Value, valueIndex);
                            previousBestMatchIndex = m_mapDistanceMaths.MaxIndex;
                        }
                        else
                        {
                            var startOffset = m_timeRegionStartMapDistance;
                            int bestMatchIndex;
                            // Matching starts at the last matched index and passes the previous
                            // value relative to the lap start, so the result is an offset within
                            // the lap.
                            var bestMatch = m_mapDistanceMaths.GetBestMatchMapDistance(previousBestMatchIndex, m_previousMapDistance - m_timeRegionStartMapDistance, out bestMatchIndex);
                            mapDistance = bestMatch != null ? startOffset + bestMatch : null;
                            
                            // A match behind the previous value is rejected; the sample stays
                            // unset until a later forward match fills it by interpolation.
                            if (mapDistance != null && mapDistance >= m_previousMapDistance && mapDistance.HasValue)
                            {
                                this.FillValuesUpTo(values, m_previousMapDistance, m_previousMapDistanceIndex, mapDistance.Value, valueIndex);
                                previousBestMatchIndex = bestMatchIndex;
                            }
                            else
                            {
                                mapDistance = null;
                            }
                        }

                        if (mapDistance != null)
                        {
                            // Only accepted values advance the previous-sample state.
                            m_previousMapDistanceIndex = valueIndex;
                            m_previousMapDistance = mapDistance.Value;
                            m_previousMapDistanceTime = m_time;
                        }
                    }
                    else
                    {
                        // Unmatchable lap: converts the GPS circuit distance to a lap distance and
                        // adds the lap offset, then clamps the result so it never falls below the
                        // preceding value in the block.
                        values[valueIndex] = m_timeRegionStartMapDistance + m_mapDistanceMaths.GPSCircuitMapDistanceToDistance(m_mapDistanceMaths.CurrentLocation.Distance, m_timeRegionTrackLength);
                        if (valueIndex > 0 && values[valueIndex - 1] > values[valueIndex])
                        {
                            values[valueIndex] = values[valueIndex - 1];
                        }
                    }
                }
            }

            // An off-map first location discards the partial results and recomputes the whole
            // range from distance.
            if (!currentLocationIsAccurate)
            {
                this.CalculateBlockFromDistance(ref values, dirtyRangeStartIndex, dirtyRangeEndIndex);
                return;
            }

            // Fill remainder of values.
            if (m_previousMapDistanceIndex < dirtyRangeEndIndex)
            {
                // Samples after the last accepted match need an end value. That value is searched
                // for ahead, possibly in later blocks, and the gap is then interpolated.
                double endMapDistance = this.FindBestMatchInFutureBlocks(dirtyRangeEndIndex, previousBestMatchIndex);
                this.FillValuesUpTo(values, m_previousMapDistance, m_previousMapDistanceIndex, endMapDistance, dirtyRangeEndIndex);
            }
        }

        /// <summary>
        /// Called on the first sample of a new lap, before the region fields are switched. It saves
        /// the old lap's bounds, moves to the new region, closes out the old lap's tail up to
        /// valueIndex - 1, and records that sample as the previous one.
        /// </summary>
        private void FillValuesToEndOfPreviousTimeRegion(double[] values, bool canCompareTimeRegion, int valueIndex)
        {
            var previousTimeRegionStartMapDistance = m_timeRegionStartMapDistance;
            var previousTimeRegionEndMapDistance = m_timeRegionEndMapDistance;
            var previousPrevTimeRegionTrackLength = m_timeRegionTrackLength;

            this.UpdateTimeRegion();

            if (!canCompareTimeRegion)
            {
                // Old lap no longer than the map: the unplaced tail is shifted by the gap between
                // the lap end and the last value, so the lap ends exactly at its end map distance.
                // For example, a lap end of 2000 with a last value of 1980 adds 20 to the samples
                // after the previous index.
                if (previousPrevTimeRegionTrackLength <= m_mapLength)
                {
                    var endOffset = previousTimeRegionEndMapDistance - values[valueIndex - 1];

                    if (endOffset != 0)
                    {
                        for (int i = m_previousMapDistanceIndex + 1; i < valueIndex; i++)
                        {
                            values[i] += endOffset;
                        }
                    }
                }
                else
                {
                    // Longer lap: the tail is overwritten by a straight time interpolation from
                    // the lap start to the lap end.
                    values[m_previousMapDistanceIndex + 1] = previousTimeRegionStartMapDistance;
                    this.FillValuesUpTo(values, previousTimeRegionStartMapDistance, m_previousMapDistanceIndex + 1, previousTimeRegionEndMapDistance, valueIndex - 1);
                }
            }
            else if (m_previousMapDistanceIndex < valueIndex - 1)
            {
                // Matchable lap with unplaced samples at its end: they are interpolated from the
                // last match to the lap end.
                this.FillValuesUpTo(values, m_previousMapDistance, m_previousMapDistanceIndex, previousTimeRegionEndMapDistance, valueIndex - 1);
            }

            // The sample before the new lap becomes the anchor for interpolation in the new lap.
            m_previousMapDistanceIndex = valueIndex - 1;
            m_previousMapDistance = values[m_previousMapDistanceIndex];
            m_previousMapDistanceTime = m_times[m_previousMapDistanceIndex];
        }

        /// <summary>
        /// Searches the samples after the range, in this and later blocks, for the lap's last
        /// sample or the first forward match, then interpolates back to the time of the dirty range
        /// end. For example: previous 500 at time 10, a match of 700 at time 30 and a range end at
        /// time 20 give 600. With neither found, it returns the lap end map distance. m_times is
        /// restored, while m_time and the maths' current location stay at the last searched sample.
        /// </summary>
        private double FindBestMatchInFutureBlocks(int dirtyRangeEndIndex, int previousBestMatchIndex)
        {
            var isLastSampleOfLap = false;

            double? bestMatchMapDistance = null;

            int searchStartIndex = dirtyRangeEndIndex + 1;

            var dirtyRangeEndTime = m_times[dirtyRangeEndIndex];

            var valueTimesBackup = m_times;
            for (var blockIndex = m_blockIndex; blockIndex < m_blocks.Count; blockIndex++)
            {
                m_times = m_blocks[blockIndex].Times;
                for (var searchIndex = searchStartIndex; searchIndex < m_times.Count; searchIndex++)
                {
                    m_time = m_times[searchIndex];

                    if (m_timeRegion != null)
                    {
                        // Stops at the lap end; the check after the inner loop then ends the block
                        // loop too.
                        if (m_time > m_timeRegion.End)
                        {
                            break;
                        }

                        this.GetSourceValues();

                        if (this.IsLastSampleOfLap(searchIndex, blockIndex))
                        {
                            // The lap's last sample is used directly, without scaling back to the
                            // range end time.
                            bestMatchMapDistance = Math.Max(m_timeRegionStartMapDistance + m_mapDistanceMaths.MapDistanceAtCurrentLocation, m_previousMapDistance);
                            isLastSampleOfLap = true;
                            break;
                        }

                        var startOffset = m_timeRegionStartMapDistance;
                        int bestMatchIndex;
                        var bestMatch = m_mapDistanceMaths.GetBestMatchMapDistance(previousBestMatchIndex, m_previousMapDistance - m_timeRegionStartMapDistance, out bestMatchIndex);
                        bestMatchMapDistance = bestMatch != null ? startOffset + bestMatch : null;

                        if (bestMatchMapDistance != null && bestMatchMapDistance >= m_previousMapDistance && bestMatchMapDistance.HasValue)
                        {
                            double timeDiff = m_times[searchIndex] - m_previousMapDistanceTime;
                            var ratio = (dirtyRangeEndTime - m_previousMapDistanceTime) / timeDiff;
                            var mapDistance = bestMatchMapDistance.Value - m_previousMapDistance;
                            bestMatchMapDistance = m_previousMapDistance + ratio * mapDistance;

                            isLastSampleOfLap = true;
                            break;
                        }
                    }
                }

                if (m_timeRegion != null && m_time > m_timeRegion.End)
                {
                    break;
                }

                // Later blocks are searched from their first sample.
                searchStartIndex = 0;
            }

            if (!isLastSampleOfLap)
            {
                bestMatchMapDistance = m_timeRegionEndMapDistance;
            }

            m_times = valueTimesBackup;

            return bestMatchMapDistance.Value;
        }

        /// <summary>
        /// True when the sample before valueIndex (in this block, or the previous block's last
        /// sample) lies before the region start; the first sample of all data counts as first.
        /// </summary>
        private bool IsFirstSampleOfLap(int valueIndex)
        {
            bool isFirstSampleOfLap;

            if (valueIndex > 0)
            {
                isFirstSampleOfLap = m_times[valueIndex - 1] < m_timeRegion.Start;
            }
            else if (m_blockIndex > 0)
            {
                isFirstSampleOfLap = m_blocks[m_blockIndex - 1].Times.Last() < m_timeRegion.Start;
            }
            else
            {
                isFirstSampleOfLap = true;
            }

            return isFirstSampleOfLap;
        }

        /// <summary>
        /// True when the following sample (in this block, or the next block's first sample) lies at
        /// or after the region end; the last sample of all data also counts. It reads m_times, so
        /// blockIndex must match the block whose times are loaded.
        /// </summary>
        private bool IsLastSampleOfLap(int valueIndex, int blockIndex)
        {
            bool isLastSampleOfLap;

            if (valueIndex < m_times.Count - 1)
            {
                isLastSampleOfLap = m_times[valueIndex + 1] >= m_timeRegion.End;
            }
            else if (blockIndex < m_blocks.Count - 1)
            {
                isLastSampleOfLap = m_blocks[blockIndex + 1].Times[0] >= m_timeRegion.End;
            }
            else
            {
                isLastSampleOfLap = true;
            }

            return isLastSampleOfLap;
        }

        /// <summary>
        /// Reads all four sources at m_time and sets the maths' current location, with distance
        /// converted into lap-relative GPS circuit map distance. Throws if any source has no value
        /// at that time.
        /// </summary>
        private void GetSourceValues()
        {
            var altitude = 0d;
            var distance = 0d;
            var latitude = 0d;
            var longitude = 0d;

            if (!m_altitude.GetValueAtTime(m_time, ref altitude) ||
                !m_distance.GetValueAtTime(m_time, ref distance) ||
                !m_latitude.GetValueAtTime(m_time, ref latitude) ||
                !m_longitude.GetValueAtTime(m_time, ref longitude))
            {
                throw new ArgumentOutOfRangeException();
            }

            var mapDistance = m_mapDistanceMaths.DistanceToGPSCircuitMapDistance(distance - m_timeRegionStartDistance, m_timeRegionTrackLength);
            // Multiplying by 180/π converts the latitude and longitude readings from radians to
            // degrees.
            var trackPoint = new MapLocationModel(m_time, mapDistance, latitude * 57.29577951308232, longitude * 57.29577951308232, altitude, 0);

            m_mapDistanceMaths.CurrentLocation = trackPoint;
        }

        /// <summary>
        /// Finds the region containing m_time, taking the last one if several overlap, or the last
        /// region when m_time is past every region; a time before or between regions leaves it
        /// null. It then derives the lap's map offsets and distance bounds.
        /// </summary>
        private void UpdateTimeRegion()
        {
            m_timeRegion = m_timeRegions.LastOrDefault(region => region.Start <= m_time && region.End >= m_time);

            if (m_timeRegion == null && m_timeRegions.Any() && m_time > m_timeRegions.Last().End)
            {
                m_timeRegion = m_timeRegions.Last();
            }

            if (m_timeRegion != null)
            {
                var regionList = m_timeRegions.ToList();
                var regionIndex = regionList.IndexOf(m_timeRegion);
                // Needs m_blocks to be set and non-empty; CalculateBlock assigns it first.
                var firstDataTime = m_blocks[0].Times[0];
                var firstRegionIndex = regionList.FindIndex(region => region.End > firstDataTime);
                m_firstRegionIndex = firstRegionIndex >= 0 ? firstRegionIndex : regionIndex;

                // Each lap adds one map length. The first region reaching the data becomes lap zero, so the
                // third region after it starts at 2 × map length.
                m_timeRegionStartMapDistance = (regionIndex - m_firstRegionIndex.Value) * m_mapLength;
                m_timeRegionEndMapDistance = m_timeRegionStartMapDistance + m_mapLength;

                // The distance at the region bounds, interpolated linearly, gives this lap's track
                // length.
                m_distance.GetValueAtOrNearestToTime(m_timeRegion.Start, InterpolationMode.Linear, out m_timeRegionStartDistance);
                m_distance.GetValueAtOrNearestToTime(m_timeRegion.End, InterpolationMode.Linear, out m_timeRegionEndDistance);

                m_timeRegionTrackLength = m_timeRegionEndDistance - m_timeRegionStartDistance;
            }
        }

        /// <summary>
        /// Linearly interpolates by time the samples strictly between startIndex and endIndex, then
        /// sets endIndex to endValue. A startIndex of -1 sets index 0 to the start value and
        /// interpolates from there. For example: times 0, 10, 20 and 40, a start of 100 at index 0
        /// and an end of 200 at index 3 give indices 1 and 2 the values 125 and 150.
        /// </summary>
        private void FillValuesUpTo(double[] values, double startValue, int startIndex, double endValue, int endIndex)
        {
            if (startIndex == -1)
            {
                startIndex = 0;
                if (values.Length > 0) { values[startIndex] = startValue; }
            }

            if (startIndex < endIndex - 1)
            {
                var startTime = m_times[startIndex];
                double timeDiff = m_times[endIndex] - startTime;
                var valueDiff = endValue - startValue;

                for (int i = startIndex + 1; i < endIndex; i++)
                {
                    var ratio = (m_times[i] - startTime) / timeDiff;
                    values[i] = startValue + ratio * valueDiff;
                }
            }

            values[endIndex] = endValue;
        }

        /// <summary>
        /// Places each sample by scaling its distance within the lap to the map length: lap offset
        /// + (distance − lap start distance) × map length / lap track length. For example, map
        /// length 3000, lap track length 3100 and 1550 into lap 1 give 3000 + 1500 = 4500. Samples
        /// outside any region are left unchanged.
        /// </summary>
        private void CalculateBlockFromDistance(ref double[] values, int dirtyRangeStartIndex, int dirtyRangeEndIndex)
        {
            for (int valueIndex = dirtyRangeStartIndex; valueIndex <= dirtyRangeEndIndex; valueIndex++)
            {
                m_time = m_times[valueIndex];

                var distance = 0d;
                if (!m_distance.GetValueAtTime(m_time, ref distance))
                {
                    throw new ArgumentOutOfRangeException();
                }

                // The region is looked up again only when there is none yet or the sample has
                // passed its end.
                if (m_timeRegion == null || m_time > m_timeRegion.End)
                {
                    this.UpdateTimeRegion();
                }

                if (m_timeRegion != null)
                {
                    values[valueIndex] = m_timeRegionStartMapDistance + (distance - m_timeRegionStartDistance) * m_mapLength / m_timeRegionTrackLength;
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Coalesces bursts of settings changes: the first change queues one background-priority
        /// data-changed notification on the current dispatcher, and later changes are ignored until
        /// it runs.
        /// </summary>
        private void m_mapSettings_SettingsChanged(object sender, EventArgs e)
        {
            if (!m_mapSettingsUpdating)
            {
                m_mapSettingsUpdating = true;
                Dispatcher.CurrentDispatcher.InvokeAsync(() =>
                {
                    this.OnDataChanged(this.DataChangedEventArgsHelper.GetDataChangedEventArgs(this));
                    m_mapSettingsUpdating = false;
                },
                DispatcherPriority.Background);
            }
        }

        private void m_mapDataProvider_DataChanged(object sender, DataChangedEventArgs e)
        {
            this.UpdateMathsMap();
        }

        /// <summary>
        /// Feeds the provider's point locations and length to the maths; when Points is null, an
        /// empty list is passed.
        /// </summary>
        private void UpdateMathsMap()
        {
            var distancePoints = m_mapDataProvider.Points != null ? m_mapDataProvider.Points.Select(point => point.Location).ToList() : new List<MapLocationModel>();
            m_mapDistanceMaths.UpdateMap(distancePoints, m_mapDataProvider.Length);
        }

        #endregion


        /// <summary>
        /// Clones the source channels and the map provider but shares the same settings object.
        /// </summary>
        public override object Clone()
        {
            return new MapDistanceChannel(
                m_altitude.Clone() as Channel, 
                m_distance.Clone() as Channel, 
                m_latitude.Clone() as Channel, 
                m_longitude.Clone() as Channel, 
                m_mapDataProvider.Clone() as MapDataProvider,
                m_mapSettings);
        }

        /// <summary>
        /// Subscriptions to the old selection are dropped before the base switches it.
        /// </summary>
        protected override void DataSelectionChanging()
        {
            this.UnhookDataSelection();
            base.DataSelectionChanging();
        }

        /// <summary>
        /// The base stores the new selection first, so that HookupDataSelection's DataSelection
        /// check sees it.
        /// </summary>
        protected override void DataSelectionChanged(DataSelection newDataSelection)
        {
            base.DataSelectionChanged(newDataSelection);
            this.HookupTask(newDataSelection);
        }
        #endregion
    }

    #endregion
}
