/*
 * Immutable record of a lap ending, holding its time and lap number; the debugger shows it by lap
 * number.
 */
using System.Diagnostics;


namespace DordaVio.Toolbox.TelemetryConverter.Input
{
  [DebuggerDisplay("{LapNumber}")]
  public sealed class EndOfLapEvent : IEndOfLapEvent
  {
    public EndOfLapEvent(long time, int lapNumber)
    {
      Time = time;
      LapNumber = lapNumber;
    }


    public long Time { get; }
    public int LapNumber { get; }
  }
}
