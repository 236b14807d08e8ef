using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Qualefen.Toolbox.Events;
using Qualefen.Toolbox.Tracks;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.Models
{
    /// <summary>
    /// The map of a track: its markers and segments, with track distances scaled so the track
    /// fits GPSCircuitMap.MapLength. Given an event aggregator it follows the current track.
    /// </summary>
    public class TrackMapModel : NotificationObject, ITrackMapModel, IDisposable
    {
        public TrackMapModel(IEventAggregator eventAggregator)
        {
            Markers = new ObservableCollection<MapMarkerModel>();
            Segments = new ObservableCollection<MapSegmentModel>();

            if (eventAggregator != null)
                eventAggregator.GetEvent<CurrentTrackSetEvent>().Subscribe(track => Track = track);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                Segments.Clear();
        }

        #endregion

        #region ITrackMapModel Members

        /// <summary>
        /// Setting another track rebuilds the markers and then the segments before TrackChanged
        /// is raised.
        /// </summary>
        public Track Track
        {
            get { return m_track; }
            set
            {
                if (value != m_track)
                {
                    m_track = value;

                    RevertMarkers();
                    RevertSegments();

                    RaisePropertyChanged(() => Track);
                    if (TrackChanged != null)
                        TrackChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler TrackChanged;

        /// <summary>
        /// Moves the boundary between the segment and the next one to the given location of
        /// either; returns the new boundary, or null when the move is not allowed.
        /// </summary>
        public MapLocationModel UpdateSegmentEnd(MapSegmentModel segment, MapLocationModel end)
        {
            if (segment == null || end == null || !CanResizeSegment(segment, ref end))
                return null;

            MapSegmentModel next = Segments[Segments.IndexOf(segment) + 1];
            // The two segments share their boundary location, which is kept once here.
            List<Location> combined = segment.Locations.Concat(next.Locations.Skip(1)).ToList();
            int boundary = combined.IndexOf(end);

            segment.Locations.Clear();
            foreach (Location location in combined.Take(boundary + 1))
                segment.Locations.Add(location);
            next.Locations.Clear();
            foreach (Location location in combined.Skip(boundary))
                next.Locations.Add(location);

            m_locations = null;
            if (SegmentsChanged != null)
                SegmentsChanged(this, EventArgs.Empty);
            if (SelectedLocationsChanged != null)
                SelectedLocationsChanged(this, new SelectedLocationsChangedEventArgs(false));

            return end;
        }

        #endregion

        #region IMapModel Members

        /// <summary>
        /// A model with no track counts as closed.
        /// </summary>
        public bool IsClosed
        {
            get { return m_track == null || m_track.Type == TrackType.Closed; }
        }

        public double Length
        {
            get { return m_track == null ? 0 : m_track.Length; }
        }

        public MapDirection Direction
        {
            get { return m_track == null ? MapDirection.Invalid : m_track.Direction.ToMapDirection(); }
        }

        /// <summary>
        /// A track has no cursor.
        /// </summary>
        public MapCursorPositionModel CursorPosition
        {
            get { return null; }
        }

        public ObservableCollection<MapMarkerModel> Markers { get; private set; }

        public event EventHandler MarkersChanged;

        public ObservableCollection<MapSegmentModel> Segments { get; private set; }

        public event EventHandler SegmentsChanged;

        public IEnumerable<MapSegmentModel> SelectedSegments
        {
            get { return Segments.Where(s => s.IsSelected); }
        }

        public event EventHandler SelectedSegmentsChanged;

        /// <summary>
        /// The locations of all segments in order, built once after each change of the segments.
        /// </summary>
        public IEnumerable<MapLocationModel> Locations
        {
            get
            {
                if (m_locations == null)
                    m_locations = Segments.SelectMany(s => s.Locations).Cast<MapLocationModel>().ToList();
                return m_locations;
            }
        }

        public MapLocationModel StartLocation
        {
            get { return Locations.FirstOrDefault(); }
        }

        public MapLocationModel FinishLocation
        {
            get { return Locations.LastOrDefault(); }
        }

        public IEnumerable<MapLocationModel> SelectedLocations
        {
            get { return Segments.Where(s => s.IsSelected).SelectMany(s => s.Locations.Cast<MapLocationModel>()).ToList(); }
        }

        public event EventHandler<SelectedLocationsChangedEventArgs> SelectedLocationsChanged;

        /// <summary>
        /// The nearest location by degree distance, or null when it is further than the radius.
        /// </summary>
        public MapLocationModel HitTest(Location location, double radius)
        {
            MapLocationModel nearestLocation = null;
            List<MapLocationModel> locations = Locations.ToList();
            if (locations.Any())
            {
                List<double> distances = locations.Select(l => Math.Pow(l.Latitude - location.Latitude, 2) + Math.Pow(l.Longitude - location.Longitude, 2)).ToList();
                double min = distances.Min();
                if (Math.Sqrt(min) <= radius)
                    nearestLocation = locations[distances.IndexOf(min)];
            }
            return nearestLocation;
        }

        /// <summary>
        /// Scales proportionally and caps at MapLength; null gives 0.
        /// </summary>
        public double DistanceToGpsMapDistance(double? distance)
        {
            return distance == null ? 0 : Math.Min((distance.Value * GPSCircuitMap.MapLength) / Length, GPSCircuitMap.MapLength);
        }

        public double GpsMapDistanceToDistance(double? distance)
        {
            return distance == null ? 0 : Math.Min((distance.Value / GPSCircuitMap.MapLength) * Length, Length);
        }

        #endregion

        #region ISelectableCollection<MapSegmentModel> Members

        public ObservableCollection<MapSegmentModel> Items
        {
            get { return Segments; }
        }

        /// <summary>
        /// Selects the segments from "from" through "to" and deselects the rest.
        /// </summary>
        public void SelectRange(MapSegmentModel from, MapSegmentModel to)
        {
            bool inRange = false;
            foreach (var segment in Segments)
            {
                if (!inRange && segment == from)
                    inRange = true;
                segment.IsSelected = inRange;
                if (inRange && segment == to)
                    inRange = false;
            }

            if (SelectedSegmentsChanged != null)
                SelectedSegmentsChanged(this, EventArgs.Empty);
            if (SelectedLocationsChanged != null)
                SelectedLocationsChanged(this, new SelectedLocationsChangedEventArgs(false));
        }

        public void SelectDefault()
        {
            if (Segments.Any())
                SelectRange(Segments.First(), Segments.Last());
        }

        #endregion

        #region Segment editing

        /// <summary>
        /// Whether the boundary between the segment and the next one may move to end. Each segment
        /// keeps at least three locations and five metres; end may be moved to the nearest
        /// location that keeps them, and is null when none does.
        /// </summary>
        public bool CanResizeSegment(MapSegmentModel segment, ref MapLocationModel end)
        {
            bool isOk = false;
            int index = Segments.IndexOf(segment);
            if (end != null && index >= 0 && index < Segments.Count - 1 && end != segment.Locations.Last())
            {
                double minSegmentLength = DistanceToGpsMapDistance(s_minimumSegmentLength);
                MapLocationModel candidate = end;
                MapSegmentModel endSegment = Segments.FirstOrDefault(s => s.Locations.Contains(candidate));
                int endIndex = Segments.IndexOf(endSegment);

                if (endIndex == index)
                {
                    // Shrinking: keep the start of the segment.
                    int position = Math.Max(endSegment.Locations.IndexOf(end), s_minimumLocationsPerSegment - 1);
                    MapLocationModel start = (MapLocationModel)endSegment.Locations[0];
                    while (position < endSegment.Locations.Count - 1 && ((MapLocationModel)endSegment.Locations[position]).Distance - start.Distance < minSegmentLength)
                        position++;
                    end = position < endSegment.Locations.Count - 1 ? (MapLocationModel)endSegment.Locations[position] : null;
                    isOk = end != null;
                }
                else if (endIndex == index + 1)
                {
                    // Growing: keep the finish of the next segment.
                    int position = Math.Min(endSegment.Locations.IndexOf(end), endSegment.Locations.Count - s_minimumLocationsPerSegment);
                    MapLocationModel finish = (MapLocationModel)endSegment.Locations[endSegment.Locations.Count - 1];
                    while (position > 0 && finish.Distance - ((MapLocationModel)endSegment.Locations[position]).Distance < minSegmentLength)
                        position--;
                    end = position > 0 ? (MapLocationModel)endSegment.Locations[position] : null;
                    isOk = end != null;
                }
            }

            if (!isOk)
                end = null;
            return isOk;
        }

        /// <summary>
        /// Rebuilds the markers from the track; MarkersChanged is raised even without a track.
        /// </summary>
        public void RevertMarkers()
        {
            Markers.Clear();
            if (m_track != null)
            {
                foreach (var trackMarker in m_track.Markers)
                {
                    if (trackMarker.Start != null && trackMarker.End != null)
                        Markers.Add(new MapMarkerModel(trackMarker.Type.ToMapMarkerType(), ToMapLocation(trackMarker.Start), ToMapLocation(trackMarker.End)));
                }
            }

            if (MarkersChanged != null)
                MarkersChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Rebuilds the segments from the track: a corner segment becomes a corner, any other a
        /// straight.
        /// </summary>
        public void RevertSegments()
        {
            Segments.Clear();
            m_locations = null;
            if (m_track != null)
            {
                foreach (var trackSegment in m_track.Segments)
                {
                    var locationCollection = new LocationCollection();
                    foreach (var trackPoint in trackSegment.Points)
                        locationCollection.Add(ToMapLocation(trackPoint));

                    MapSegmentType type = trackSegment.Type == TrackSegmentType.Corner ? MapSegmentType.Corner : MapSegmentType.Straight;
                    Segments.Add(new MapSegmentModel(this, type, trackSegment.Name, locationCollection));
                }
            }

            if (SegmentsChanged != null)
                SegmentsChanged(this, EventArgs.Empty);
        }

        private MapLocationModel ToMapLocation(TrackPoint point)
        {
            return new MapLocationModel(long.MinValue, DistanceToGpsMapDistance(point.Distance), point.Latitude, point.Longitude,
                point.Altitude ?? 0, point.Heading ?? 0);
        }

        #endregion

        #region Fields

        /// <summary>
        /// A segment keeps at least this many locations after a resize.
        /// </summary>
        private const int s_minimumLocationsPerSegment = 3;

        /// <summary>
        /// In track metres; converted to map distance before comparing.
        /// </summary>
        private const double s_minimumSegmentLength = 5.0;

        private Track m_track;
        private List<MapLocationModel> m_locations;

        #endregion
    }
}
