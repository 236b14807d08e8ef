/*
 * Holds the normalised length that circuit map distances scale against.
 */
namespace DordaVio.Toolbox.Displays.AerialMap
{
    public static class GPSCircuitMap
    {
        public static double MapLength = 65535.0;
    }
}
