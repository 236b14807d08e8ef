// Stand-in for Location and LocationCollection of the Bing Maps WPF control (not served by the
// package feed): a geographic position in degrees, with its altitude in metres.
using System.Collections.ObjectModel;

namespace Microsoft.Maps.MapControl.WPF
{
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
            : this(latitude, longitude, 0)
        {
        }

        public Location(double latitude, double longitude, double altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }
    }

    public class LocationCollection : ObservableCollection<Location>
    {
    }
}
