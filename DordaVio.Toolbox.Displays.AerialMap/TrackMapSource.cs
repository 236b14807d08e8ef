/*
 * Shares one track-map model per ADM through a reference-counted cache. Get hands out the cached
 * source or creates one. Each Get must be paired with one Release, and the last Release removes
 * the source from the cache and disposes it. The source listens to its ADM and to that ADM's
 * circuit map. It rebuilds the model when the circuit map is replaced, and swaps only markers or
 * segments when splits or segments change. Only circuit maps with GPS points produce a model;
 * otherwise TrackMap is null.
 */
using System;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.AerialMap.Models;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using DordaVio.Toolbox.Displays.AerialMap.Tracks;

namespace DordaVio.Toolbox.Displays.AerialMap
{
    public sealed class TrackMapSource : NotificationObject, IDisposable
    {
        /// <summary>
        /// A newly created source starts with a count of 1, so the creation path in Get needs no
        /// increment.
        /// </summary>
        static Dictionary<ADM, TrackMapSource> s_instances = new Dictionary<ADM, TrackMapSource>();

        public static TrackMapSource Get(ADM adm)
        {
            TrackMapSource source = null;

            if (s_instances.TryGetValue(adm, out source))
            {
                source.m_refCount++;
            }
            else
            {
                source = new TrackMapSource(adm);
                s_instances[adm] = source;
            }

            return source;
        }

        public void Release()
        {
            m_refCount--;

            // The source stays cached and live until every Get has a matching Release.
            if (m_refCount == 0)
            {
                // Searching by value still finds the entry after ADM termination has set m_adm to
                // null.
                foreach (ADM key in s_instances.Where(p => p.Value == this).Select(p => p.Key).ToList())
                {
                    s_instances.Remove(key);
                }
                Dispose();
            }
        }

        private int m_refCount = 1;
        private ADM m_adm;
        private CircuitMap m_circuitMap;
        private ITrackMapModel m_trackMap;

        /// <summary>
        /// Private, so instances come only from Get. Subscribing before UpdateTrackMap lets later
        /// circuit-map replacements rebuild the model.
        /// </summary>
        private TrackMapSource(ADM adm)
        {
            m_adm = adm;
            m_adm.Terminating += m_adm_Terminating;
            m_adm.CircuitMapChanged += m_adm_CircuitMapChanged;

            UpdateTrackMap();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribes from the ADM and the circuit map, and disposes the current model through
        /// the TrackMap setter.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnhookAdm();
            }
        }

        public ITrackMapModel TrackMap
        {
            get
            {
                return m_trackMap;
            }
            private set
            {
                // Reference comparison, so assigning the same model raises nothing. The old model
                // is disposed only after TrackMapChanged and PropertyChanged have run, so handlers
                // still holding it see it undisposed while they are notified.
                if (value != m_trackMap)
                {
                    ITrackMapModel oldValue = m_trackMap;
                    m_trackMap = value;
                    OnTrackMapChanged();

                    if (oldValue != null)
                    {
                        oldValue.Dispose();
                    }
                }
            }
        }

        void OnTrackMapChanged()
        {
            if (TrackMapChanged != null)
            {
                TrackMapChanged(this, EventArgs.Empty);
            }

            RaisePropertyChanged(() => TrackMap);
        }

        public event EventHandler TrackMapChanged;

        void UnhookAdm()
        {
            UnhookCircuitMap();
            TrackMap = null;

            if (m_adm != null)
            {
                m_adm.Terminating -= m_adm_Terminating;
                m_adm.CircuitMapChanged -= m_adm_CircuitMapChanged;
                m_adm = null;
            }
        }

        void UnhookCircuitMap()
        {
            if (m_circuitMap != null)
            {
                m_circuitMap.SegmentsChanged -= m_circuitMap_SegmentsChanged;
                m_circuitMap.SplitsChanged -= m_circuitMap_SplitsChanged;
                m_circuitMap.Terminating -= m_circuitMap_Terminating;
                m_circuitMap = null;
            }
        }

        void m_adm_CircuitMapChanged(object sender, EventArgs e)
        {
            UpdateTrackMap();
        }

        void m_adm_Terminating(object sender, EventArgs e)
        {
            UnhookAdm();
        }

        void UpdateTrackMap()
        {
            TrackMapModel trackMapModel = null;
            // Old circuit-map subscriptions are dropped first, so a replaced map no longer reaches
            // this source's handlers.
            UnhookCircuitMap();
            CircuitMap circuitMap = m_adm.CircuitMap;

            // A null map, an empty point list or a first point of another type leaves
            // trackMapModel null, which clears TrackMap below. Cast then expects every remaining
            // point to be a GpsMapPoint.
            if (circuitMap?.Points.FirstOrDefault() is GpsMapPoint)
            {
                m_circuitMap = circuitMap;
                m_circuitMap.SegmentsChanged += m_circuitMap_SegmentsChanged;
                m_circuitMap.SplitsChanged += m_circuitMap_SplitsChanged;
                m_circuitMap.Terminating += m_circuitMap_Terminating;

                IEnumerable<GpsMapPoint> points = circuitMap.Points.Cast<GpsMapPoint>();
                GpsMapPoint first = points.First();
                GpsMapPoint last = points.Last();

                Tracks.TrackType type;

                // Exact equality of the start and end coordinates marks a closed circuit. Any
                // difference, however small, gives an open track.
                if ((first.Latitude == last.Latitude) && (first.Longitude == last.Longitude))
                {
                    type = Tracks.TrackType.Closed;
                }
                else
                {
                    type = Tracks.TrackType.Open;
                }

                List<TrackMarker> markers = GenerateMarkers(points);
                TrackDirection direction = MapModel.DetermineDirection(points.Select(p => new MapLocationModel(0, 0, p.Latitude, p.Longitude, p.Altitude, p.Heading, true))).ToTrackDirection();
                IEnumerable<TrackSegment> segments = GenerateSegments(points);

                // The Track constructor copies markers and segments into lists, so the lazy
                // segment query is run once, here.
                trackMapModel = new TrackMapModel()
                {
                    Track = new Track(circuitMap.Name, type, direction, circuitMap.Length, markers, segments),
                };
            }

            TrackMap = trackMapModel;
        }

        List<TrackMarker> GenerateMarkers(IEnumerable<GpsMapPoint> points)
        {
            List<TrackMarker> markers = new List<TrackMarker>();

            // Returns an empty list when no circuit map is hooked.
            if (m_circuitMap != null)
            {
                GpsMapPoint first = points.First();
                GpsMapPoint last = points.Last();

                if ((first.Latitude == last.Latitude) && (first.Longitude == last.Longitude))
                {
                    markers.Add(GenerateMarkerAtLocation(TrackMarkerType.StartFinish, first));
                }
                else
                {
                    markers.Add(GenerateMarkerAtLocation(TrackMarkerType.Start, first));
                    markers.Add(GenerateMarkerAtLocation(TrackMarkerType.Finish, last));
                }

                // Each split distance lands on the last point at or before it. With point
                // distances 0, 10 and 20, a split at 15 lands on the point at 10.
                foreach (float split in m_circuitMap.Splits)
                {
                    GpsMapPoint point = points.LastOrDefault(pt => pt.Distance <= split);
                    markers.Add(GenerateMarkerAtLocation(TrackMarkerType.Sector, point));
                }
            }

            return markers;
        }

        IEnumerable<TrackSegment> GenerateSegments(IEnumerable<GpsMapPoint> points)
        {
            IEnumerable<TrackSegment> segments = null;

            if (m_circuitMap != null)
            {
                // StartPoint and EndPoint are inclusive indices, so StartPoint 3 and EndPoint 5
                // take points 3, 4 and 5. Angles are multiplied by 180/π to give the degrees
                // TrackPoint documents. Point names are left empty.
                segments = m_circuitMap.Segments.Select(s => new TrackSegment(s.Name, s.Type == MapSegmentType.Corner ? TrackSegmentType.Corner : TrackSegmentType.Straight, points.Skip(s.StartPoint).Take(s.EndPoint - s.StartPoint + 1).Select(p => new TrackPoint(string.Empty, p.Latitude * 57.295779513082323, p.Longitude * 57.295779513082323, p.Altitude, p.Heading * 57.295779513082323, p.Distance))));
            }

            return segments;
        }

        /// <summary>
        /// Only drops the subscriptions. The current TrackMap stays until the ADM reports a new
        /// circuit map or terminates.
        /// </summary>
        void m_circuitMap_Terminating(object sender, EventArgs e)
        {
            UnhookCircuitMap();
        }

        void m_circuitMap_SplitsChanged(object sender, EventArgs e)
        {
            if (TrackMap != null)
            {
                // The markers are replaced on the existing Track, so the model is kept and
                // TrackMapChanged is not raised.
                var markers = GenerateMarkers(m_circuitMap.Points.Cast<GpsMapPoint>());
                TrackMap.Track.Markers = markers;
                ((TrackMapModel)TrackMap).RevertMarkers();
            }
        }

        void m_circuitMap_SegmentsChanged(object sender, EventArgs e)
        {
            if (TrackMap != null)
            {
                // As for splits, only the Track's segments are replaced and the model itself is
                // kept.
                var segments = GenerateSegments(m_circuitMap.Points.Cast<GpsMapPoint>());
                TrackMap.Track.Segments = segments;
                ((TrackMapModel)TrackMap).RevertSegments();
            }
        }

        /// <summary>
        /// The marker's point comes from MapLocationModel.GetTrackPoint. It is fed the point's
        /// distance and angles scaled by 180/π, like the segment points.
        /// </summary>
        static TrackMarker GenerateMarkerAtLocation(TrackMarkerType markerType, GpsMapPoint point)
        {
            MapLocationModel presenter = new MapLocationModel(0, point.Distance, point.Latitude * 57.295779513082323, point.Longitude * 57.295779513082323, point.Altitude, point.Heading * 57.295779513082323, true);
            return new TrackMarker(string.Empty, markerType, presenter.GetTrackPoint());
        }
    }
}
