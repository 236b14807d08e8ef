/*
 * Declares what an updates UI works against: values to show (Title, LastError, State with
 * StateChanged, Progress, CurrentDownload), the Updates list, and commands that take a chosen set
 * of updates to download, install now or install on close. RequestCloseApplication and
 * RequestCloseBlockingWindow let the service ask its host to close windows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// Checks for, downloads and installs updates.
    /// </summary>
    public interface IUpdatesService : INotifyPropertyChanged, IDisposable
    {
        string Title { get; }
        string LastError { get; }
        bool EnableUpdateChecking { get; set; }
        event EventHandler EnableUpdateCheckingChanged;
        IAvailableUpdates Updates { get; }
        UpdateState State { get; }
        event EventHandler StateChanged;
        DownloadMode DownloadMode { get; }
        int Progress { get; }
        IAvailableUpdate CurrentDownload { get; }
        event EventHandler RequestCloseApplication;
        event EventHandler RequestCloseBlockingWindow;

        void CheckForUpdates();
        void Download(IEnumerable<IAvailableUpdate> updates);
        void InstallNow(IEnumerable<IAvailableUpdate> updates);
        void InstallOnClose(IEnumerable<IAvailableUpdate> updates);
        void OpenReleaseNote(IAvailableUpdate update);
        void CancelUpdate();
    }
}
