/*
 * Immutable pairing of a time with a lap number, exposed through ILapMarker.
 */
namespace DordaVio.Toolbox.TelemetryConverter.Input
{
  public class LapMarker : ILapMarker
  {
    public LapMarker(long time, int lapNumber)
    {
      Time = time;
      LapNumber = lapNumber;
    }


    public long Time { get; }
    public int LapNumber { get; }
  }
}
