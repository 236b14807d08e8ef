/*
 * Pairs projected X, Y and Z coordinates and a distance with the MapLocationModel they came from,
 * and exposes that location's geographic values alongside them. The coordinates are fixed at
 * construction. Only the distance can change later, through SetDistance.
 */
using System;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays.AerialMap.Models
{
	public sealed class MapPointModel : MapPoint
	{
        /// <summary>
        /// A null location throws ArgumentNullException, so every instance has a location to read
        /// altitude, heading and position from.
        /// </summary>
        internal MapPointModel(double x, double y, double z, double distance, MapLocationModel location)
		{
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }

		    m_x = x;
            m_y = y;
            m_z = z;
            m_distance = distance;

            m_location = location;
		}

        #region MapPoint Members

        public override double X
        {
            get { return m_x; }
        }
        private readonly double m_x;

        public override double Y
        {
            get { return m_y; }
        }
        private readonly double m_y;

        public override double Z
        {
            get { return m_z; }
        }
        private readonly double m_z;

        public override double Distance
        {
            get { return m_distance; }
        }
        private double m_distance;

        /// <summary>
        /// Changes only the value returned by Distance; X, Y and Z stay as constructed.
        /// </summary>
        internal void SetDistance(double distance)
        {
            m_distance = distance;
        }

        #endregion

        #region MapLocation Members

        public MapLocationModel Location
        {
            get { return m_location; }
        }
        private MapLocationModel m_location;

        public double Altitude
        {
            get { return m_location != null ? m_location.Altitude : Double.NaN; }
        }

        /// <summary>
        /// A location without a heading yields NaN rather than 0.
        /// </summary>
        public double Heading
        {
            get { return m_location != null ? m_location.Heading.GetValueOrDefault(Double.NaN) : Double.NaN; }
        }

        public double Latitude
        {
            get { return m_location != null ? m_location.Latitude : Double.NaN; }
        }

        public double Longitude
        {
            get { return m_location != null ? m_location.Longitude : Double.NaN; }
        }

        #endregion
    }
}
