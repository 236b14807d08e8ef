/*
 * Holds a map Location and a zoom level as one value; the setters are private, so both are fixed
 * once constructed.
 */
using Microsoft.Maps.MapControl.WPF;

namespace DordaVio.Toolbox.Displays.AerialMap.Controls
{
    public class MapViewProperties
    {
        public MapViewProperties(Location location, double zoomLevel)
        {
            Location = location;
            ZoomLevel = zoomLevel;
        }

        public Location Location
        {
            get;
            private set;
        }

        public double ZoomLevel
        {
            get;
            private set;
        }
    }
}
