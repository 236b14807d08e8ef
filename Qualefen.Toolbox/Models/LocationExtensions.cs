/*
 * Converts a map location to earth-centred Cartesian coordinates: latitude and longitude go from
 * degrees to radians, and altitude is passed unchanged to WGS84.GetEarthCenteredXYZ.
 */
using Qualefen.Toolbox.Tracks;
using Microsoft.Maps.MapControl.WPF;

namespace Qualefen.Toolbox.Models
{
    public static class LocationExtensions
    {
        #region Public Member Functions

        public static void GetXYZ(this Location location, out double x, out double y, out double z)
        {
            WGS84.GetEarthCenteredXYZ(location.Latitude * 0.017453292519943295, location.Longitude * 0.017453292519943295, location.Altitude, out x, out y, out z);
        }

        #endregion
    }
}
