using System.IO;

namespace DordaVio.Toolbox.TelemetryConverter.Input
{
    /// <summary>
    /// Thrown when persisted settings were written by a newer version than this code reads.
    /// </summary>
    public class PersistenceVersionTooNewException : IOException
    {
        public PersistenceVersionTooNewException() : base("The settings were saved by a newer version.")
        {
        }
    }
}
