using System;
using System.Collections.Generic;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// An updates service whose updates are grouped per component.
    /// </summary>
    public interface IGroupedUpdatesService : IUpdatesService
    {
        IGroupedAvailableUpdates GroupedUpdates { get; }
        Dictionary<string, Version> CurrentVersions { get; }
    }
}
