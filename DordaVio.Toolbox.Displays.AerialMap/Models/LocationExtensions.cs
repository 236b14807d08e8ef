/*
 * Converts a map Location to earth-centred X, Y, Z on WGS84, turning latitude and longitude from
 * degrees to radians and passing altitude unchanged.
 */
using Microsoft.Maps.MapControl.WPF;
using Qualefen.Toolbox.Tracks;

namespace DordaVio.Toolbox.Displays.AerialMap.Models
{
    public static class LocationExtensions
    {
        public static void GetXYZ(this Microsoft.Maps.MapControl.WPF.Location location, out double x, out double y, out double z)
        {
            WGS84.GetEarthCenteredXYZ(location.Latitude * UnitConverter.DegreeInRadians, location.Longitude * UnitConverter.DegreeInRadians, location.Altitude, out x, out y, out z);
        }
    }
}
