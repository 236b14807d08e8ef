using System;

namespace Qualefen.Toolbox.Tracks
{
    /// <summary>
    /// This class transforms Earth-centred XYZ coordinates into local XY coordinates.
    /// Coordinates are all in metres.
    /// </summary>
    public class ReferencePoint
    {
        /// <summary>
        /// Latitude and longitude are in radians and altitude in metres.
        /// </summary>
        public ReferencePoint(double latitude, double longitude, double altitude)
        {
            // Calculate the conversion between two 3D coordinate systems

            double sinLambda = Math.Sin(longitude);
            double cosLambda = Math.Cos(longitude);
            double sinPhi = Math.Sin(latitude);
            double cosPhi = Math.Cos(latitude);

            // Rows are the east, north and up unit vectors at the reference point, so local X
            // points east and local Y points north.
            m_m11 = -sinLambda;
            m_m12 = cosLambda;

            m_m21 = -sinPhi * cosLambda;
            m_m22 = -sinPhi * sinLambda;
            m_m23 = cosPhi;

            m_m31 = cosPhi * cosLambda;
            m_m32 = cosPhi * sinLambda;
            m_m33 = sinPhi;

            // Convert the reference point into XYZ coordinates

            WGS84.GetEarthCenteredXYZ(latitude, longitude, altitude, out m_x, out m_y, out m_z);
        }

        // 2D conversion

        public double GetLocalX(double x, double y)
        {
            // East has no Z component, so two coordinates are enough here.
            return (x - m_x) * m_m11 + (y - m_y) * m_m12;
        }

        // 3D conversion

        public double GetLocalY(double x, double y, double z)
        {
            return (x - m_x) * m_m21 + (y - m_y) * m_m22 + (z - m_z) * m_m23;
        }

        public double GetLocalZ(double x, double y, double z)
        {
            // Gives height above the local tangent plane; it stays near zero for points close to
            // the reference.
            return (x - m_x) * m_m31 + (y - m_y) * m_m32 + (z - m_z) * m_m33;
        }

        // Variables

        readonly double m_m11;
        readonly double m_m12;
        readonly double m_m21;
        readonly double m_m22;
        readonly double m_m23;
        readonly double m_m31;
        readonly double m_m32;
        readonly double m_m33;
        readonly double m_x;
        readonly double m_y;
        readonly double m_z;
    }
}
