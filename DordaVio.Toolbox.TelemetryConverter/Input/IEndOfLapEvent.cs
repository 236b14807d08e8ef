/*
 * Read-only record pairing a time held as a long with a lap number.
 */
namespace DordaVio.Toolbox.TelemetryConverter.Input
{
    public interface IEndOfLapEvent
    {
        long Time { get; }

        int LapNumber { get; }
    }
}
