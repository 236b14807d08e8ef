/*
 * Represents a geographic sample that adds time, along-map distance and heading to latitude,
 * longitude and altitude, and converts it into earth-centred and local Cartesian points.
 * GetMapPoint caches one earth-centred MapPointModel per instance. GetRelativeMapPoint expresses
 * another location in a local frame anchored here, and GetDistanceTo and GetComponentsOfDistanceTo
 * build on it. Interpolate blends two samples value by value, with longitude and heading routed
 * through InterpolateAngle so that crossing the seam takes the short way round.
 */
using System;
using System.Windows;
using Qualefen.Toolbox.Tracks;
using Microsoft.Maps.MapControl.WPF;
using DordaVio.DataAnalysis;
using Vector = System.Windows.Vector;

namespace Qualefen.Toolbox.Models
{
    public class MapLocationModel : Location
    {
        #region Constructors

        /// <summary>
        /// Time, distance, altitude and heading all default to zero for a bare coordinate.
        /// </summary>
        public MapLocationModel(double latitude, double longitude) : this(0, 0, latitude, longitude, 0, 0) { }
        public MapLocationModel(long time, double distance, double latitude, double longitude, double altitude, double heading) : base(latitude, longitude, altitude)
        {
            Time = time;
            Distance = distance;
            Heading = heading;
        }

        #endregion

        #region Public Member Functions

        /// <summary>
        /// Copies the six values but not the cached map point or reference point, which the copy
        /// builds again on first use.
        /// </summary>
        public MapLocationModel Clone()
        {
            return new MapLocationModel(Time, Distance, Latitude, Longitude, Altitude, Heading);
        }

        /// <summary>
        /// Equality is by reference, so List.IndexOf, as used in CurrentMapModel.GenerateSegments,
        /// returns the position of that exact instance even when another sample holds identical
        /// values.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Time.GetHashCode() ^ Distance.GetHashCode() ^ Heading.GetHashCode();
        }

        public long Time { get; private set; }
        public double Distance { get; private set; }
        public double Heading { get; private set; }
        private double HeadingInRadians { get { return Heading * (Math.PI / 180); } }

        /// <summary>
        /// Computed once from this location's earth-centred XYZ and cached. The cached point starts
        /// with this location's Distance, but MapPointModel.SetDistance can change it later.
        /// </summary>
        public MapPointModel GetMapPoint()
        {
            if (m_mapPoint == null)
            {
                double x = 0;
                double y = 0;
                double z = 0;
                this.GetXYZ(out x, out y, out z);
                m_mapPoint = new MapPointModel(x, y, z, Distance, this);
            }
            return m_mapPoint;
        }

        /// <summary>
        /// Returns the other location in local X, Y, Z coordinates around this one, built from its
        /// cached earth-centred point through a ReferencePoint made once from this location's
        /// radian latitude and longitude and its altitude. The distance is the difference of
        /// along-map distances, so a point 30 further along gets 30.
        /// </summary>
        public MapPointModel GetRelativeMapPoint(MapLocationModel location)
        {
            if (m_referencePoint == null)
            {
                m_referencePoint = new ReferencePoint(this.Latitude * (Math.PI / 180), this.Longitude * (Math.PI / 180), this.Altitude);
            }

            MapPointModel relativeMPMapPoint;
            // Passing this location itself short-circuits to the origin with zero distance.
            if (!ReferenceEquals(location, this))
            {
                MapPoint mapPoint = location.GetMapPoint();
                var x = m_referencePoint.GetLocalX(mapPoint.X, mapPoint.Y);
                var y = m_referencePoint.GetLocalY(mapPoint.X, mapPoint.Y, mapPoint.Z);
                var z = m_referencePoint.GetLocalZ(mapPoint.X, mapPoint.Y, mapPoint.Z);

                var distance = mapPoint.Distance - Distance;
                relativeMPMapPoint = new MapPointModel(x, y, z, distance, location);
            }
            else
            {
                relativeMPMapPoint = new MapPointModel(0, 0, 0, 0, location); // zero distance from TP to itself
            }

            return relativeMPMapPoint;
        }

        public TrackPoint GetTrackPoint()
        {
            TrackPoint trackPoint = new TrackPoint
            {
                Latitude = Latitude,
                Longitude = Longitude,
                Altitude = Altitude,
            };
            return trackPoint;
        }

        /// <summary>
        /// Scales the along-map Distance to the given track length and clamps it there: a location
        /// at half of GPSCircuitMap.MapLength yields half of trackLength, and one beyond the map
        /// length yields trackLength.
        /// </summary>
        public TrackPoint GetTrackPoint(double trackLength)
        {
            var d = Math.Min((Distance * trackLength) / GPSCircuitMap.MapLength, trackLength);
            var trackPoint = GetTrackPoint();
            trackPoint.Heading = Heading;
            trackPoint.Distance = d;
            return trackPoint;
        }

        /// <summary>
        /// Straight-line distance, not distance along the map, taken from the local offset of the
        /// other location.
        /// </summary>
        public double GetDistanceTo(MapLocationModel mapLocationModel)
        {
            MapPoint relative = GetRelativeMapPoint(mapLocationModel);

            // Calculate 3D distance (Euclidean)
            return Math.Sqrt(Math.Pow(relative.X, 2) + Math.Pow(relative.Y, 2) + Math.Pow(relative.Z, 2));
        }

        /// <summary>
        /// Splits the horizontal offset to another location into a part along this location's
        /// heading and a part across it; Z is ignored.
        /// </summary>
        public void GetComponentsOfDistanceTo(MapLocationModel location, out double inline, out double perpendicular)
        {
            MapPoint relative = GetRelativeMapPoint(location);
            double distanceLong = Math.Sqrt(Math.Pow(relative.X, 2) + Math.Pow(relative.Y, 2));
            var other = new Vector(relative.X, relative.Y);

            // Heading turns from the local Y axis toward X, so 0 gives (0, 1) and 90 gives (1, 0);
            // Vector.AngleBetween returns degrees, hence the conversion to radians.
            var forward = new Vector(Math.Sin(HeadingInRadians), Math.Cos(HeadingInRadians));
            var headingAngle = Vector.AngleBetween(forward, other) * (Math.PI / 180.0);

            inline = distanceLong * Math.Cos(headingAngle);

            // Forward turned a quarter turn counterclockwise in the X/Y plane. Perpendicular is
            // positive on that side and negative on the other, and inline is negative for points
            // behind.
            var left = new Vector(-Math.Cos(HeadingInRadians), Math.Sin(HeadingInRadians));
            var leftAngle = Vector.AngleBetween(left, other) * (Math.PI / 180.0);

            perpendicular = distanceLong * Math.Cos(leftAngle);
        }


        /// <summary>
        /// A proportion of 0 gives location1 and 1 gives location2, and other values are not
        /// clamped. Time is truncated to long after blending.
        /// </summary>
        public static MapLocationModel Interpolate(MapLocationModel location1, MapLocationModel location2, double proportion)
        {
            // These end cases return the inputs themselves rather than copies, which matters under
            // reference equality.
            if (proportion == 0) return location1;
            if (proportion == 1) return location2;

            MapLocationModel interplatedPoint = new MapLocationModel(
                (long)(location1.Time + proportion * (location2.Time - location1.Time)),
                location1.Distance + proportion * (location2.Distance - location1.Distance),
                location1.Latitude + proportion * (location2.Latitude - location1.Latitude),
                InterpolateLongitude(location1.Longitude, location2.Longitude, proportion, false),
                location1.Altitude + proportion * (location2.Altitude - location1.Altitude),
                InterpolateHeading(location1.Heading, location2.Heading, proportion, false));
            return interplatedPoint;
        }

        // One of (halfCircle, circle) = (-pi .. pi, 2pi) or (-180 .. 180, 360)
        private static double InterpolateAngle(double angle1, double angle2, double proportion, double halfCircle, double circle)
        {
            double heading = 0;
            // Angles more than half a circle apart are blended across the seam by lifting the
            // smaller one by a full circle. The result can then fall outside the range, and the
            // callers normalise it.
            if (Math.Abs(angle1 - angle2) > halfCircle)
            {
                // Crossed over circle boundary.
                if (angle1 > angle2)
                {
                    // Degrees example: 350 to 10 at 0.5 gives 350 + 0.5 × (370 − 350) = 360.
                    heading = angle1 + proportion * ((angle2 + circle) - angle1);
                }
                else
                {
                    // Degrees example: 10 to 350 at 0.75 gives 10 + 0.75 × (350 − 370) = −5.
                    heading = angle1 + proportion * (angle2 - (angle1 + circle));
                }
            }
            else
            {
                heading = angle1 + proportion * (angle2 - angle1);
            }
            return heading;
        }

        /// <summary>
        /// Blends two headings along the shorter arc and returns a value from 0 up to a full
        /// circle, in degrees unless radians is set.
        /// </summary>
        public static double InterpolateHeading(double angle1, double angle2, double proportion, bool radians)
        {
            double halfCircle = radians ? Math.PI : 180;
            double circle = radians ? Math.PI * 2 : 360;

            double heading = InterpolateAngle(angle1, angle2, proportion, halfCircle, circle);

            // convert heading to 0 .. 360
            if (heading < 0)
            {
                // With proportions from 0 to 1, the blend falls at most half a circle below zero,
                // so one added circle suffices: −5 becomes 355.
                heading = heading + circle;
            }
            else
            {
                // Wraps values of a full circle or more: 360 becomes 0.
                heading = heading % circle;
            }
            return heading;
        }

        /// <summary>
        /// Blends two longitudes along the shorter arc and returns a value from minus half a circle
        /// up to plus half a circle.
        /// </summary>
        public static double InterpolateLongitude(double angle1, double angle2, double proportion, bool radians)
        {
            double halfCircle = radians ? Math.PI : 180;
            double circle = radians ? Math.PI * 2 : 360;

            double result = InterpolateAngle(angle1, angle2, proportion, halfCircle, circle);

            // Normalise to postive values
            result = result + halfCircle;

            // convert heading to 0 .. 360
            if (result < 0)
            {
                // Degrees example: −170 to 170 at 0.75 blends to −185, which is shifted to −5,
                // wrapped to 355 and shifted back to 175.
                result = result + circle;
            }
            else
            {
                // Degrees example: 170 to −170 at 0.75 blends to 185, which is shifted to 365,
                // wrapped to 5 and shifted back to −175.
                result = result % circle;
            }

            // Re-Normalise so that angle is in -180..180
            result = result - halfCircle;

            return result;
        }

        #endregion

        /// <summary>
        /// Earth-centred point built on the first GetMapPoint call and returned by every later call
        /// on this instance.
        /// </summary>
        private MapPointModel m_mapPoint;

        /// <summary>
        /// Local frame anchored at this location, created on the first GetRelativeMapPoint call.
        /// </summary>
        private ReferencePoint m_referencePoint;
    }
}
