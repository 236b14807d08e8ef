using System.Collections.Generic;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// Available updates kept in one group per component.
    /// </summary>
    public interface IGroupedAvailableUpdates : IAvailableUpdates
    {
        IEnumerable<IAvailableUpdateGroup> Groups { get; }
    }
}
