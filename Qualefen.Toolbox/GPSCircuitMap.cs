/*
 * Builds a GPS circuit map's displayed points and segments from one of three map models,
 * preferring a valid track map, then a valid datum map, then a valid current map. For a model that
 * is not a TrackMapModel, points are cut at the end of the selected time region and scaled by the
 * factor that takes the location distance at that end to 65535. A TrackMapModel is used whole and
 * unscaled. GenerateMapPoints runs at construction and again when a source model's segments
 * change, refilling the shared point list, replacing the segment set and raising the points,
 * segments and length notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using DordaVio.DataAnalysis;
using Qualefen.Infrastructure;
using System.Drawing;

using Microsoft.Maps.MapControl.WPF;
using Qualefen.Toolbox.Models;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.UI;

namespace Qualefen.Toolbox
{
    /// <summary>
    /// Represents a circuit map that uses GPS.
    /// </summary>
    public sealed class GPSCircuitMap : CircuitMap
    {
        #region Member Variables
        /// <summary>
        /// Every add, remove or replace on this list is forwarded as a splits-changed notification
        /// by m_splits_CollectionChanged.
        /// </summary>
        ObservableCollection<float> m_splits = new ObservableCollection<float>();

        const string s_mapType = "QualefenTbxMaps.GPSMap";

        public static double MapLength = 65535d;

        IMapModel m_trackMap;
        IMapModel m_currentMap;
        IMapModel m_datumMap;
        ITimeRegionsModel m_currentTimeRegions;
        ITimeRegionsModel m_datumTimeRegions;
        /// <summary>
        /// The same list instance is kept for the object's lifetime. GenerateMapPoints clears and
        /// refills it, so the list handed out by MapPointModels stays current.
        /// </summary>
        readonly List<MapPointModel> m_mapPointModels = new List<MapPointModel>();
        /// <summary>
        /// Replaced by a fresh MapSegments on each rebuild, so a reference obtained earlier keeps
        /// the old segments.
        /// </summary>
        MapSegments m_segments = new MapSegments();
        Color m_straightColor;
        Color m_cornerColor;
        float m_initialAngle;
        string m_name;
        #endregion
        #region Constructor
        /// <summary>
        /// All five models are required. Handlers are attached before GenerateMapPoints runs, and
        /// that call always leaves at least one point, so Points is never empty after construction.
        /// </summary>
        internal GPSCircuitMap(ITrackMapModel trackMap, ICurrentMapModel currentMap, IDatumMapModel datumMap, ICurrentTimeRegionsModel currentTimeRegions, IDatumTimeRegionsModel datumTimeRegions, Color cornerColor, Color straightColor)
        {
            if (trackMap == null)
                throw new ArgumentNullException("trackMap");
            if (currentMap == null)
                throw new ArgumentNullException("currentMap");
            if (datumMap == null)
                throw new ArgumentNullException("datumMap");
            if (currentTimeRegions == null)
                throw new ArgumentNullException("currentTimeRegions");
            if (datumTimeRegions == null)
                throw new ArgumentNullException("datumTimeRegions");

            m_trackMap = trackMap;
            m_trackMap.SegmentsChanged += m_trackMap_SegmentsChanged;
            m_currentMap = currentMap;
            m_currentMap.SegmentsChanged += m_currentMap_SegmentsChanged;
            m_datumMap = datumMap;
            m_datumMap.SegmentsChanged += m_datumMap_SegmentsChanged;
            m_currentTimeRegions = currentTimeRegions;
            m_datumTimeRegions = datumTimeRegions;
            m_cornerColor = cornerColor;
            m_straightColor = straightColor;
            m_splits.CollectionChanged += m_splits_CollectionChanged;

            GenerateMapPoints();
        }

        /// <summary>
        /// Detaches from every source model and from the splits collection, then drops the
        /// references, so later segment changes no longer regenerate points. The detach steps are
        /// null-guarded, so repeating them does nothing. Splits returns null afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (m_trackMap != null)
                {
                    m_trackMap.SegmentsChanged -= m_trackMap_SegmentsChanged;
                    m_trackMap = null;
                }
                if (m_currentMap != null)
                {
                    m_currentMap.SegmentsChanged -= m_currentMap_SegmentsChanged;
                    m_currentMap = null;
                }
                if (m_datumMap != null)
                {
                    m_datumMap.SegmentsChanged -= m_datumMap_SegmentsChanged;
                    m_datumMap = null;
                }
                if (m_splits != null)
                {
                    m_splits.CollectionChanged -= m_splits_CollectionChanged;
                    m_splits = null;
                }
            }
        }
        #endregion
        #region MapSegmentType Colors
        /// <summary>
        /// Only Corner and Straight have colours; any other value throws.
        /// </summary>
        public override Color GetSegmentTypeColor(MapSegmentType type)
        {
            Color result;
            switch (type)
            {
                case MapSegmentType.Corner:
                    result = m_cornerColor;
                    break;
                case MapSegmentType.Straight:
                    result = m_straightColor;
                    break;
                default:
                    throw new DordaVio.UnexpectedEnumValueException("type", (int)type, typeof(MapSegmentType));
            }
            return result;
        }
        /// <summary>
        /// ColorsChanged is raised even when the new colour equals the old one.
        /// </summary>
        public override void SetSegmentTypeColor(MapSegmentType type, Color color)
        {
            switch (type)
            {
                case MapSegmentType.Corner:
                    m_cornerColor = color;
                    break;
                case MapSegmentType.Straight:
                    m_straightColor = color;
                    break;
                default:
                    throw new DordaVio.UnexpectedEnumValueException("type", (int)type, typeof(MapSegmentType));
            }
            OnColorsChanged(EventArgs.Empty);
        }
        #endregion
        #region Properties
        public override float InitialAngle
        {
            get
            {
                return m_initialAngle;
            }
        }

        /// <summary>
        /// Raises a notification only on an actual change. GenerateMapPoints sets the angle from
        /// the start location's heading on every build.
        /// </summary>
        void SetInitialAngle(float angle)
        {
            if (m_initialAngle != angle)
            {
                m_initialAngle = angle;
                OnInitialAngleChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Read from the model that Map picks at the time of the call, not from the stored points;
        /// 0 when no model is valid. Setting it throws.
        /// </summary>
        public override float Length
        {
            get
            {
                return Map != null ? (float)Map.Length : 0f;
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        public override string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                if (m_name != value)
                {
                    m_name = value;
                    OnNameChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Returns a new read-only snapshot on each read, so later rebuilds do not alter a snapshot
        /// already taken.
        /// </summary>
        public override ReadOnlyCollection<MapPoint> Points
        {
            get
            {
                return new ReadOnlyCollection<MapPoint>(m_mapPointModels.Cast<MapPoint>().ToList());
            }
        }

        public override MapSegments Segments
        {
            get
            {
                return m_segments;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override IList<float> Splits
        {
            get
            {
                return m_splits;
            }
        }

        public override string Type
        {
            get
            {
                return s_mapType;
            }
        }

        public override long TypicalDuration
        {
            get
            {
                return 0;
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        #endregion
        #region Methods
        protected override void Subscribe()
        {
        }

        protected override void Unsubscribe()
        {
        }
        #endregion
        #region Private Properties
        /// <summary>
        /// The track map needs segments. When a reference model with locations exists (the datum
        /// map if it has segments, otherwise the current map), a closed track must run in the same
        /// direction as that reference. An open track is accepted only if the reference is open.
        /// With no such reference, having segments is enough.
        /// </summary>
        internal bool TrackMapValid
        {
            get
            {
                bool result = m_trackMap != null && m_trackMap.Segments.Any();
                if (result) // track map exists
                {
                    IMapModel refMap = null;
                    if (DatumMapValid)
                    {
                        refMap = m_datumMap;
                    }
                    else if (CurrentMapValid)
                    {
                        refMap = m_currentMap;
                    }
                    if (refMap != null && refMap.Locations.Any())
                    {
                        if (m_trackMap.IsClosed)
                        {
                            result = refMap.Direction == m_trackMap.Direction;
                        }
                        else
                        {
                            result = !refMap.IsClosed;
                        }
                    }
                }
                return result;
            }
        }

        bool CurrentMapValid
        {
            get
            {
                return m_currentMap != null && m_currentMap.Segments.Any();
            }
        }

        /// <summary>
        /// Internal so MapDataProvider can report it.
        /// </summary>
        internal bool DatumMapValid
        {
            get
            {
                return m_datumMap != null && m_datumMap.Segments.Any();
            }
        }

        /// <summary>
        /// Evaluated on every read, so it follows each model's current state. For example, a closed
        /// track whose direction differs from a valid datum map gives way to the datum map; null
        /// when no model has segments.
        /// </summary>
        IMapModel Map
        {
            get
            {
                IMapModel result = null;
                if (TrackMapValid)
                {
                    result = m_trackMap;
                }
                else if (DatumMapValid)
                {
                    result = m_datumMap;
                }
                else if (CurrentMapValid)
                {
                    result = m_currentMap;
                }
                return result;
            }
        }

        internal List<MapPointModel> MapPointModels
        {
            get { return m_mapPointModels; }
        }

        /// <summary>
        /// Uses the same datum-before-current order as Map, so the regions belong to the map that
        /// Map falls back to.
        /// </summary>
        ITimeRegionsModel TimeRegions
        {
            get
            {
                ITimeRegionsModel result = null;
                if (DatumMapValid)
                {
                    result = m_datumTimeRegions;
                }
                else if (CurrentMapValid)
                {
                    result = m_currentTimeRegions;
                }
                return result;
            }
        }

        /// <summary>
        /// An item marked IsSelected wins. Otherwise the model's SelectedTimeRegion is used, which
        /// may itself be null, and GenerateMapPoints then leaves the existing points in place.
        /// </summary>
        TimeRegion TimeRegion
        {
            get
            {
                TimeRegion result = null;
                var timeRegions = TimeRegions;
                if (timeRegions != null)
                {
                    var selectedRegion = timeRegions.Items.FirstOrDefault(r => r.IsSelected);
                    result = selectedRegion != null ? selectedRegion.Region : timeRegions.SelectedTimeRegion;
                }
                return result;
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Builds into local lists and copies them into the fields only at the end, so a missing
        /// map or region leaves the previous points and segments untouched. The notifications at
        /// the end are raised on every call, whether or not anything was rebuilt.
        /// </summary>
        void GenerateMapPoints()
        {
            var map = Map;
            if (map != null)
            {
                // Only a model whose object is a TrackMapModel counts as a track map here; it is
                // used whole, with no time region and no scaling. Any other model needs a time
                // region.
                ITrackMapModel trackMap = map as TrackMapModel;
                bool isTrackMap = trackMap != null;
                var region = isTrackMap ? null : TimeRegion;

                if (isTrackMap || region != null)
                {
                    var segments = new MapSegments();
                    var mapPointModels = new List<MapPointModel>();

                    // Every point is placed relative to the start location, and that location's
                    // heading becomes the initial angle.
                    var location = map.StartLocation;
                    SetInitialAngle((float)location.Heading);
                    bool done = false;
                    // Carried across segment boundaries, so interpolation also works when the
                    // region end falls between the last location of one segment and the first of
                    // the next.
                    MapLocationModel lastLocation = null;

                    // For example, if the location distance at the region end is 1310.7, the
                    // factor is 50, and a point at distance 655.35 becomes 32767.5.
                    double distanceScale = isTrackMap ? 1.0 : CalculateDistanceScale(region, map);

                    foreach (MapSegmentModel mapSegment in map.Segments)
                    {
                        // Index of this segment's first point in the combined list.
                        var startPoint = mapPointModels.Count;

                        foreach (MapLocationModel currentLocation in mapSegment.Locations)
                        {
                            if (isTrackMap)
                            {
                                var mapPoint = location.GetRelativeMapPoint(currentLocation);
                                mapPointModels.Add(mapPoint);
                            }
                            else
                            {
                                // Locations up to and including the region end are kept. One lying
                                // exactly at the end is added and finishes the build.
                                if (currentLocation.Time <= region.End)
                                {
                                    var mapPoint = location.GetRelativeMapPoint(currentLocation);
                                    if (distanceScale != 1.0)
                                    {
                                        mapPoint.SetDistance(mapPoint.Distance * distanceScale);
                                    }
                                    mapPointModels.Add(mapPoint);
                                    if (currentLocation.Time == region.End)
                                    {
                                        done = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    // We have just encountered an existing location that has a time beyond the time region requested.
                                    //  In this case, we need to create a new location.
                                    if (lastLocation != null)
                                    {
                                        // Fraction of the way from the previous location to this
                                        // one at which the region end falls. For example, times 10
                                        // and 14 with an end of 11 give 0.25.
                                        double interpolationProportion = (region.End - lastLocation.Time) / (currentLocation.Time - lastLocation.Time);
                                        var interpolatedLocation = MapLocationModel.Interpolate(lastLocation, currentLocation, interpolationProportion);
                                        var interpolatedMapPoint = location.GetRelativeMapPoint(interpolatedLocation);
                                        if (distanceScale != 1.0)
                                        {
                                            interpolatedMapPoint.SetDistance(interpolatedMapPoint.Distance * distanceScale);
                                        }
                                        mapPointModels.Add(interpolatedMapPoint);
                                    }
                                    // If the very first location is already past the end, there is
                                    // no previous location, so nothing is added for it and the
                                    // build stops.
                                    done = true;
                                    break;
                                }
                            }

                            lastLocation = currentLocation;
                        }

                        // Once any point exists, each processed segment is recorded with an index
                        // range from its first point to the current last point. Its start distance
                        // is scaled, and its end distance is taken from that last point. Segments
                        // processed before the first point are skipped.
                        if (mapPointModels.Any())
                        {
                            segments.Add(new MapSegment(mapSegment.Name, mapSegment.Name, mapSegment.StartDistance * distanceScale, mapPointModels.Last().Distance, mapSegment.Type, startPoint, mapPointModels.Count - 1));
                        }

                        //Found the end of the time region.  No need to continue looping.
                        if (done)
                        {
                            break;
                        }

                    }

                    // Reached whenever a build ran, even one that produced no points; the list is
                    // then emptied and receives the placeholder below.
                    m_mapPointModels.Clear();
                    m_mapPointModels.AddRange(mapPointModels);
                    m_segments = segments;
                }
            }

            // Keeps at least one point, built from zeros, so consumers never see an empty list.
            if (!m_mapPointModels.Any())
            {
                m_mapPointModels.Add(new MapPointModel(0, 0, 0, 0, new MapLocationModel(0, 0, 0, 0, 0, 0)));
            }

            // Raised in the order points, segments, length.
            OnPointsChanged(EventArgs.Empty);
            OnSegmentsChanged(EventArgs.Empty);
            OnLengthChanged(EventArgs.Empty);
        }

        // Helper method to calculate inverse distance scale compensation ratio
        private double CalculateDistanceScale(TimeRegion region, IMapModel map)
        {
            // Stays 1.0 when no location reaches the region end, which leaves the points unscaled.
            // Otherwise it becomes 65535 divided by the location distance at the end time, taken
            // exactly or interpolated.
            double distanceScale = 1.0;
            double distance = 0d;

            MapLocationModel lastLocation = null;
            bool done = false;

            foreach (MapSegmentModel mapSegment in map.Segments)
            {
                foreach (MapLocationModel currentLocation in mapSegment.Locations)
                {
                    // The first location at or past the end decides the result, and walking stops
                    // there.
                    if (currentLocation.Time >= region.End)
                    {
                        if (currentLocation.Time == region.End)
                        {
                            done = true;
                            distanceScale = 65535d / currentLocation.Distance;
                            break;
                        }
                        if (lastLocation != null)
                        {
                            double interpolationProportion = (region.End - lastLocation.Time) / (currentLocation.Time - lastLocation.Time);
                            // Applies the same time proportion to distance. For example, a
                            // previous location at distance 100 and time 10, this one at 500 and
                            // time 14, and an end of 11 give 200 and a factor of 327.675.
                            distance = lastLocation.Distance + (interpolationProportion * (currentLocation.Distance - lastLocation.Distance));
                            distanceScale = 65535d / distance;
                        }
                        // With no previous location, because the first location is already past
                        // the end, the factor stays 1.0.
                        done = true;
                        break;
                    }

                    lastLocation = currentLocation;
                }

                if (done)
                {
                    break;
                }
            }

            return distanceScale;
        }

        /// <summary>
        /// A track change can alter both the track's points and its validity, so it always triggers
        /// a rebuild.
        /// </summary>
        void m_trackMap_SegmentsChanged(object sender, EventArgs e)
        {
            GenerateMapPoints();
        }

        void m_currentMap_SegmentsChanged(object sender, EventArgs e)
        {
            // current map only affects the display (directly or via track outline validity) if no datum map available
            if (!DatumMapValid)
            {
                GenerateMapPoints();
            }
        }

        void m_datumMap_SegmentsChanged(object sender, EventArgs e)
        {
            // datum map affects both its own display and whether the track map is valid
            GenerateMapPoints();
        }

        void m_splits_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnSplitsChanged(EventArgs.Empty);
        }
        #endregion
    }
}
