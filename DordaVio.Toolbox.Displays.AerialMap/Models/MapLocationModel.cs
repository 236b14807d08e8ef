/*
 * Represents one sampled point of a track as a map location that also carries time, along-track
 * distance and an optional heading, and supplies the geometry used on such points. GetMapPoint
 * converts the position to global XYZ once and caches it. GetRelativeMapPoint expresses another
 * location's cached point in a local frame anchored at this one, and GetDistanceTo and
 * GetComponentsOfDistanceTo build on that. The static helpers interpolate between two samples and
 * handle angles that wrap around the circle, such as headings and longitudes. Equality is by
 * reference only, and the == operator follows that.
 */
using System;
using System.Windows;
using Microsoft.Maps.MapControl.WPF;
using DordaVio.Toolbox.Displays.AerialMap.Tracks;

namespace DordaVio.Toolbox.Displays.AerialMap.Models
{
    public class MapLocationModel : Location
    {
        private const double DEGREES_TO_RADIANS = 0.017453292519943295;
        private const double RADIANS_TO_DEGREES = 57.29577951308232;

        /// <summary>
        /// Built by GetMapPoint on its first call from the position and Distance, then reused on
        /// every later call.
        /// </summary>
        private MapPointModel m_mapPoint;
        /// <summary>
        /// Local frame anchored at this location, created on the first GetRelativeMapPoint call
        /// from latitude and longitude converted to radians plus the altitude as given.
        /// </summary>
        private ReferencePoint m_referencePoint;

        internal MapLocationModel(long time, double distance,
                                double latitude, double longitude,
                                double altitude, double? heading,
                                bool isJoined = true)
                : base(latitude, longitude, altitude)
        {
            Time = time;
            Distance = distance;
            Heading = heading;
            IsJoined = isJoined;
        }

        /// <summary>
        /// Copies only the values; the cached map point and reference frame are not carried over
        /// and are rebuilt on demand in the copy.
        /// </summary>
        internal MapLocationModel Clone()
        {
            return new MapLocationModel(Time, Distance,
                                        Latitude, Longitude,
                                        Altitude, Heading,
                                        IsJoined);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        /// <summary>
        /// Because Equals compares references, any hash that is stable for an instance is
        /// consistent with it; Time and Distance only add spread between samples.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^
                    Time.GetHashCode() ^
                    Distance.GetHashCode();
        }

        public long Time { get; }
        public double Distance { get; }
        public double? Heading { get; set; }
        public bool IsJoined { get; }
        /// <summary>
        /// A missing heading counts as 0, so GetComponentsOfDistanceTo then measures against
        /// heading 0.
        /// </summary>
        private double HeadingInRadians
        {
            get
            {
                if(!Heading.HasValue)
                {
                    return 0.0;
                }
                return Heading.Value * DEGREES_TO_RADIANS;
            }
        }

        public MapPointModel GetMapPoint()
        {
            if (m_mapPoint == null)
            {
                var x = 0.0;
                var y = 0.0;
                var z = 0.0;
                this.GetXYZ(out x, out y, out z);
                m_mapPoint = new MapPointModel(x, y, z, Distance, this);
            }
            return m_mapPoint;
        }

        public MapPointModel GetRelativeMapPoint(MapLocationModel location)
        {
            if (m_referencePoint == null)
            {
                m_referencePoint = new ReferencePoint(Latitude * DEGREES_TO_RADIANS,
                                                        Longitude * DEGREES_TO_RADIANS,
                                                        Altitude);
            }
            MapPointModel relativePoint;
            // Passing this location itself yields the origin with zero distance and skips the
            // frame conversion.
            if (!ReferenceEquals(location, this))
            {
                var globalPoint = location.GetMapPoint();
                var x = m_referencePoint.GetLocalX(globalPoint.X, globalPoint.Y);
                var y = m_referencePoint.GetLocalY(globalPoint.X, globalPoint.Y, globalPoint.Z);
                var z = m_referencePoint.GetLocalZ(globalPoint.X, globalPoint.Y, globalPoint.Z);
                // Difference in along-track distance, positive when the other location lies
                // further along; e.g. 1250 - 1000 = 250.
                var distance = globalPoint.Distance - Distance;
                relativePoint = new MapPointModel(x, y, z, distance, location);
            }
            else
            {
                relativePoint = new MapPointModel(0.0, 0.0, 0.0, 0.0, location);
            }
            return relativePoint;
        }

        public TrackPoint GetTrackPoint()
        {
            return new TrackPoint
                    {
                        Latitude = Latitude,
                        Longitude = Longitude,
                        Altitude = Altitude,
                        Heading = Heading,
                        Distance = Distance
                    };
        }

        /// <summary>
        /// Straight-line distance in the local frame, including the Z offset; e.g. a relative point
        /// (3, 4, 12) gives sqrt(9 + 16 + 144) = 13.
        /// </summary>
        public double GetDistanceTo(MapLocationModel mapLocationModel)
        {
            var point = GetRelativeMapPoint(mapLocationModel);
            return Math.Sqrt(Math.Pow(point.X,2)+
                            Math.Pow(point.Y,2)+
                            Math.Pow(point.Z,2));
        }

        /// <summary>
        /// Splits the horizontal offset to location into the part along this location's heading and
        /// the part across it; Z is ignored. Heading 0 points along +Y, and the perpendicular axis
        /// (-cos h, sin h) is the heading turned 90 degrees counterclockwise. Example: heading 0
        /// and relative point (-3, 4) give horizontal distance 5, inline 4 and perpendicular 3.
        /// </summary>
        public void GetComponentsOfDistanceTo(MapLocationModel location, out double inline, out double perpendicular)
        {
            var point = GetRelativeMapPoint(location);
            var distance = Math.Sqrt(Math.Pow(point.X,2)+
                                    Math.Pow(point.Y,2));
            var pointVector = new Vector(point.X, point.Y);
            // Vector.AngleBetween returns degrees, so the result is converted to radians before
            // Math.Cos.
            var inlineAngle = Vector.AngleBetween(
                                    new Vector(
                                        Math.Sin(HeadingInRadians),
                                        Math.Cos(HeadingInRadians)),
                                    pointVector) * DEGREES_TO_RADIANS;
            inline = distance * Math.Cos(inlineAngle);
            var perpendicularAngle = Vector.AngleBetween(
                                    new Vector(
                                        -Math.Cos(HeadingInRadians),
                                        Math.Sin(HeadingInRadians)),
                                    pointVector) * DEGREES_TO_RADIANS;
            perpendicular = distance * Math.Cos(perpendicularAngle);
        }

        /// <summary>
        /// Linear blend of two samples; proportion 0 or 1 returns the given instance itself rather
        /// than a copy. Time is truncated by the cast, longitude and heading take the shorter way
        /// around the circle, a heading of 0 is used when either input lacks one, and the new
        /// location is always created with IsJoined true.
        /// </summary>
        public static MapLocationModel Interpolate(MapLocationModel location1, MapLocationModel location2, double proportion)
        {
            // Check whether we need to slice and dice
            if (proportion == 0.0)
            {
                return location1;
            }
            if (proportion == 1.0)
            {
                return location2;
            }
            var time = (long)(location1.Time + proportion * (location2.Time - location1.Time));
            var distance = (location1.Distance + proportion * (location2.Distance - location1.Distance));
            var latitude = location1.Latitude + proportion * (location2.Latitude - location1.Latitude);
            var longitude = InterpolateLongitude(location1.Longitude, location2.Longitude, proportion, false);
            var altitude = location1.Altitude + proportion * (location2.Altitude - location1.Altitude);
            double heading;
            if (!location1.Heading.HasValue || !location2.Heading.HasValue)
            {
                heading = 0.0;
            }
            else
            {
                heading = InterpolateHeading(location1.Heading.Value, location2.Heading.Value, proportion, false);
            }
            return new MapLocationModel(time, distance, latitude, longitude, altitude, heading);
        }

        /// <summary>
        /// Blends two angles along the shorter arc: when they are more than half a circle apart,
        /// the smaller one is lifted by a full circle first. In degrees, 350 to 10 at 0.5 gives 350
        /// + 0.5 * (370 - 350) = 360, and 10 to 350 at 0.75 gives 10 + 0.75 * (350 - 370) = -5. The
        /// result can fall outside the circle, so callers wrap it.
        /// </summary>
        private static double InterpolateAngle(double angle1, double angle2, double proportion, double halfCircle, double circle)
        {
            double interpolated;
            if (Math.Abs(angle1 - angle2) > halfCircle)
            {
                if (angle1 > angle2)
                {
                    interpolated = angle1 + proportion * ((angle2 + circle) - angle1);
                }
                else
                {
                    interpolated = angle1 + proportion * (angle2 - (angle1 + circle));
                }
            }
            else
            {
                interpolated = angle1 + proportion * (angle2 - angle1);
            }
            return interpolated;
        }

        public static double InterpolateHeading(double angle1, double angle2, double proportion, bool radians)
        {
            var halfCircle = radians ? Math.PI : 180.0;
            var circle = radians ? (Math.PI * 2) : 360.0;
            var interpolated = InterpolateAngle(angle1, angle2, proportion, halfCircle, circle);
            // Wraps into [0, circle): the -5 above becomes 355 and 360 becomes 0. A single
            // addition only covers results no lower than minus one circle.
            if(interpolated < 0.0)
            {
                interpolated += circle;
            }
            else
            {
                interpolated %= circle;
            }
            return interpolated;
        }

        public static double InterpolateLongitude(double angle1, double angle2, double proportion, bool radians)
        {
            var halfCircle = radians ? Math.PI : 180.0;
            var circle = radians ? (Math.PI * 2) : 360.0;
            var interpolated = InterpolateAngle(angle1, angle2, proportion, halfCircle, circle);

            // Shifting by half a circle lets the same wrap produce the range [-halfCircle,
            // halfCircle); e.g. 170 to -170 at 0.5 gives 180, shifted to 360, wrapped to 0, then
            // shifted back to -180.
            interpolated += halfCircle;
            if(interpolated < 0.0)
            {
                interpolated += circle;
            }
            else
            {
                interpolated %= circle;
            }
            interpolated -= halfCircle;

            return interpolated;
        }

        /// <summary>
        /// Signed shortest turn from angle1 to angle2, in (-halfCircle, halfCircle]. The C#
        /// remainder keeps the sign of the dividend, so the result is corrected in either
        /// direction; e.g. 350 to 10 gives (10 - 350) % 360 = -340, which becomes 20.
        /// </summary>
        public static double AngleBetween(double angle1, double angle2, bool radians)
        {
            var halfCircle = radians ? Math.PI : 180.0;
            var circle = radians ? (Math.PI * 2) : 360.0;

            var between = (angle2 - angle1) % circle;
            if(between > halfCircle)
            {
                between -= circle;
            }
            else if(between <= -halfCircle)
            {
                between += circle;
            }
                    
            return between;
        }

        /// <summary>
        /// Initial great-circle bearing from location1 to location2, measured clockwise from north
        /// and returned in [0, circle) in degrees or radians. Atan2 takes the east component first,
        /// so due east on the equator gives 90 degrees; identical locations give 0.
        /// </summary>
        public static double GetHeading(Location location1, Location location2, bool radians)
        {
            var circle = radians ? (Math.PI * 2) : 360.0;
            var latitude1 = location1.Latitude * DEGREES_TO_RADIANS;
            var longitude1 = location1.Longitude * DEGREES_TO_RADIANS;
            var latitude2 = location2.Latitude * DEGREES_TO_RADIANS;
            var deltaLongitude = (location2.Longitude * DEGREES_TO_RADIANS) - longitude1;

            var headingX = Math.Sin(deltaLongitude) * Math.Cos(latitude2);
            var headingY = Math.Cos(latitude1) * Math.Sin(latitude2) - Math.Sin(latitude1) * Math.Cos(latitude2) * Math.Cos(deltaLongitude);
            var heading =  Math.Atan2(headingX, headingY);
            if(!radians)
            {
                heading *= RADIANS_TO_DEGREES;
            }
            // Atan2 can return negative bearings, which get one circle added; e.g. -90 becomes
            // 270.
            if (heading < 0.0)
            {
                heading += circle;
            }
            else
            {
                heading %= circle;
            }
            return heading;
        }

        /// <summary>
        /// Both null compares equal, a null left side against a non-null right side compares
        /// unequal, and otherwise Equals decides, which here means reference identity.
        /// </summary>
        public static bool operator ==(MapLocationModel a, MapLocationModel b)
        {
            var result = false;
            if (ReferenceEquals(a,b))
            {
                result = true;
            }
            else if (!ReferenceEquals(a,null))
            {
                result = a.Equals(b);
            }
            return result;
        }

        public static bool operator !=(MapLocationModel a, MapLocationModel b)
        {
            return !(a == b);
        }
    }
}
