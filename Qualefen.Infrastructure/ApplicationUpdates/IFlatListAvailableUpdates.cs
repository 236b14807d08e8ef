using System.Collections.Generic;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// Available updates kept in one flat list.
    /// </summary>
    public interface IFlatListAvailableUpdates : IAvailableUpdates
    {
        IEnumerable<IAvailableUpdate> Entries { get; }
    }
}
