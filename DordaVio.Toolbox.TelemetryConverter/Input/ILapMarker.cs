/*
 * Read-only record with the same shape as the end-of-lap event: a long time and a lap number.
 */
namespace DordaVio.Toolbox.TelemetryConverter.Input
{
    public interface ILapMarker
    {
        long Time { get; }

        int LapNumber { get; }
    }
}
