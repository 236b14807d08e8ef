/*
 * Read-only metadata for one outing: identifiers, name, UTC creation time, location, session and
 * outing numbers, comment texts, system details, a static-test flag and byte order.
 */
using System;

namespace DordaVio.Toolbox.TelemetryConverter.Input
{
    public interface IOutingProperties
    {
        string ID { get; }

        string Name { get; }

        DateTime CreationTimeUtc { get; }

        string Location { get; }

        int SessionNumber { get; }

        int OutingNumber { get; }

        /// <summary>
        /// The outing number is the only member here with a change notification.
        /// </summary>
        event EventHandler OutingNumberChanged;

        bool StaticTest { get; }

        string SystemDetails { get; }

        string ShortComment { get; }

        string LongComment { get; }

        string UserComment { get; }

        bool IsLittleEndian { get; }
    }
}
