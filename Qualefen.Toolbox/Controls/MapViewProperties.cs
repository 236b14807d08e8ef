/*
 * Carries a fixed map location and zoom level, set once in the constructor and read-only
 * afterwards.
 */
using Microsoft.Maps.MapControl.WPF;

namespace Qualefen.Toolbox.Controls
{
    public class MapViewProperties
    {
        public MapViewProperties(Location location, double zoomLevel)
        {
            Location = location;
            ZoomLevel = zoomLevel;
        }

        public Location Location { get; private set; }
        public double ZoomLevel { get; private set; }
    }
}
