/*
 * Holds a Cartesian point, as produced by MapLocationModel, together with an along-map distance
 * and the location it came from. X, Y and Z are fixed at construction, and only the distance can
 * change, through the internal SetDistance. The latitude, longitude, altitude and heading
 * accessors read through to the wrapped location.
 */
using System;
using Qualefen.Toolbox.Tracks;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.Models
{
    /// <summary>
    /// Wraps a map point providing location access and circuit map interpolation information.
    /// </summary>
    public sealed class MapPointModel : MapPoint
    {
        #region Constructors

        /// <summary>
        /// Rejects a null location with ArgumentNullException.
        /// </summary>
        public MapPointModel(double x, double y, double z, double distance, MapLocationModel location)
        {
            if (location == null)
                throw new ArgumentNullException("location");

            m_x = x;
            m_y = y;
            m_z = z;
            m_distance = distance;
            m_location = location;
        }

        #endregion

        #region Public Properties

        public override double X
        {
            get { return m_x; }
        }

        public override double Y
        {
            get { return m_y; }
        }

        public override double Z
        {
            get { return m_z; }
        }

        public override double Distance
        {
            get { return m_distance; }
        }

        /// <summary>
        /// Changes only the distance. When called on the point cached by
        /// MapLocationModel.GetMapPoint, later relative points computed against that location see
        /// the new value.
        /// </summary>
        internal void SetDistance(double distance)
        {
            m_distance = distance;
        }

        public MapLocationModel Location
        {
            get { return m_location; }
        }

        public double Altitude
        {
            get { return m_location != null ? m_location.Altitude : double.NaN; }
        }

        public double Heading
        {
            get { return m_location != null ? m_location.Heading : double.NaN; }
        }

        public double Latitude
        {
            get { return m_location != null ? m_location.Latitude : double.NaN; }
        }

        public double Longitude
        {
            get { return m_location != null ? m_location.Longitude : double.NaN; }
        }

        #endregion

        #region Fields

        private double m_distance;
        private readonly double m_x;
        private readonly double m_y;
        private readonly double m_z;
        private MapLocationModel m_location;
        #endregion
    }


}
