/*
 * Geodetic helpers on the WGS84 ellipsoid, with angles in radians and lengths in metres.
 * GetRelativeXY gives a flat-earth offset between two nearby positions. GetEarthCenteredXYZ gives
 * earth-centred Cartesian coordinates, which ReferencePoint uses for its origin.
 */
using System;

namespace DordaVio.Toolbox.Displays.AerialMap.Tracks
{
    public static class WGS84
    {
        private static readonly double s_eccentricitySquared = 1 - Math.Pow(0.996647189328169, 2);
        private static readonly double s_oneMinusEccentricitySquared = 1 - s_eccentricitySquared;

        public const double EquatorialRadius = 6378137;
        public const double PolarRadius = 6356752.3142;

        public static void GetRelativeXY(double datumLatitude, double datumLongitude, double latitude, double longitude, out double x, out double y)
        {
            // Offsets are datum minus point, so a point north of the datum gives a negative y and
            // one east of it a negative x.
            double deltaLatitude = datumLatitude - latitude;
            double averageLatitude = (datumLatitude + latitude) / 2;
            double deltaLongitude = datumLongitude - longitude;

            // A difference above π is wrapped. For example, datum 3.1 and point -3.1 give 6.2,
            // which is reduced to about -0.083.
            if (deltaLongitude > Math.PI)
            {
                deltaLongitude -= 2 * Math.PI;
            }

            y = PolarRadius * deltaLatitude;
            x = EquatorialRadius * Math.Cos(averageLatitude) * deltaLongitude;
        }

        public static void GetEarthCenteredXYZ(double latitude, double longitude, double altitude, out double x, out double y, out double z)
        {
            double sinLatitude = Math.Sin(latitude);
            double cosLatitude = Math.Cos(latitude);
            double sinLongitude = Math.Sin(longitude);
            double cosLongitude = Math.Cos(longitude);

            // v is the prime-vertical radius of curvature at this latitude, and it grows slightly
            // toward the poles.
            double v = EquatorialRadius / Math.Sqrt(1.0 - (s_eccentricitySquared * sinLatitude * sinLatitude));
            double r = (v + altitude) * cosLatitude;

            x = r * cosLongitude;
            y = r * sinLongitude;
            z = ((v * s_oneMinusEccentricitySquared) + altitude) * sinLatitude;
        }
    }
}
