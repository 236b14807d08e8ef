namespace DordaVio.Toolbox.Displays.AerialMap.Tracks
{
    public class TrackPoint
    {
        internal TrackPoint()
        {
        }

        /// <summary>
        /// Altitude, heading and distance are optional and stay null when not supplied.
        /// TrackMapSource passes latitude, longitude and heading already converted to degrees.
        /// </summary>
        internal TrackPoint(string name, double latitude, double longitude, double? altitude = null, double? heading = null, double? distance = null)
        {
            Name = name;
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
            Heading = heading;
            Distance = distance;
        }

        /// <summary>
        /// Description of the trackpoint.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Latitude of the track point in degrees.
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// Longitude of the track point in degrees.
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// Altitude of the track point in meters.
        /// </summary>
        public double? Altitude { get; set; }

        /// <summary>
        /// Heading of the track point in degrees.
        /// </summary>
        public double? Heading { get; set; }

        /// <summary>
        /// Distance along the track of the track point in meters.
        /// </summary>
        public double? Distance { get; set; }
    }
}
