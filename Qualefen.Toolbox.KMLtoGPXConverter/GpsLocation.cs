/*
 * Holds one parsed point in degrees, with read-only position and altitude and a settable course
 * that is normalised into 0 to 360, e.g. 450 becomes 90. The radian getters feed the bearing
 * calculation.
 */
using System;

namespace Qualefen.Toolbox.KMLtoGPXConverter {

	class GpsLocation {

		const double s_degreesToRadians = Math.PI / 180.0;

		public GpsLocation( double latitude, double longitude, double altitude ) {
			Latitude = latitude;
			Longitude = longitude;
			Altitude = altitude;
			}

		public double Latitude { get; private set; }
		public double Longitude { get; private set; }
		public double Altitude { get; private set; }

		double m_Course;
		public double Course {
			get { return m_Course; }
			set { m_Course = (value + 360.0) % 360.0; }
			}

		public double LatitudeInRadians { get { return Latitude * s_degreesToRadians; } }
		public double LongitudeInRadians { get { return Longitude * s_degreesToRadians; } }

		}
	}
