/*
 * Builds a displayable map model from a Track. Assigning Track rebuilds Markers and Segments from
 * the track's markers and segment points, converting each track distance into map units scaled to
 * GPSCircuitMap.MapLength. Locations is flattened lazily from the segments and cached until the
 * segments are rebuilt; HitTest reads from that cache. Selection works per segment, with
 * SelectRange flagging a contiguous run and raising SelectedLocationsChanged. CanResizeSegment
 * checks a proposed new end point for a segment and nudges it so that neither that segment nor the
 * next one drops below a minimum point count and length.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Qualefen.Infrastructure;
using Microsoft.Maps.MapControl.WPF;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.AerialMap.Tracks;

namespace DordaVio.Toolbox.Displays.AerialMap.Models
{
    public class TrackMapModel : NotificationObject, ITrackMapModel
    {
		public TrackMapModel()
		{
            Markers = new ObservableCollection<MapMarkerModel>();
            Segments = new ObservableCollection<MapSegmentModel>();
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the Segments collection is cleared when disposing; nothing is done on the finalizer
        /// path.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                Segments.Clear();
            }
        }

        #endregion

        #region ISelectable Members

        /// <summary>
        /// DataSelection and CorrectedDistance are always null for this model, and IsHidden and
        /// IsRealTime are always false.
        /// </summary>
        public DataSelection DataSelection
        {
            get { return null; }
        }

        public Channel CorrectedDistance
        {
            get { return null; }
        }

        public Boolean IsHidden
        {
            get { return false; }
        }

        public event EventHandler IsHiddenChanged;

        protected virtual void OnIsHiddenChanged(EventArgs args)
        {
            var handler = IsHiddenChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public Boolean IsRealTime
        {
            get { return false; }
        }

        public event EventHandler IsRealtimeChanged;

        protected virtual void OnIsRealtimeChanged(EventArgs args)
        {
            var handler = IsRealtimeChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// m_track is stored before the collections are rebuilt, because RevertMarkers and
        /// RevertSegments read it and its Length for distance scaling. Assigning the same track
        /// again does nothing.
        /// </summary>
        public Track Track
        {
            get { return m_track; }
            set
            {
                if (value != Track)
                {
                    m_track = value;

                    RevertMarkers();
                    RevertSegments();

                    var handler = TrackChanged;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }
        }

        public event EventHandler TrackChanged;

        private Track m_track;

        protected virtual void OnTrackChanged(EventArgs args)
        {
            var handler = TrackChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion

        #region IMapModel Members

        /// <summary>
        /// With no track the map counts as closed, has zero length and an Invalid direction.
        /// </summary>
        public Boolean IsClosed
        {
            get { return m_track == null || m_track.Type == Tracks.TrackType.Closed; }
        }

        public Double Length
        {
            get { return m_track == null ? 0 : m_track.Length; }
        }

        public MapDirection Direction
        {
            get { return m_track == null ? MapDirection.Invalid : m_track.Direction.ToMapDirection(); }
        }

        public ObservableCollection<MapMarkerModel> Markers
        {
            get;
            private set;
        }

        public event EventHandler MarkersChanged;

        protected virtual void OnMarkersChanged(EventArgs args)
        {
            var handler = MarkersChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public ObservableCollection<MapSegmentModel> Segments
        {
            get;
            private set;
        }

        public event EventHandler SegmentsChanged;

        protected virtual void OnSegmentsChanged(EventArgs args)
        {
            var handler = SegmentsChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Built on first read by flattening every segment's locations in segment order, then
        /// cached. RevertSegments clears the cache, so the next read reflects the new segments.
        /// </summary>
        public IEnumerable<MapLocationModel> Locations
        {
            get
            {
                if (m_locations == null)
                {
                    m_locations = Segments.SelectMany(s => s.Locations).Cast<MapLocationModel>().ToList();
                }
                return m_locations;
            }
        }
        private List<MapLocationModel> m_locations;
        /// <summary>
        /// Minimum number of locations a segment must keep on either side of a resize in
        /// CanResizeSegment.
        /// </summary>
        private const Int32 s_minimumLocationsPerSegment = 3;
        /// <summary>
        /// Minimum segment length in track distance units. CanResizeSegment converts it to map
        /// units because location distances are stored in map units.
        /// </summary>
        private const Double s_mimimumSegmentLength = 5.0;

        /// <summary>
        /// Yields lazily, so each enumeration reflects the current IsSelected flags; unlike
        /// Locations, it is not cached.
        /// </summary>
        public IEnumerable<MapLocationModel> SelectedLocations
        {
            get
            {
                foreach (MapSegmentModel segment in Segments.Where(t => t.IsSelected))
                {
                    foreach (MapLocationModel location in segment.Locations)
                    {
                        yield return location;
                    }
                }
            }
        }

        public event EventHandler<SelectedLocationsChangedEventArgs> SelectedLocationsChanged;
        protected virtual void OnSelectedLocationsChanged(SelectedLocationsChangedEventArgs args)
        {
            var handler = SelectedLocationsChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Compares squared latitude and longitude differences, so radius is in degrees, and the
        /// first location with the smallest value wins. A click at (1.0003, 1.0004) against a
        /// location at (1, 1) gives 0.0005, a hit for radius 0.001. Returns null when there are no
        /// locations or the nearest one lies outside radius.
        /// </summary>
        public MapLocationModel HitTest(Location location, Double radius)
        {
            MapLocationModel nearestLocation = null;
            if (Locations.Any())
            {
                IList<Double> distances = Locations
                    .Select
                    (
                        mapLocation => Math.Pow(mapLocation.Latitude - location.Latitude, 2) + Math.Pow(mapLocation.Longitude - location.Longitude, 2)
                    )
                    .ToList();

                // Unless we're clicking exactly on a location we want to be closest to ensure we're within range.
                Double min = distances.Min();
                if (Math.Sqrt(min) <= radius)
                {
                    Int32 nearestIndex = distances.IndexOf(min);
                    // The index lines up with distances because both come from the same cached
                    // Locations list.
                    nearestLocation = Locations.ToArray()[nearestIndex];
                }
            }
            return nearestLocation;
        }

        private static readonly Brush s_brush = new SolidColorBrush(Colors.DarkGray) { Opacity = 0.8 };

        public Brush Brush
        {
            get { return s_brush; }
        }

        /// <summary>
        /// Not supported by this model; both accessors throw NotSupportedException.
        /// </summary>
        public MapLocationModel CursorPosition
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        #endregion

        #region IMutableSelectableCollection<MapSegment> Members

        public ObservableCollection<MapSegmentModel> Items
        {
            get { return Segments; }
        }

        /// <summary>
        /// Walks the segments in collection order, selecting from through to inclusive and
        /// deselecting every other segment. If from equals to, only that segment is selected. If to
        /// comes before from, selection runs from from to the end. If from is absent, all segments
        /// are deselected. The event is raised even when no flag changed.
        /// </summary>
        public void SelectRange(MapSegmentModel from, MapSegmentModel to)
        {
            Boolean inRange = false;

            foreach (var segment in Segments)
            {
                if (!inRange && segment == @from)
                {
                    inRange = true;
                }

                // The flag is assigned before the to check, so to itself stays selected.
                segment.IsSelected = inRange;

                if (inRange && segment == to)
                {
                    inRange = false;
                }
            }

            OnSelectedLocationsChanged(new SelectedLocationsChangedEventArgs(false));
        }

        /// <summary>
        /// Selects every segment; with no segments, nothing changes and no event is raised.
        /// </summary>
        public void SelectDefault()
        {
            if (Segments.Any())
            {
                SelectRange(Segments.First(), Segments.Last());
            }
        }

        #endregion

        #region Allowed segment methods
        /// <summary>
        /// Decides whether segment may be resized to end at end. It moves end to the nearest
        /// acceptable location, or sets it to null when it returns false. The segment needs a
        /// following neighbour, and end must lie either in segment itself or in that next segment;
        /// end is expected to belong to one of Segments.
        /// </summary>
        public Boolean CanResizeSegment(MapSegmentModel segment, ref MapLocationModel end)
        {
            Boolean isOk = false;
            if (end != segment.Locations.Last())
            {
                Int32 index = Segments.IndexOf(segment);
                if (index < Segments.Count - 1)
                {
                    // Location distances are in map units, so the length threshold is converted
                    // the same way.
                    Double minSegmentLength = DistanceToGpsMapDistance(s_mimimumSegmentLength);

                    MapLocationModel nonRefEnd = end;

                    // Find the segment containing the end
                    MapSegmentModel endSegment = Segments.FirstOrDefault(s => s.Locations.Contains(nonRefEnd));
                    Int32 endIndex = Segments.IndexOf(endSegment);
                    Int32 endPosition = endSegment.Locations.IndexOf(end);

                    if (endIndex == index)
                    {
                        // Too near the start
                        if (endPosition < s_minimumLocationsPerSegment)
                        {
                            // When shrinking, indices 0 to 2 are kept, so an end at index 1 moves
                            // to index 2, or becomes null if the segment has fewer than three
                            // locations.
                            endPosition = s_minimumLocationsPerSegment - 1;
                            if (endPosition < endSegment.Locations.Count)
                            {
                                end = (MapLocationModel)endSegment.Locations[endPosition];
                            }
                            else
                            {
                                end = null;
                            }
                        }

                        if (end != null)
                        {
                            MapLocationModel startLocation = (MapLocationModel)endSegment.Locations[0];
                            // Steps forward until the shortened segment reaches the minimum
                            // length. Reaching the last-but-one index fails, so in a ten-location
                            // segment the latest accepted end is index 8.
                            while (end.Distance - startLocation.Distance < minSegmentLength)
                            {
                                endPosition++;
                                if (endPosition >= (endSegment.Locations.Count - 1))
                                {
                                    // too close
                                    end = null;
                                    break;
                                }
                                end = (MapLocationModel)endSegment.Locations[endPosition];
                            }

                            // OK if end is not the last location
                            if (end != null && end != segment.Locations.Last())
                            {
                                isOk = true;
                            }
                        }
                    }
                    else if (endIndex == index + 1)
                    {
                        // Too near the finish
                        if (endPosition > endSegment.Locations.Count - s_minimumLocationsPerSegment)
                        {
                            // When growing into the next segment, at least three of its locations
                            // are kept from end onward, so with 10 locations an end at index 8 is
                            // pulled back to index 7.
                            endPosition = endSegment.Locations.Count - s_minimumLocationsPerSegment;
                            if (endPosition >= 0)
                            {
                                end = (MapLocationModel)endSegment.Locations[endPosition];
                            }
                            else
                            {
                                end = null;
                            }
                        }

                        if (end != null)
                        {
                            MapLocationModel finishLocation = (MapLocationModel)endSegment.Locations[endSegment.Locations.Count - 1];
                            // Steps backward until the rest of the next segment is long enough;
                            // dropping below index 3 fails.
                            while (finishLocation.Distance - end.Distance < minSegmentLength)
                            {
                                endPosition--;
                                if (endPosition < s_minimumLocationsPerSegment)
                                {
                                    // too close
                                    end = null;
                                    break;
                                }
                                end = (MapLocationModel)endSegment.Locations[endPosition];
                            }
                            // OK if end is not the last location
                            if (end != null && end != segment.Locations.Last())
                            {
                                isOk = true;
                            }
                        }
                    }
                }
            }

            // Callers get a null end whenever the resize is refused.
            if (!isOk)
            {
                end = null;
            }

            return isOk;
        }
        #endregion

        #region Internal track helpers

        /// <summary>
        /// Rebuilds Markers from the current track and raises MarkersChanged even when there is no
        /// track and the collection stays empty. Marker locations get Int64.MinValue as their time
        /// and 0 for a missing altitude or heading.
        /// </summary>
        internal void RevertMarkers()
        {
            Markers.Clear();
            if (m_track != null)
            {
                foreach (var trackMarker in m_track.Markers)
                {
                    Double distance = DistanceToGpsMapDistance(trackMarker.Point.Distance);
                    var mapLocation = new MapLocationModel
                    (
                        Int64.MinValue,
                        distance,
                        trackMarker.Point.Latitude,
                        trackMarker.Point.Longitude,
                        trackMarker.Point.Altitude.HasValue ? trackMarker.Point.Altitude.Value : 0,
                        trackMarker.Point.Heading.HasValue ? trackMarker.Point.Heading.Value : 0,
                        true
                    );
                    Markers.Add(new MapMarkerModel(trackMarker.Type.ToMapMarkerType(), mapLocation));
                }
            }

            OnMarkersChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Rebuilds Segments from the track, clearing the Locations cache first. Each point becomes
        /// a MapLocationModel with Int64.MinValue as its time, its distance in map units, and 0 for
        /// a missing altitude or heading. Corner segments stay Corner; any other type becomes
        /// Straight.
        /// </summary>
        internal void RevertSegments()
        {
            Segments.Clear();
            m_locations = null;
            if (m_track != null)
            {
                foreach (var trackSegment in m_track.Segments)
                {
                    var locationCollection = new LocationCollection();

                    foreach (var trackPoint in trackSegment.Points)
                    {
                        Double distance = DistanceToGpsMapDistance(trackPoint.Distance);

                        var location = new MapLocationModel
                        (
                            Int64.MinValue,
                            distance,
                            trackPoint.Latitude,
                            trackPoint.Longitude,
                            trackPoint.Altitude.HasValue ? trackPoint.Altitude.Value : 0,
                            trackPoint.Heading.HasValue ? trackPoint.Heading.Value : 0,
                            true
                        );
                        locationCollection.Add(location);
                    }

                    MapSegmentModel segment;
                    if (trackSegment.Type == TrackSegmentType.Corner)
                    {
                        segment = new MapSegmentModel(this, MapSegmentType.Corner, trackSegment.Name, locationCollection);
                    }
                    else
                    {
                        segment = new MapSegmentModel(this, MapSegmentType.Straight, trackSegment.Name, locationCollection);
                    }

                    Segments.Add(segment);
                }
            }
            OnSegmentsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Scales a track distance by MapLength over the track Length, capped at MapLength; null
        /// gives 0. With Length 4000, 2000 gives MapLength/2 and 5000 is capped at MapLength.
        /// </summary>
        public Double DistanceToGpsMapDistance(Double? distance)
        {
            return (distance == null) ? 0 : Math.Min((distance.Value * GPSCircuitMap.MapLength) / Length, GPSCircuitMap.MapLength);
        }

        /// <summary>
        /// Inverse scaling, capped at Length: MapLength/4 with Length 4000 gives 1000.
        /// </summary>
        public Double GpsMapDistanceToDistance(Double? distance)
        {
            return (distance == null) ? 0 : Math.Min((distance.Value / GPSCircuitMap.MapLength) * Length, Length);
        }

        #endregion
    }
}
