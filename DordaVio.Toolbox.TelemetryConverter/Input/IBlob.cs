/*
 * Read-only view of a named, GUID-identified binary payload held as a byte array.
 */
using System;

namespace DordaVio.Toolbox.TelemetryConverter.Input
{
    public interface IBlob
    {
        string Name { get; }

        Guid Guid { get; }

        byte[] Data { get; }
    }
}
