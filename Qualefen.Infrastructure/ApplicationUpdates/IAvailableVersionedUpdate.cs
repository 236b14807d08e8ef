using System;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// An update with a version and a beta flag.
    /// </summary>
    public interface IAvailableVersionedUpdate : IAvailableUpdate
    {
        Version Version { get; }
        bool IsBeta { get; }
        string FormattedVersion { get; }
    }
}
