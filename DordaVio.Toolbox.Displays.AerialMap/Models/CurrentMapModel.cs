/*
 * Map model for the current run that, when a datum map with segments is available, cuts this run's
 * locations into segments matching the datum map's segments at equal corrected distance, instead
 * of the base segmentation. It follows the source's DatumMapChanged, the datum map's
 * SegmentsChanged and the datum data selection's Terminating events, and keeps a
 * corrected-distance channel on the datum data selection hooked while the datum map is usable and
 * the track map is not. AllChannelsAvailable waits on that channel in that case, and Dispose
 * detaches all of these.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DordaVio.DataAnalysis;
using System.Collections.ObjectModel;

namespace DordaVio.Toolbox.Displays.AerialMap.Models
{
    public class CurrentMapModel : MapModel
    {
        public CurrentMapModel(DataSelection dataSelection, IDistanceMode distanceMode, MapModelSource mapModelSource, TrackMapSource trackMapSource)
            : base(dataSelection, distanceMode, mapModelSource, trackMapSource)
        {
            // Subscribe before reading the current datum map so the model starts in step with the
            // source and later changes arrive by the event; the assignment runs the DatumMap
            // setter, which does the hooking.
            PointMatches = new ObservableCollection<MapSegmentModel>();
            MapModelSource.DatumMapChanged += MapModelSource_DatumMapChanged;
            DatumMap = MapModelSource.DatumMap;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                MapModelSource.DatumMapChanged -= MapModelSource_DatumMapChanged;
                DatumMap = null;
                // Needed after the null assignment, because the DatumMap setter calls
                // HookupDatumDataSelection, which hooks the source's datum data selection again.
                UnhookDatumDataSelection();
            }
            base.Dispose(disposing);
        }

        public ObservableCollection<MapSegmentModel> PointMatches
        {
            get;
            protected set;
        }

        private bool DatumMapValid
        {
            // A datum map with no segments counts as unusable, the same as no datum map.
            get { return m_datumMap != null && m_datumMap.Segments.Any(); }
        }

        protected override void OnTrackMapSegmentsChanged()
        {
            // Track map validity decides whether the datum corrected distance is needed, so that
            // is settled before the base handling runs.
            OnSourceMapSegmentsChanged();
            base.OnTrackMapSegmentsChanged();
        }

        void MapModelSource_DatumMapChanged(object sender, EventArgs e)
        {
            DatumMap = MapModelSource.DatumMap;
        }

        void m_datumMap_SegmentsChanged(object sender, EventArgs e)
        {
            OnDatumMapSegmentsChanged();
        }

        void OnDatumMapSegmentsChanged()
        {
            OnSourceMapSegmentsChanged();
            // A datum segment change forces an update only when this run's track map is not
            // usable.
            if (!TrackMapValid)
            {
                InvokeUpdate(false);
            }
        }

        /// <summary>
        /// Track map usable, or datum map unusable: the datum channel is dropped. Track map
        /// unusable and datum map usable: it is hooked, unless already hooked, which also avoids a
        /// second InvokeUpdate.
        /// </summary>
        void OnSourceMapSegmentsChanged()
        {
            if (TrackMapValid || !DatumMapValid)
            {
                UnhookDatumCorrectedDistance();
            }
            else
            {
                // track map not valid, but datum map is, 
                // use corrected distance on datum data selection
                if (m_datumCorrectedDistance == null)
                {
                    HookupDatumCorrectedDistance();
                }
            }
        }

        /// <summary>
        /// Datum data selection whose Terminating event is subscribed; only events and the channel
        /// are attached to it.
        /// </summary>
        DataSelection m_datumDataSelection;
        private void HookupDatumDataSelection()
        {
            // Unhooking first keeps at most one Terminating subscription, whatever the source
            // returns.
            UnhookDatumDataSelection();
            m_datumDataSelection = MapModelSource.DatumDataSelection;
            if (m_datumDataSelection != null)
            {
                m_datumDataSelection.Terminating += m_datumDataSelection_Terminating;
                HookupDatumCorrectedDistance();
            }
        }

        private void UnhookDatumDataSelection()
        {
            if (m_datumDataSelection != null)
            {
                UnhookDatumCorrectedDistance();
                m_datumDataSelection.Terminating -= m_datumDataSelection_Terminating;
                m_datumDataSelection = null;
            }
        }

        void m_datumDataSelection_Terminating(object sender, EventArgs e)
        {
            // Once the datum selection ends, its channel and subscription are released.
            UnhookDatumDataSelection();
        }

        private void HookupDatumCorrectedDistance()
        {
            var reference = ADM == null ? null : ADM.CommonChannels.CorrectedDistance;
            // The name is recorded even when nothing is hooked, so OnCommonChannelsChanged can
            // tell when the corrected-distance channel changes; it is empty when there is no
            // reference.
            m_correctedDistanceChannelName = reference == null ? string.Empty : reference.Name;
            // Hooks and requests an update only in the track-invalid, datum-valid case with an ADM
            // present; any other state leaves no datum channel.
            if (!TrackMapValid && DatumMapValid && ADM != null)
            {
                HookupChannel(m_datumDataSelection, reference, ref m_datumCorrectedDistance);
                InvokeUpdate(false);
            }
            else
            {
                UnhookChannel(ref m_datumCorrectedDistance);
            }
        }

        private void UnhookDatumCorrectedDistance()
        {
            UnhookChannel(ref m_datumCorrectedDistance);
        }

        protected override bool AllChannelsAvailable
        {
            // While a datum map is usable and this run's track map is not, the model is not
            // complete until the datum corrected-distance channel is hooked.
            get { return base.AllChannelsAvailable && (TrackMapValid || !DatumMapValid || m_datumCorrectedDistance != null); }
        }

        IMapModel m_datumMap;
        /// <summary>
        /// Assigning the same map does nothing. Otherwise the old map is detached, the new one
        /// attached, the datum selection hooked again and the channel state re-evaluated, in that
        /// order.
        /// </summary>
        IMapModel DatumMap
        {
            set
            {
                if (value != m_datumMap)
                {
                    if (m_datumMap != null)
                    {
                        m_datumMap.SegmentsChanged -= m_datumMap_SegmentsChanged;
                        m_datumMap = null;
                    }
                    m_datumMap = value;
                    if (m_datumMap != null)
                    {
                        m_datumMap.SegmentsChanged += m_datumMap_SegmentsChanged;
                    }
                    HookupDatumDataSelection();
                    OnDatumMapSegmentsChanged();
                }
            }
        }

        /// <summary>
        /// With a usable datum map, each datum segment's end is mapped to the time in this run with
        /// the same corrected distance, and the segment ends at the location at that time,
        /// interpolated and inserted into the caller's list when needed. Segments chain, each
        /// starting where the previous ended, with the first starting at index 0.
        /// </summary>
        protected override List<MapModel.MapModelSegment> GenerateSegments(List<MapLocationModel> locations, double mapDistanceMinimumCornerLength)
        {
            List<MapModel.MapModelSegment> segments = null;
            if (DatumMapValid)
            {
                // get segments
                segments = new List<MapModel.MapModelSegment>();
                IMapModel datumMap = MapModelSource.DatumMap;
                long current_start_time = DataSelection.StartTime;
                long datum_start_time = datumMap.DataSelection.StartTime;

                long start_time = current_start_time;
                double start_distance = 0.0;
                int start_index = -1;

                bool first = true;
                foreach (MapSegmentModel segment in m_datumMap.Segments)
                {
                    // create corresponding segment in segments
                    long end_time = current_start_time + MapModel.GetCursorTimeMatchingCorrectedDistance(segment.Region.End - datum_start_time, datumMap, this);
                    int end_location_index;
                    MapLocationModel end_location = locations.LastOrDefault(l => l.Time <= end_time);
                    if (end_location != null)
                    {
                        end_location_index = locations.IndexOf(end_location);
                        // Interpolation is done only when end_time lies strictly after the found
                        // location and a following location exists; otherwise the boundary is the
                        // found location.
                        if (end_location_index < locations.Count - 1 && end_time > end_location.Time)
                        {
                            // divide polyline, start new segment
                            MapLocationModel end_next_location = locations[end_location_index + 1];
                            // Fraction of the way to the next location, e.g. times 3000 and 3400
                            // with end_time 3300 give 0.75.
                            double end_interpolation = (double)(end_time - end_location.Time) / (double)(end_next_location.Time - end_location.Time);
                            MapLocationModel end_interpolated_location = MapLocationModel.Interpolate(end_location, end_next_location, end_interpolation);
                            // Inserting shifts later indices by one, so the end index is
                            // incremented to point at the new location, which later segments also
                            // see.
                            locations.Insert(end_location_index + 1, end_interpolated_location);
                            end_location = end_interpolated_location;
                            ++end_location_index;
                        }
                    }
                    else
                    {
                        // When no location is at or before end_time, the segment ends at the last
                        // location.
                        end_location_index = locations.Count - 1;
                        end_location = locations.Last();
                    }

                    MapModel.MapModelSegmentType type;
                    switch (segment.Type)
                    {
                        case MapSegmentType.Straight:
                            type = MapModel.MapModelSegmentType.Straight;
                            break;
                        case MapSegmentType.Left:
                            type = MapModel.MapModelSegmentType.Left;
                            break;
                        // Datum map segments are built as Straight or Corner; a corner is laid
                        // onto this run as a Left one, as segments from the track map are.
                        case MapSegmentType.Corner:
                            type = MapModel.MapModelSegmentType.Left;
                            break;
                        // Any other datum segment type throws.
                        default:
                            throw new UnexpectedEnumValueException("Type", (int)segment.Type, typeof(MapSegmentType));
                    }

                    // The last argument is false when the end index equals the start index, as
                    // when two datum ends land on the same location.
                    segments.Add(new MapModel.MapModelSegment(first ? 0 : start_index, end_location_index, start_time, end_location.Time, start_distance, end_location.Distance, type, end_location_index > start_index));

                    start_index = end_location_index;
                    start_time = end_location.Time;
                    start_distance = end_location.Distance;
                    first = false;
                }
            }
            else
            {
                // Only this path uses mapDistanceMinimumCornerLength.
                segments = base.GenerateSegments(locations, mapDistanceMinimumCornerLength);
            }
            return segments;
        }

        protected override void OnCommonChannelsChanged()
        {
            base.OnCommonChannelsChanged();
            
            var reference = ADM.CommonChannels.CorrectedDistance;
            if (reference != null)
            {
                // Hooking again only when the corrected-distance channel's name differs from the
                // recorded one; the initial empty name makes the first non-null reference trigger
                // it.
                if (reference.Name != m_correctedDistanceChannelName)
                {
                    HookupDatumCorrectedDistance();
                }
            }
        }

        protected override void OnChannelTerminating(Channel channel)
        {
            base.OnChannelTerminating(channel);
            if (channel == m_datumCorrectedDistance)
            {
                // Drops the datum channel when it is the one ending, so it is not kept after
                // termination.
                UnhookChannel(ref m_datumCorrectedDistance);
            }
        }

        /// <summary>
        /// Corrected-distance channel on the datum data selection; null while not hooked.
        /// </summary>
        Channel m_datumCorrectedDistance;

        string m_correctedDistanceChannelName = string.Empty;

        protected override void OnGeneratedSegments(IEnumerable<MapLocationModel> locations)
        {
        }

        /// <summary>
        /// Calls to this are kept only when GENERATEPOINTMATCHES is defined where they are
        /// compiled. Each location of this run is paired with the datum location at the same
        /// corrected distance, interpolated between datum locations when it falls strictly between
        /// them.
        /// </summary>
        [System.Diagnostics.Conditional("GENERATEPOINTMATCHES")]
        void GeneratePointMatches(IEnumerable<MapLocationModel> locations)
        {
            PointMatches.Clear();
            if (locations != null && locations.Any())
            {
                Microsoft.Maps.MapControl.WPF.LocationCollection matches = null;
                List<MapSegmentModel> pointLocations = new List<MapSegmentModel>();
                List<MapLocationModel> datumLocations = m_datumMap.Locations.ToList();
                IMapModel datumMap = MapModelSource.DatumMap;
                long current_start_time = DataSelection.StartTime;
                long datum_start_time = datumMap.DataSelection.StartTime;
                foreach (MapLocationModel location in locations)
                {
                    // create matching location in datumMap
                    double datumTime = MapModel.GetCursorTimeMatchingCorrectedDistance(location.Time - current_start_time, this, datumMap);
     
                    // The matched time is relative to the datum start, so the datum start time is
                    // added before searching datum locations.
                    datumTime += datum_start_time;
                    MapLocationModel datumLocation = datumLocations.LastOrDefault(loc => loc.Time <= datumTime);
                    if (datumLocation != null)
                    {
                        if (datumLocation.Time < datumTime)
                        {
                            int datumLocationIndex = datumLocations.IndexOf(datumLocation);
                            if (datumLocationIndex < datumLocations.Count - 1)
                            {
                                MapLocationModel datumNextLocation = datumLocations[datumLocationIndex + 1];
                                double nextTime = datumNextLocation.Time;
                                double datumInterpolation = (datumTime - datumLocation.Time) / (nextTime - datumLocation.Time);
                                datumLocation = MapLocationModel.Interpolate(datumLocation, datumNextLocation, datumInterpolation);
                            }
                        }

                        if (matches == null)
                        {
                            matches = new Microsoft.Maps.MapControl.WPF.LocationCollection();
                        }
                        // Adding location, datum location, location makes the line run out to the
                        // datum point and back, one spoke per location.
                        matches.Add(location);
                        matches.Add(datumLocation);
                        matches.Add(location);
                    }
                    else if (matches != null)
                    {
                        // A location with no datum match closes the current run of spokes as one
                        // segment; the next match starts a new one.
                        pointLocations.Add(new MapSegmentModel(this, MapSegmentType.Straight, "Matches", matches));
                        matches = null;
                    }
                }

                if (matches != null)
                {
                    pointLocations.Add(new MapSegmentModel(this, MapSegmentType.Straight, "Matches", matches));
                    matches = null;
                }

                foreach (MapSegmentModel segment in pointLocations)
                {
                    PointMatches.Add(segment);
                }
            }
        }
    }
}
