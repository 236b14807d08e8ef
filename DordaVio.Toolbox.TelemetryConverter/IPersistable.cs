/*
 * Contract for objects that save and restore themselves through binary writers and readers.
 */
using System.IO;

namespace DordaVio.Toolbox.TelemetryConverter
{
    public interface IPersistable
    {
        void Write(BinaryWriter writer);

        void Read(BinaryReader reader);
    }
}
