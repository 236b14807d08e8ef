/*
 * Converts earth-centred XYZ coordinates into local coordinates about a fixed reference position,
 * with angles in radians. The constructor precomputes the east, north and up rotation rows for the
 * reference latitude and longitude. It also stores the reference's own earth-centred position from
 * WGS84.GetEarthCenteredXYZ. Each getter subtracts that position and applies one row.
 */
using System;
using Qualefen.Toolbox.Tracks;

namespace DordaVio.Toolbox.Displays.AerialMap.Tracks
{
    public class ReferencePoint
    {
        private readonly double m_m11;
        private readonly double m_m12;
        private readonly double m_m21;
        private readonly double m_m22;
        private readonly double m_m23;
        private readonly double m_m31;
        private readonly double m_m32;
        private readonly double m_m33;
        private readonly double m_x;
        private readonly double m_y;
        private readonly double m_z;

        public ReferencePoint(double latitude, double longitude, double altitude)
        {
            double sinLongitude = Math.Sin(longitude);
            double cosLongitude = Math.Cos(longitude);
            double sinLatitude = Math.Sin(latitude);
            double cosLatitude = Math.Cos(latitude);

            m_m11 = -sinLongitude;
            m_m12 = cosLongitude;
            m_m21 = -sinLatitude * cosLongitude;
            m_m22 = -sinLatitude * sinLongitude;
            m_m23 = cosLatitude;
            m_m31 = cosLatitude * cosLongitude;
            m_m32 = cosLatitude * sinLongitude;
            m_m33 = sinLatitude;

            WGS84.GetEarthCenteredXYZ(latitude, longitude, altitude, out m_x, out m_y, out m_z);
        }

        /// <summary>
        /// The east row has no z term, so only x and y are needed. At latitude 0 and longitude 0
        /// the row is (0, 1), and this returns y minus the reference y.
        /// </summary>
        public double GetLocalX(double x, double y)
        {
            return ((x - m_x) * m_m11) + ((y - m_y) * m_m12);
        }

        public double GetLocalY(double x, double y, double z)
        {
            return ((x - m_x) * m_m21) + ((y - m_y) * m_m22) + ((z - m_z) * m_m23);
        }

        public double GetLocalZ(double x, double y, double z)
        {
            return ((x - m_x) * m_m31) + ((y - m_y) * m_m32) + ((z - m_z) * m_m33);
        }
    }
}
