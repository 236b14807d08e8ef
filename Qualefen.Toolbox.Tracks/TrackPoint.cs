/*
 * Holds one track position in degrees with an optional altitude, heading and distance, and
 * converts it for geometry. GetXYZ gives Earth-centred coordinates through WGS84, and
 * GetRelativePoint and GetLocalVector place another point in a planar frame in metres centred on
 * this one. GetGpsVector and Shift work on raw degree differences instead.
 */
using System;
using System.Windows;

namespace Qualefen.Toolbox.Tracks
{
    public class TrackPoint
    {
        // Properties

        public string    Name      { get; set; }
        public double    Latitude  { get; set; }
        public double    Longitude { get; set; }
        public double?   Altitude  { get; set; }
        public double?   Heading   { get; set; }
        public double?   Distance  { get; set; }

        // Methods

        public TrackPoint Clone()
        {
            return new TrackPoint
            {
                Name      = Name,
                Latitude  = Latitude,
                Longitude = Longitude,
                Altitude  = Altitude,
                Heading   = Heading,
                Distance  = Distance
            };
        }

        public Point GetRelativePoint(TrackPoint trackPoint)
        {
            if (m_referencePoint == null)
            {
                // Built on the first call from the coordinates at that moment and reused
                // afterwards; Clone does not copy it, so a clone builds its own.
                m_referencePoint = new ReferencePoint(Latitude * UnitConverter.DegreesToRadians, Longitude * UnitConverter.DegreesToRadians, Altitude.HasValue ? Altitude.Value : 0.0);
            }

            Point point;

            // A point taken relative to itself is the origin, and no conversion is done.
            if (!Object.ReferenceEquals(trackPoint, this))
            {
                trackPoint.GetXYZ(out double x, out double y, out double z);

                double pointX = m_referencePoint.GetLocalX(x, y);
                // The third local axis is dropped, so height differences do not appear in the
                // result.
                double pointY = m_referencePoint.GetLocalY(x, y, z);

                point = new Point(pointX, pointY);
            }
            else
            {
                point = new Point(0.0, 0.0);
            }

            return point;
        }

        public void GetXYZ(out double pointX, out double pointY, out double pointZ)
        {
            WGS84.GetEarthCenteredXYZ(
                Latitude  * UnitConverter.DegreesToRadians,
                Longitude * UnitConverter.DegreesToRadians,
                Altitude.HasValue ? Altitude.Value : 0.0,
                out pointX,
                out pointY,
                out pointZ);
        }

        public Vector GetGpsVector(TrackPoint trackPoint)
        {
            // X is the change in longitude and Y the change in latitude, in degrees, from this
            // point to the argument.
            return new Vector(trackPoint.Longitude - Longitude, trackPoint.Latitude - Latitude);
        }

        public Vector GetLocalVector(TrackPoint trackPoint)
        {
            Point point = GetRelativePoint(trackPoint);
            return new Vector(point.X, point.Y);
        }

        public void Shift(Vector gpsVector)
        {
            // The components are subtracted, so Shift with (1, 2) lowers longitude by 1 and
            // latitude by 2.
            Latitude  -= gpsVector.Y;
            Longitude -= gpsVector.X;
        }

        // Variables

        ReferencePoint m_referencePoint;
    }
}
