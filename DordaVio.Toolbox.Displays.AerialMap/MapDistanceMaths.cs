using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maps.MapControl.WPF;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.AerialMap.Models;

namespace DordaVio.Toolbox.Displays.AerialMap
{
    /// <summary>
    /// Matches the current GPS location to a distance along the mapped track. Also converts between
    /// normalised circuit-map distances and distances on a map of m_mapLength.
    /// </summary>
    class MapDistanceMaths : IDisposable
    {
        MapSettings m_mapSettings;

        /// <summary>
        /// Zero until UpdateMap is called. The conversions and CanCompareDistances divide by or
        /// scale with it, so UpdateMap must come first.
        /// </summary>
        double m_mapLength;

        /// <summary>
        /// Empty until UpdateMap. While empty, MaxIndex is -1 and MapDistanceAtFirstLocation
        /// throws.
        /// </summary>
        IList<MapLocationModel> m_mapLocations = new List<MapLocationModel>();

        MapLocationModel m_currentLocation;

        /// <summary>
        /// Creates a new map distance maths object with the specified <see cref="MapSettings"/>.
        /// </summary>
        /// <param name="mapSettings"><see cref="MapSettings"/> object with data about how distances are to be calculated.</param>
        /// <exception cref="ArgumentNullException"><paramref name="mapSettings"/> is null.</exception>
        public MapDistanceMaths(MapSettings mapSettings)
        {
            if (mapSettings == null)
                throw new ArgumentNullException("mapSettings");

            m_mapSettings = mapSettings;
        }

        #region Disposal

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After disposal, members that read settings throw NullReferenceException.
                m_mapSettings = null;
            }
        }

        #endregion

        public int MaxIndex
        {
            get { return m_mapLocations.Count - 1; }
        }

        public MapLocationModel CurrentLocation
        {
            get { return m_currentLocation; }
            set { m_currentLocation = value; }
        }

        public bool CurrentLocationIsInRangeOfMap
        {
            // False for an empty map. CurrentLocation must be set, and the limit is strict.
            get { return m_mapLocations.Any(mapLocation => mapLocation.GetDistanceTo(m_currentLocation) < m_mapSettings.MaxAllowedSeparationForDistanceComparison); }
        }

        public double MapDistanceAtFirstLocation
        {
            get { return GPSCircuitMapDistanceToMapDistance(m_mapLocations.First().Distance); }
        }

        public double MapDistanceAtCurrentLocation
        {
            get { return GPSCircuitMapDistanceToMapDistance(m_currentLocation.Distance); }
        }

        /// <summary>
        /// Update the mapped locations and map distance.
        /// </summary>
        /// <param name="mapLocations"><see cref="MapLocationModel"/> list containing lat/lon and distance information for each point of the map.</param>
        /// <param name="mapLength">Length of the map, in distance units.</param>
        public void UpdateMap(List<MapLocationModel> mapLocations, double mapLength)
        {
            // The caller's list is kept by reference, so later changes to it are seen here.
            m_mapLocations = mapLocations;
            m_mapLength = mapLength;
        }

        /// <summary>
        /// Determins if we can directly compare <see cref="MapLocationModel"/> distances for map and displayed track.
        /// </summary>
        /// <returns>True if we can directly compare <see cref="MapLocationModel"/> distances for map and displayed <see cref="IMapModel"/>.</returns>
        public bool CanCompareDistances(double trackLength)
        {
            // Relative difference against the map length. Example: map 4000 and track 4600 give
            // 0.15, within the default 0.2.
            return Math.Abs((m_mapLength - trackLength) / m_mapLength) <= m_mapSettings.MaxAllowedDifferenceInLengthForDistanceComparison;
        }

        /// <summary>
        /// Searches forward from previousBestMatchIndex for the best-scoring point near the current
        /// location. When nothing matches, it returns null and keeps the index. Otherwise it
        /// returns a distance clamped to 0..m_mapLength and the index of that point.
        /// </summary>
        public double? GetBestMatchMapDistance(int previousBestMatchIndex,
                                               double previousBestMatchMapDistance,
                                               out int currentBestMatchIndex)
        {
            List<MapLocationMatchProperties> displacements = new List<MapLocationMatchProperties>();

            // Calculate the component alongside and perpendicular to the location at which there's a match calculated as
            // the weighted average of there being a good match and the distance being similarly close at that location.
            for (int i = previousBestMatchIndex; i < m_mapLocations.Count; i++)
            {
                MapLocationModel mapLocation = m_mapLocations[i];
                double distance = GPSCircuitMapDistanceToMapDistance(mapLocation.Distance);

                double differenceInMapDistance = distance - previousBestMatchMapDistance;
                // Points outside the map-distance window are skipped until a candidate exists.
                // After that, the first point outside the window ends the search.
                if (Math.Abs(differenceInMapDistance) < m_mapSettings.MaxAllowedChangeInMapDistance)  
                {
                    double inlineDisplacement;
                    double perpendicularDisplacement;
                    mapLocation.GetComponentsOfDistanceTo(m_currentLocation, out inlineDisplacement, out perpendicularDisplacement);
                    double absInlineDisplacement = Math.Abs(inlineDisplacement);
                    double absPerpendicularDisplacement = Math.Abs(perpendicularDisplacement);

                    if (absInlineDisplacement < m_mapSettings.MaxAllowedInlineComponentOfDistance
                        && absPerpendicularDisplacement < m_mapSettings.MaxAllowedPerpendicularComponentOfDistance)
                    {
                        displacements.Add(new MapLocationMatchProperties(mapLocation, i, inlineDisplacement, perpendicularDisplacement, differenceInMapDistance));
                    }
                }
                else
                {
                    // If there are matchs, and this fails the map distance condition, then we've gone out of range, so stop checking
                    if (displacements.Any())
                        break;
                }
            }

            // The lowest weighted score wins. OrderBy is stable, so on a tie the earlier point is
            // chosen.
            var orderedDisplacements = displacements.OrderBy(mapLocation =>
                m_mapSettings.InlineDisplacementWeight * Math.Abs(mapLocation.InlineComponentOfDistance)
                + m_mapSettings.PerpendicularDisplacmentWeight * Math.Abs(mapLocation.PerpendicularComponentOfDistance)
                + m_mapSettings.DifferenceInMapDistanceWeight * Math.Abs(mapLocation.DifferenceInMapDistance));

            double? updatedMapDistance = null;
            MapLocationMatchProperties location = orderedDisplacements.FirstOrDefault();
            if (location != null)
            {
                // The signed inline component moves the result past or before the matched point.
                // Example: normalised 32767.5 on a 4000 map is 2000; an inline component of 12
                // gives 2012.
                updatedMapDistance = GPSCircuitMapDistanceToMapDistance(location.Location.Distance)
                   + location.InlineComponentOfDistance;

                // Ensure match has not gone over the start/finish line
                if (updatedMapDistance < 0.0)
                    updatedMapDistance = 0.0;
                else if (updatedMapDistance > m_mapLength)
                    updatedMapDistance = m_mapLength;

                currentBestMatchIndex = location.Index;
            }
            else
            {
                // Left unchanged so the next search starts from the same point.
                currentBestMatchIndex = previousBestMatchIndex;
            }

            return updatedMapDistance;
        }

        class MapLocationMatchProperties
        {
            public readonly MapLocationModel Location;
            public readonly int Index;

            public readonly double InlineComponentOfDistance;
            public readonly double PerpendicularComponentOfDistance;

            public readonly double DifferenceInMapDistance;

            public MapLocationMatchProperties(MapLocationModel location, int index, double inlineComponentOfDistance, double perpendicularComponentOfDistance, double differenceInMapDistance)
            {
                Location = location;
                Index = index;
                InlineComponentOfDistance = inlineComponentOfDistance;
                PerpendicularComponentOfDistance = perpendicularComponentOfDistance;
                DifferenceInMapDistance = differenceInMapDistance;
            }
        }

        #region Map Distance Conversions

        /// <summary>
        /// Converts distance from a circuit map distance (normalised to 65535) to the distance of the track.
        /// </summary>
        /// <param name="distance">Distance, in metres, to be converted.</param>
        /// <returns>The distance on the current map for the specified <paramref name="distance"/>.</returns>
        public double GPSCircuitMapDistanceToMapDistance(double distance)
        {
            // Capped at m_mapLength but not floored. Example: 16383.75 on a 5000 map gives 1250;
            // 70000 gives 5000.
            return Math.Min((distance * m_mapLength) / GPSCircuitMap.MapLength, m_mapLength);
        }

        /// <summary>
        /// Converts distance from a circuit map distance (normalised to 65535) to the distance of a track of the specified length.
        /// </summary>
        /// <param name="distance">Distance, in metres, to be converted.</param>
        /// <param name="length">Length of the track.</param>
        /// <returns>The distance on the track for the specified <paramref name="distance"/>.</returns>
        public double GPSCircuitMapDistanceToDistance(double distance, double length)
        {
            return Math.Min((distance * length) / GPSCircuitMap.MapLength, length);
        }

        /// <summary>
        /// Converts distance from a track distance to a normalised circuit map distance (to 65535).
        /// </summary>
        /// <param name="distance">Distance, in metres, to be converted.</param>
        /// <returns>The distance on a normalised map for the specified <paramref name="distance"/>.</returns>
        public double MapDistanceToGPSCircuitMapDistance(double distance)
        {
            // Inverse of the above, capped at 65535. Example: 1250 on a 5000 map gives 16383.75.
            return Math.Min((distance / m_mapLength) * GPSCircuitMap.MapLength, GPSCircuitMap.MapLength);
        }

        /// <summary>
        /// Converts distance from a distance on a track of the specified length to a normalised circuit map distance (to 65535).
        /// </summary>
        /// <param name="distance">Distance, in metres, to be converted.</param>
        /// <param name="length">Length of the track.</param>
        /// <returns>The distance on a normalised map for the specified <paramref name="distance"/>.</returns>
        public double DistanceToGPSCircuitMapDistance(double distance, double length)
        {
            // With a length of 0, a positive distance gives 65535 and a zero distance gives NaN.
            return Math.Min((distance / length) * GPSCircuitMap.MapLength, GPSCircuitMap.MapLength);
        }

        #endregion
    }
}
