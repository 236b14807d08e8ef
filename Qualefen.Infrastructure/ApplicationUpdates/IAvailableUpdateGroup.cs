/*
 * Declares one component's updates: a name, the side-by-side and restart settings, a settable
 * IgnoreUpdates with its change event, and the updates, added and removed through Add and Remove.
 */
using System;
using System.Collections.Generic;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// The updates of one component.
    /// </summary>
    public interface IAvailableUpdateGroup
    {
        string Name { get; }
        bool AllowSideBySideInstallation { get; }
        bool RequiresApplicationRestart { get; }
        bool IgnoreUpdates { get; set; }
        event EventHandler IgnoreUpdatesChanged;
        IEnumerable<IAvailableUpdate> Updates { get; }

        void Add(IAvailableUpdate update);
        bool Remove(IAvailableUpdate update);
    }
}
