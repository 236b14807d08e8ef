using System;
using Qualefen.Infrastructure;
using Microsoft.Maps.MapControl.WPF;

namespace Qualefen.Toolbox.Models
{
    /// <summary>
    /// Reference location class.
    /// </summary>
    public sealed class ReferenceLocation
    {
        /// <summary>
        /// Rows of the rotation into the local frame: row 1 is east, row 2 is north, row 3 is up.
        /// m_m13 is absent because the east axis has no z component.
        /// </summary>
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

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceLocation"/> class.
        /// </summary>
        /// <param name="reference">The reference.</param>
        public ReferenceLocation(Location reference)
        {
            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            // These hold the sine and cosine of the longitude and latitude, not the angles
            // themselves.
            double longitude = Math.Sin(reference.Longitude * MathConstants.DegreesToRadians);
            double longitude2 = Math.Cos(reference.Longitude * MathConstants.DegreesToRadians);
            double latitude = Math.Sin(reference.Latitude * MathConstants.DegreesToRadians);
            double latitude2 = Math.Cos(reference.Latitude * MathConstants.DegreesToRadians);
            // For a reference at latitude 0 and longitude 0, east is (0, 1, 0), north is (0, 0, 1)
            // and up is (1, 0, 0).
            m_m11 = -longitude;
            m_m12 = longitude2;
            m_m21 = -latitude * longitude2;
            m_m22 = -latitude * longitude;
            m_m23 = latitude2;
            m_m31 = latitude2 * longitude2;
            m_m32 = latitude2 * longitude;
            m_m33 = latitude;
            // The origin is the reference point itself, so that point maps to local (0, 0, 0).
            reference.GetXYZ(out m_x, out m_y, out m_z); 
        }

        /// <summary>
        /// Gets the local x-coordinate corresponding to the specified global coordinates.
        /// </summary>
        /// <param name="x">The global x-coordinate.</param>
        /// <param name="y">The global y-coordinate.</param>
        /// <returns>The local x-coordinate corresponding to the specified global coordinates.</returns>
        public double GetLocalX(double x, double y)
        {
            // Only x and y are needed here because the east row has no z term.
            return ((x - m_x) * m_m11) + ((y - m_y) * m_m12);
        }

        /// <summary>
        /// Gets the local y-coordinate corresponding to the specified global coordinates.
        /// </summary>
        /// <param name="x">The global x-coordinate.</param>
        /// <param name="y">The global y-coordinate.</param>
        /// <param name="z">The global z-coordinate.</param>
        /// <returns>The local y-coordinate corresponding to the specified global coordinates.</returns>
        public double GetLocalY(double x, double y, double z)
        {
            // The offset from the origin is taken first and then rotated, so results are relative
            // to the reference point.
            return ((x - m_x) * m_m21) + ((y - m_y) * m_m22) + ((z - m_z) * m_m23);
        }

        /// <summary>
        /// Gets the local z-coordinate corresponding to the specified global coordinates.
        /// </summary>
        /// <param name="x">The global x-coordinate.</param>
        /// <param name="y">The global y-coordinate.</param>
        /// <param name="z">The global z-coordinate.</param>
        /// <returns>The local z-coordinate corresponding to the specified global coordinates.</returns>
        public double GetLocalZ(double x, double y, double z)
        {
            // This is the up component along the reference point's normal; it is zero for points
            // in the tangent plane.
            return ((x - m_x) * m_m31) + ((y - m_y) * m_m32) + ((z - m_z) * m_m33);
        }
    }
}
