using System;
using System.Collections.Generic;
using System.Linq;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Models;

namespace Qualefen.Toolbox
{
    /// <summary>
    /// Converts between GPSCircuitMap distances (0 to GPSCircuitMap.MapLength) and map distances (0
    /// to the map length), and finds the map distance that best matches the current position.
    /// </summary>
    internal class MapDistanceMaths : IDisposable
    {
        private IMapSettings m_mapSettings;
        private IList<MapLocationModel> m_mapLocations = new List<MapLocationModel>();
        private double m_mapLength;

        private MapLocationModel m_currentLocation;

        public MapDistanceMaths(IMapSettings mapSettings)
        {
            if (mapSettings == null)
            {
                throw new ArgumentNullException("mapSettings");
            }

            m_mapSettings = mapSettings;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the settings reference is dropped, so members that read m_mapSettings fail after
        /// disposal.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_mapSettings = null;
            }
        }

        public int MaxIndex => m_mapLocations.Count - 1;
        public MapLocationModel CurrentLocation
        {
            get => m_currentLocation;
            set => m_currentLocation = value;
        }
        /// <summary>
        /// An empty map gives false.
        /// </summary>
        public bool CurrentLocationIsInRangeOfMap => m_mapLocations.Any(mapLocation => mapLocation.GetDistanceTo(m_currentLocation) < m_mapSettings.MaxAllowedSeparationForDistanceComparison);
        /// <summary>
        /// First() throws if no map has been loaded yet.
        /// </summary>
        public double MapDistanceAtFirstLocation => GPSCircuitMapDistanceToMapDistance(m_mapLocations.First().Distance);
        public double MapDistanceAtCurrentLocation => GPSCircuitMapDistanceToMapDistance(m_currentLocation.Distance);

        public void UpdateMap(List<MapLocationModel> mapLocations, double mapLength)
        {
            // The list is kept by reference, so later changes the caller makes to it are seen
            // here.
            m_mapLocations = mapLocations;
            m_mapLength = mapLength;
        }

        public bool CanCompareDistances(double trackLength)
        {
            // Relative difference against the map length, e.g. map 5000 and track 5100 give 0.02,
            // which must not exceed the setting.
            return Math.Abs((m_mapLength - trackLength) / m_mapLength) <= m_mapSettings.MaxAllowedDifferenceInLengthForDistanceComparison;
        }

        public double? GetBestMatchMapDistance(int previousBestMatchIndex, double previousBestMatchMapDistance, out int currentBestMatchIndex)
        {
            //Get the locations which would provide a better match. No sorting is done here yet; need to make sure that for each unique map distance we get the location
            //in the data set that matches best. We will then iterate through these 'unique' locations to find one matching the current location
            var mapLocationsWithBetterMatches = new List<MapLocationMatchProperties>();

            // The search never looks before the previous best index, so the returned index never
            // moves backwards.
            for (var mapLocationIndex = previousBestMatchIndex; mapLocationIndex < m_mapLocations.Count; mapLocationIndex++)
            {
                var mapLocation = m_mapLocations[mapLocationIndex];

                //Ignore candidate map locations if they are a long way from the previous best match, to smooth out noise
                var differenceInMapDistance = GPSCircuitMapDistanceToMapDistance(mapLocation.Distance) - previousBestMatchMapDistance;
                var absoluteDifferenceInMapDistance = Math.Abs(differenceInMapDistance);
                // The signed difference is kept for weighting, but candidates behind and ahead are
                // both accepted.
                if (absoluteDifferenceInMapDistance < m_mapSettings.MaxAllowedChangeInMapDistance)
                {
                    double componentOfDisplacementInline, componentOfDisplacementPerpendicular;
                    mapLocation.GetComponentsOfDistanceTo(m_currentLocation, out componentOfDisplacementInline, out componentOfDisplacementPerpendicular);

                    //Ignore candidate map locations if they have their current position a long way off either the inline or perpendicular of them, to smooth out noise
                    //and make sure we can recover from wrong distance with a good enough position match, for situations such as near corners where distance becomes less accurate.
                    var absoluteComponentOfDisplacementInline = Math.Abs(componentOfDisplacementInline);
                    var absoluteComponentOfDisplacementPerpendicular = Math.Abs(componentOfDisplacementPerpendicular);
                    // Both limits are strict, so a component equal to its limit rejects the
                    // candidate.
                    if (absoluteComponentOfDisplacementInline < m_mapSettings.MaxAllowedInlineComponentOfDistance
                        && absoluteComponentOfDisplacementPerpendicular < m_mapSettings.MaxAllowedPerpendicularComponentOfDistance)
                    {
                        mapLocationsWithBetterMatches.Add(new MapLocationMatchProperties(
                            mapLocation, mapLocationIndex, componentOfDisplacementInline, componentOfDisplacementPerpendicular, differenceInMapDistance));
                    }
                }
                else
                {
                    //Optimisation: if we are here it means we have gone beyond the range of track distance that we can allow for improving the distance match
                    //so we can terminate the search because all map locations after this one won't be any better. If we were sure that the distance measure 
                    //did not wrap around (i.e. was monotonic) then we could speed the search up by starting in the middle and deciding which direction to 
                    //search in, but since this is being used on the circuit map dynamic range measurement data the distance measure can wrap around
                    if (mapLocationsWithBetterMatches.Any())
                    {
                        // Out-of-range locations before the first candidate are skipped without
                        // stopping, because the distance can wrap around.
                        break;
                    }
                }
            }

            //Get unique locations with better matches sorted by weighted displacements (inline, perpendicular, distance)
            var sortedMapLocationsWithBetterMatches = mapLocationsWithBetterMatches.OrderBy(mapLocation =>
                m_mapSettings.InlineDisplacementWeight * Math.Abs(mapLocation.InlineComponentOfDistance)
                + m_mapSettings.PerpendicularDisplacmentWeight * Math.Abs(mapLocation.PerpendicularComponentOfDistance)
                + m_mapSettings.DifferenceInMapDistanceWeight * Math.Abs(mapLocation.DifferenceInMapDistance));

            //Result is the modified map distance of the best match for us
            double? mapDistance = null;
            // OrderBy is stable, so among equal weighted scores the lowest index wins. There is no
            // candidate when nothing passed the filters.
            var bestMapLocationMatch = sortedMapLocationsWithBetterMatches.FirstOrDefault();
            if (bestMapLocationMatch != null)
            {
                //Calculate the current map distance and limit it to actual map length to smooth out noisy signals and give us a little room for error
                //without completely losing our position on the map - we could for example get pushed into the pit fence, and this would avoid
                //us being stuck outside the track barriers
                mapDistance = GPSCircuitMapDistanceToMapDistance(bestMapLocationMatch.Location.Distance) + bestMapLocationMatch.InlineComponentOfDistance;
                // Clamps to the range 0 to map length, e.g. a match at map distance 10 with an
                // inline component of -15 gives -5, which becomes 0.
                if (mapDistance < 0 && mapDistance != null)
                {
                    mapDistance = 0;
                }
                else if (mapDistance > m_mapLength && mapDistance != null)
                {
                    mapDistance = m_mapLength;
                }

                currentBestMatchIndex = bestMapLocationMatch.Index;
            }
            else
            {
                // With no match, null is returned and the index is left unchanged so the next
                // search starts from the same place.
                currentBestMatchIndex = previousBestMatchIndex;
            }

            //Final result is a map distance
            return mapDistance;      
        }

        public double GPSCircuitMapDistanceToMapDistance(double distance)
        {
            // Scales by mapLength / GPSCircuitMap.MapLength, e.g. half of GPSCircuitMap.MapLength
            // on a 5000 map gives 2500. Only the upper end is capped, so negative input stays
            // negative.
            return Math.Min(distance * m_mapLength / GPSCircuitMap.MapLength, m_mapLength);
        }

        public double GPSCircuitMapDistanceToDistance(double distance, double length)
        {
            return Math.Min(distance * length / GPSCircuitMap.MapLength, length);
        }

        /// <summary>
        /// Inverse of GPSCircuitMapDistanceToMapDistance, capped at GPSCircuitMap.MapLength.
        /// </summary>
        public double MapDistanceToGPSCircuitMapDistance(double distance)
        {
            return Math.Min(distance / m_mapLength * GPSCircuitMap.MapLength, GPSCircuitMap.MapLength);
        }

        public double DistanceToGPSCircuitMapDistance(double distance, double length)
        {
            return Math.Min(distance / length * GPSCircuitMap.MapLength, GPSCircuitMap.MapLength);
        }

        /// <summary>
        /// Immutable record of one candidate that passed the filters, holding the values used to
        /// rank it.
        /// </summary>
        private class MapLocationMatchProperties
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
    }
}
