using System;
using System.Collections.Generic;
using System.Linq;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox
{
    /// <summary>
    /// Calculates the time delta of a channel relative to a datum lap.
    /// </summary>
    public class TimeDelta : CustomBlocksMathChannel
    {
        /// <summary>
        /// Source order must match the array passed to the base constructor: time, lap distance,
        /// then the datum distance channel.
        /// </summary>
        private const int LapDistanceSourceIndex = 0;
        private const int CurrentSourceIndex = 1;
        private const int DatumSourceIndex = 2;

        private Task m_task;
        private DataSelection m_datumDataSelection;
        private Channel m_currentDistance;
        private DatumDistanceChannel m_datumDistance;
        private bool m_datumDistancesDirty = true;
        private long m_datumStartTime;
        private double m_datumStartDistance;
        private double m_datumLength;

        public TimeDelta()
            : base(new DataProvider[] { Channel.GetCommonChannel(CommonChannel.Time),
                                        Channel.GetCommonChannel(CommonChannel.LapDistance),
                                        new DatumDistanceChannel() })
        {
            // Source 1 is lap distance of the current selection and source 2 is the same channel
            // bound to the datum lap's selection.
            m_currentDistance = (Channel)Sources[CurrentSourceIndex];
            m_datumDistance = (DatumDistanceChannel)Sources[DatumSourceIndex];
            
            // Every invalid block is filled by CalculateBlock, and results are cached until
            // invalidated.
            SetInvalidBlockHandler(CalculateBlock);

            this.CacheResults = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing releases the handlers held by the task and the datum selection, so
                // the disposed instance is no longer called back.
                UnsubscribeFromDatumDataSelection();
                UnsubscribeFromTask();
                m_currentDistance = null;
                m_datumDistance = null;
            }
            base.Dispose(disposing);
        }

        public override object Clone()
        {
            // The clone starts fresh, with no task or datum subscriptions; they are set up when a
            // data selection is assigned.
            return new TimeDelta();
        }

        protected override bool GetSourceChannelsDataBlocks(out List<DataBlock>[] aSources, out int nKeyIndex,
                                                            long minTime, long maxTime)
        {
            // Only the lap distance blocks are kept, so output samples are keyed on the lap
            // distance sample times.
            bool ret = base.GetSourceChannelsDataBlocks(out aSources, out nKeyIndex, minTime, maxTime);
            if (ret)
            {
                // Only interested in the first source, whose times the time deltas are calculated
                // for.
                aSources = new List<DataBlock>[] { aSources[LapDistanceSourceIndex] };
            }
            return ret;
        }

        protected override void GetRawChannelDependencies(ref List<Channel> aDependencies)
        {
            aDependencies.AddRange(Sources.Cast<Channel>());
        }

        protected override void DataSelectionChanging()
        {
            UnsubscribeFromTask();
            base.DataSelectionChanging();
        }

        protected override void DataSelectionChanged(DataSelection newDataSelection)
        {
            base.DataSelectionChanged(newDataSelection);
            SubscribeToTask();
        }

        protected override void LapMarkersChannelDataTimesChanged(object sender, TimesChangedEventArgs e)
        {
            // We don't use lap markers directly, but changes to them will affect our descendents, i.e.: calculators using us for graphing, etc...
            OnDataChanged(DataChangedEventArgsHelper.GetDataChangedEventArgs(this));
            
            base.LapMarkersChannelDataTimesChanged(sender, e);
        }


        /// <summary>
        /// Only a change in the datum distance channel marks the cached datum range dirty;
        /// DataChanged is not raised here because the base call follows.
        /// </summary>
        protected override void SourceStateChanged(object sender, StateChangedEventArgs e)
        {
            // Source changes or more precisely, the state of a source channel changing (Create, Update & Destroy
            // events for ChannelAccess sources), will result in exactly the same range of times being dirty in us.
            // That is to say, we do not need to recalculate ourselves over a different range of data since these events
            // pertain to the curent time-span and nothing else.
            if (sender == m_datumDistance)
            {
                // The exception is when our datum changes. In that case, all of our data is dirty.
                InvalidateDatumDistances(false);
            }
            base.SourceStateChanged(sender, e);
        }

        protected override void SourceDataChanged(object sender, DataChangedEventArgs e)
        {
            // The region on which we depend may be different to the source we are dependent upon. This occurs
            // when our data selection changes (i.e.: we are moved to a different place on the timeline), but 
            // our source channel has the same data selection. E.g.
            // 
            // *** Data selections ***
            //          h----------|||||------h   (outing)
            //  (section)  |||||
            //
            // *** Source dependencies ***
            // Channel A (lap distance):
            //                    ||||||V||
            // Channel B (delta):      ||||||
            //
            // If the data selection were to change to the right, (regardless of whether the times overlap, or not)
            // then the selection on which Channel B skeletonises its online behaviour will change. As it is
            // skeletonising Channel A's dependence on the datum distances (Channel C), and Channel A has not changed
            // its region of data (as we observe it with DataSelection.EntireOuting), we would not observe a change
            // on Channel A in the right-most region that we now depend upon. However, since our DataSelection has changed,
            // we map our entire data selection to Channel A's DataSelection.EntireOuting (ignoring the event args with
            // which Channel A raises the DataChanged event), as we should.
            // The need to map also likely to be the case when the effect that a channel has on its descendents is real-time as well.
            TimeRegion region = e.Region;
            // A datum change affects every sample, so the whole outing is passed on rather than
            // the reported region.
            if (sender == m_datumDistance)
            {
                InvalidateDatumDistances(false);  // note: we don't raise data changed yet, as we need the times of our source (lap distance channel)
                region = TimeRegion.EntireOuting; // for clarity, even though our base class implementation would do this
            }
            base.SourceDataChanged(sender, DataChangedEventArgsHelper.GetDataChangedEventArgs(e.Originator, region.Start, region.End));
        }

        protected override void CheckDataSelectionsAreTheSame(DataSelection dataSelection)
        {
            // no-op - see DataSelection virtual functions comments
        }

        /// <summary>
        /// Resubscribing always drops the old datum selection first, so handlers are never attached
        /// twice.
        /// </summary>
        private void SubscribeToDatumDataSelection()
        {
            UnsubscribeFromDatumDataSelection();

            // A negative DatumIndex means no datum lap is chosen; the datum channel then gets a
            // null selection and the deltas stay uncalculated.
            if (m_task != null && m_task.DatumIndex >= 0)
            {
                m_datumDataSelection = m_task.DataSelections[m_task.DatumIndex];
                if (m_datumDataSelection != null)
                {
                    m_datumDataSelection.Terminating += m_datumDataSelection_Terminating;
                    m_datumDataSelection.TimesChanged += m_datumDataSelection_TimesChanged; 
                }
            }
            if (m_datumDistance != null)
            {
                m_datumDistance.SetDataSelection(m_datumDataSelection);
            }

            // Raising DataChanged here makes dependants recalculate against the new datum.
            InvalidateDatumDistances(true);
        }

        private void UnsubscribeFromDatumDataSelection()
        {
            if (m_datumDataSelection != null)
            {
                m_datumDataSelection.Terminating -= m_datumDataSelection_Terminating;
                m_datumDataSelection.TimesChanged -= m_datumDataSelection_TimesChanged;
                m_datumDataSelection = null;
            }
        }
        void m_datumDataSelection_TimesChanged(object sender, EventArgs e)
        {
            InvalidateDatumDistances(true);
        }

        void m_datumDataSelection_Terminating(object sender, EventArgs e)
        {
            // After the datum selection ends, m_datumDataSelection is null, so
            // UpdateDatumDistances fails and no values are written.
            UnsubscribeFromDatumDataSelection();

            InvalidateDatumDistances(true);
        }

        /// <summary>
        /// The task is taken from the current data selection; subscribing to the datum always
        /// follows, even with no task, so the datum channel is reset.
        /// </summary>
        private void SubscribeToTask()
        {
            UnsubscribeFromTask();
            if (DataSelection != null)
            {
                m_task = DataSelection.Task;
                if (m_task != null)
                {
                    m_task.Terminating += m_task_Terminating;
                    m_task.DatumChanged += m_task_DatumChanged;
                }
            }

            SubscribeToDatumDataSelection();
        }

        private void UnsubscribeFromTask()
        {
            if (m_task != null)
            {
                m_task.Terminating -= m_task_Terminating;
                m_task.DatumChanged -= m_task_DatumChanged;
                m_task = null;
            }
        }

        void m_task_DatumChanged(object sender, EventArgs e)
        {
            // SubscribeToDatumDataSelection already invalidates and raises DataChanged, so the
            // second call here raises it a second time.
            SubscribeToDatumDataSelection();
            InvalidateDatumDistances(true);
        }

        void m_task_Terminating(object sender, EventArgs e)
        {
            UnsubscribeFromTask();
        }

        private void InvalidateDatumDistances(bool raiseDataChanged)
        {
            m_datumDistancesDirty = true;
            if (raiseDataChanged)
            {
                OnDataChanged(DataChangedEventArgsHelper.GetDataChangedEventArgs(this));
            }
        }

        /// <summary>
        /// Returns true only when the datum start time, start distance and length are valid; the
        /// flag is set dirty first so any failed lookup leaves it dirty.
        /// </summary>
        private bool UpdateDatumDistances()
        {
            m_datumDistancesDirty = true;

            // Iff we are within somewhere a datum lap, from the next datum after our start time
            // to the previous datum before our end time, we will be in the datum lap:
            if (DataSelection != null && m_datumDataSelection != null)
            {
                if (DataSelection != m_datumDataSelection)
                {
                    // Convert our start and end-times to datum distances
                    m_datumStartTime = m_datumDataSelection.StartTime;
                    double startDistance = double.NaN;
                    // If no datum sample is at the selection start, the next sample is used and
                    // m_datumStartTime moves forward to it.
                    bool startFromDatum = m_datumDistance.GetValueAtTime(m_datumStartTime, ref startDistance) || m_datumDistance.GetNextValue(ref m_datumStartTime, ref startDistance);

                    long endTime = m_datumDataSelection.EndTime;
                    double endDistance = double.NaN;
                    // The end falls back to the previous sample, so both ends lie inside the datum
                    // selection.
                    bool endFromDatum = m_datumDistance.GetValueAtTime(endTime, ref endDistance) || m_datumDistance.GetPreviousValue(ref endTime, ref endDistance);

                    if (startFromDatum && endFromDatum)
                    {
                        // For example, datum distances 120 m at the start and 5,320 m at the end
                        // give a length of 5,200 m.
                        m_datumLength = endDistance - startDistance; // Should never be negative (start should never be before end)

                        // Push start back to start of lap, thereby calibrating our time-deltas to the beginning
                        // of the datum lap - relative to our datum distance - and not relative to our beginning:
                        m_datumStartDistance = startDistance;

                        // Now we have a valid datum distance range.
                        m_datumDistancesDirty = false;
                    }
                }
                else
                {
                    // If our data selection is the datum lap itself, no need to consult the datum distances.
                    m_datumDistancesDirty = false;
                }
            }
            return !m_datumDistancesDirty;
        }

        private void CalculateBlock(MathDataBlock block, ref double[] values, int dirtyRangeStartIndex, int dirtyRangeEndIndex)
        {
            if (UpdateDatumDistances())
            {
                // With reference equality of the selections the current lap is the datum, so every
                // delta is zero.
                if (DataSelection == m_datumDataSelection)
                {
                    // No need to search, our time delta is zero where our data selection is the same as our datum lap:
                    for (int i = dirtyRangeStartIndex; i <= dirtyRangeEndIndex; ++i)
                    {
                        values[i] = 0.0;
                    }
                }
                else
                {
                    long time = block.Times[dirtyRangeStartIndex];
                    long interval = 0;
                    ITimeArray times = null;

                    // Periodic blocks step by a fixed interval; other blocks read each time from
                    // the array.
                    bool periodic = block.Times.Periodic;
                    if (periodic)
                    {
                        interval = block.Times.Interval;
                    }
                    else
                    {
                        times = block.Times;
                    }

                    // These are as we process samples, so as to track lap boundaries:
                    long lapStartTime = long.MinValue;
                    long lapEndTime = long.MaxValue;
                    double lapStartDistance = double.NaN;

                    // These are to allow us to deal with ambiguities when we have two or more
                    // times in the datum with the very same distance:
                    double previousDistance = double.MinValue;
                    long previousTimeInDatum = long.MinValue;

                    // Lap boundaries are built once per block; FindLap is called again only when a
                    // sample passes the current lap end.
                    List < long > endOfLapTimes = GetEndOfLapTimes();

                    FindLap(time, endOfLapTimes, out lapStartTime, out lapEndTime, out lapStartDistance);
                    
                    for (int i = dirtyRangeStartIndex; i <= dirtyRangeEndIndex; ++i)
                    {
                        values[i] = CalculateSample(lapStartTime, lapStartDistance, time, ref previousDistance, ref previousTimeInDatum);

                        if (periodic)
                        {
                            time += interval;
                        }
                        else if (i < dirtyRangeEndIndex)
                        {
                            // Reads the time of the next sample within the dirty range.
                            time = times[i + 1];
                        }

                        if (time > lapEndTime)
                        {
                            FindLap(time, endOfLapTimes, out lapStartTime, out lapEndTime, out lapStartDistance);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Laps are the half-open ranges (end[i], end[i+1]]; a time matching no range falls into
        /// the last lap. With markers at 100 and 200, time 150 gives a lap from 101 to 200.
        /// </summary>
        private void FindLap(long time, List<long> endOfLapTimes, out long lapStartTime, out long lapEndTime, out double lapStartDistance)
        {
            lapStartTime = long.MinValue;
            lapEndTime = long.MaxValue;
            // With no boundaries the lap runs over all times and its start distance comes from the
            // first lap distance sample.
            if (endOfLapTimes != null && endOfLapTimes.Any())
            {
                bool found = false;
                for (int i = 0; i < endOfLapTimes.Count - 1; ++i)
                {
                    if (time > endOfLapTimes[i] && time <= endOfLapTimes[i + 1])
                    {
                        lapStartTime = endOfLapTimes[i] + 1; // Don't want to include that last sample of the previous lap - instead the first sample of this lap.
                        lapEndTime = endOfLapTimes[i + 1];
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    // Assumes at least two boundaries here; a single entry would index -1.
                    lapStartTime = endOfLapTimes[endOfLapTimes.Count - 2] + 1; // Don't want to include that last sample of the previous lap - instead the first sample of this lap.
                    lapEndTime = endOfLapTimes[endOfLapTimes.Count - 1];
                }
            }

            lapStartDistance = 0.0;
            // When there is no sample at the lap start, the next sample's distance is used, so the
            // deltas start from the first recorded distance.
            if (!m_currentDistance.GetValueAtTime(lapStartTime, ref lapStartDistance))
            {
                m_currentDistance.GetNextValue(ref lapStartTime, ref lapStartDistance);
            }
        }

        /// <summary>
        /// Returns the times that close each lap: a sentinel before the data start, each marker
        /// time, then the data end, so each lap lies between two entries.
        /// </summary>
        private List<long> GetEndOfLapTimes()
        {
            List<long> endOfLapTimes = new List<long>();
            if (LapMarkers != null)
            {
                // If there are no lap markers, or our lap markers channelDataStartTime is before our first market, then we want
                // to append our data start B. Otherwise, there is no point, since our data start time is marked by our first lapMarker.
                if (!LapMarkers.Any() || LapMarkers.ChannelDataStartTime < LapMarkers[0].Time)
                {
                    // MinValue means no data start is known; subtracting 1 from it would overflow,
                    // so the sentinel is added as is.
                    if (LapMarkers.ChannelDataStartTime != long.MinValue)
                    {
                        // NB we don't append LapMarkers.ChannelDataStartTime, as that would mean our first lap tiem boundary was
                        // actually at the start time of the lap markers data profile, which is 'no lap marker', which is not what we want. e.g.: it would be a lap, but from zero samples
                        endOfLapTimes.Add(LapMarkers.ChannelDataStartTime - 1);
                    }
                    else
                    {
                        endOfLapTimes.Add(long.MinValue);
                    }
                }
                endOfLapTimes.AddRange(LapMarkers.Select(x => x.Time));

                // If we don't add our data selections end, we are not able to handle requests over a time span after our last a lap marker.
                if (!LapMarkers.Any() || LapMarkers.ChannelDataEndTime > LapMarkers[LapMarkers.Count - 1].Time)
                {
                    endOfLapTimes.Add(LapMarkers.ChannelDataEndTime);
                }
            }
            return endOfLapTimes;
        }
        
        /// <summary>
        /// Returns NaN when the current distance or the matching datum time cannot be found;
        /// otherwise elapsed lap time minus datum time at the same distance, in seconds. For
        /// example, 62.4 s elapsed against 61.9 s in the datum gives +0.5 s, meaning slower.
        /// </summary>
        private double CalculateSample(long lapStartTime, double lapStartDistance, long time, ref double previousDistance, ref long previousTimeInDatum)
        {
            double ret = double.NaN;

            double absoluteDistance = 0.0;
            if (m_currentDistance.GetValueAtTime(time, ref absoluteDistance))
            {
                // Now clamp the current distance to the start of our lap (having been reset to zero at the start),
                // and then to our total lap distance.

                // Calculated up-front as we always need this - either to clamp to start or end:
                double relativeCurrentDistance = absoluteDistance - lapStartDistance;

                // Clamp to lap start:
                if (relativeCurrentDistance < 0.0)
                {
                    relativeCurrentDistance = 0.0;
                }
                // Clamp to datum length:
                else if (relativeCurrentDistance > m_datumLength)
                {
                    // Current distance shows signs of meeting the next lap and so we cap it to our datum length (no faster than the datum).
                    relativeCurrentDistance = m_datumLength;
                }

                // Total time elapsed in the lap we use as our domain/range basis:
                long totalTimeInLap = time - lapStartTime;

                // The distance used to look up the time in the datum lap:
                double distanceInDatum = relativeCurrentDistance + m_datumStartDistance;

                // Now convert the datum distance to its effective time in the datum lap.
                // Use NearPreferNext to allow us to select the first of two competing times where we have multiple times with the same distance (happens at the start).
                long timeInDatum;
                bool atDatumSample = false;
                // NearPreferNext resolves an ambiguous distance to the later sample; the block
                // below keeps the result from going backwards while distance stays the same.
                if (m_datumDistance.GetTimeAtValue(distanceInDatum, TimeRegion.EntireOuting, InterpolationMode.NearPreferNext, out timeInDatum, out atDatumSample))
                {
                    // The datum distances could include duplicates. Where the distance has not moved on since the
                    // previous sample, we must not go back in the datum, but move on to the next time in the datum
                    // that still has the same distance.
                    if (previousDistance == relativeCurrentDistance)
                    {
                        // We only need to over-ride our time when we have a previous distance and previous
                        // time that are duplicates - otherwise one assumes the datum distance to time function
                        // is correct (albeit sometimes ambiguous).
                        if (atDatumSample && timeInDatum <= previousTimeInDatum)
                        {
                            // The search starts one tick after the previous datum time, so the
                            // result is strictly later.
                            long remainingTimeInLap = previousTimeInDatum + 1;
                            double nextActualDistance = distanceInDatum;
                            if (m_datumDistance.GetNextValue(ref remainingTimeInLap, ref nextActualDistance))
                            {
                                if (nextActualDistance == distanceInDatum)
                                {
                                    // A datum distance was found still, later in the lap than our previous time; as times
                                    // always increase, we select the first such time.
                                    timeInDatum = remainingTimeInLap;
                                }
                            }
                        }
                    }

                    // Convert the time in the datum to its start-time relative time:
                    long timeInDatumRelative = timeInDatum - m_datumStartTime;

                    // Get the time part of our delta time...
                    ret = Time.ToSeconds(totalTimeInLap - timeInDatumRelative);

                    // The previous distance and time are updated only on success, so a failed
                    // lookup leaves the last good pair for the next sample.
                    previousDistance = relativeCurrentDistance;

                    // When we want to select the lowest (first back/earliest) projected datum when lap distance
                    // stays at the same distance. Because we prefer next, we need to determine prior datums, rather
                    // than prefer prior by default.
                    previousTimeInDatum = timeInDatum;
                }
            }
            return ret;
        }

        /// <summary>
        /// Identity copy of lap distance, so it can be bound to the datum lap's selection while the
        /// other source follows the current selection.
        /// </summary>
        private class DatumDistanceChannel : UnaryChannelOperator
        {
            public DatumDistanceChannel()
                : base(Channel.GetCommonChannel(CommonChannel.LapDistance), CalculateSample)
            { }

            static private double CalculateSample(double value)
            {
                return value;
            }

            internal void SetDataSelection(DataSelection dataSelection)
            {
                SetDataSelection(dataSelection, false);
            }
        }
    }
}
