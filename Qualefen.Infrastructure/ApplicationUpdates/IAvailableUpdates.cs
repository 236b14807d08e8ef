using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// The list of available updates of one updates service, refreshed from its source on a
    /// worker thread and cached locally.
    /// </summary>
    public interface IAvailableUpdates : IListSource, IEnumerable, INotifyCollectionChanged, INotifyPropertyChanged, IDisposable
    {
        bool AnyAvailable { get; }
        event EventHandler AvailableUpdatesChanged;
        DateTime LastCheckTime { get; }
        event EventHandler FinishedChecking;

        void Load();
        void Save();
        void Clear();
        void Remove(IAvailableUpdate update);
        void Refresh();
        void CancelRefresh();
    }
}
