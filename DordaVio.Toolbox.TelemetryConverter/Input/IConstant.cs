/*
 * Read-only named numeric constant with an accompanying comment string.
 */
namespace DordaVio.Toolbox.TelemetryConverter.Input
{
    public interface IConstant
    {
        string Name { get; }

        string Comment { get; }

        double Value { get; }
    }
}
