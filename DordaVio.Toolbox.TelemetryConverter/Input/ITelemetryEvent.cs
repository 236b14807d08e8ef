/*
 * Read-only telemetry event with name, long time, message, source, priority and two raw byte
 * payloads.
 */
namespace DordaVio.Toolbox.TelemetryConverter.Input
{
    public interface ITelemetryEvent
    {
        string Name { get; }
        
        long Time { get; }

        string Message { get; }

        string Source { get; }

        int EventPriority { get; }

        byte[] EventInfo { get;  }

        byte[] EventData { get; }
    }
}
