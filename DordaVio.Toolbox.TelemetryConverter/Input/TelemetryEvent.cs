/*
 * Immutable telemetry event carrying a name, time, message, source, priority and two raw byte
 * payloads. Only the name is validated.
 */
using System;
using System.Diagnostics;


namespace DordaVio.Toolbox.TelemetryConverter.Input
{
  [DebuggerDisplay("{Name}")]
  public sealed class TelemetryEvent : ITelemetryEvent
  {
    public TelemetryEvent(string name, long time, string message, string source,
      int eventPriority, byte[] eventInfo, byte[] eventData)
    {
      // An empty name is rejected as well as null, both with ArgumentNullException.
      if (string.IsNullOrEmpty(name))
        throw new ArgumentNullException("name");

      Name = name;
      Time = time;
      Message = message;
      Source = source;

      EventPriority = eventPriority;
      EventInfo = eventInfo;
      EventData = eventData;
    }


    public string Name { get; }
    public long Time { get; }

    public string Message { get; }
    public string Source { get; }

    public int EventPriority { get; }
    public byte[] EventInfo { get; }
    public byte[] EventData { get; }
  }
}
