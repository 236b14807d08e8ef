/*
 * Declares one update's contract: fixed identity (Name, SourcePath, Flags) and download state.
 * FilePath, IsDownloaded, ReleaseNoteFilePath, Progress and LastError each have their own change
 * event besides INotifyPropertyChanged. DownloadAndExtract is handed the web and file access and a
 * cancel event by its caller, and reports failure through a message rather than an exception.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// A single update that can be downloaded and installed.
    /// </summary>
    public interface IAvailableUpdate : INotifyPropertyChanged
    {
        string Name { get; }
        string SourcePath { get; }
        AvailableUpdateFlags Flags { get; }
        string FilePath { get; }
        event EventHandler FilePathChanged;
        bool IsDownloaded { get; }
        event EventHandler IsDownloadedChanged;
        string ReleaseNoteFilePath { get; }
        event EventHandler ReleaseNoteFilePathChanged;
        int Progress { get; }
        event EventHandler ProgressChanged;
        string LastError { get; }
        event EventHandler LastErrorChanged;

        bool DownloadAndExtract(string defaultDestinationFolder, IWebOperations webOperations, IFileOperations fileOperations, ManualResetEvent cancel, out string errorMessage);
        void SetDownloaded();
        void ResetProgress();
        bool Install(out string errorMessage);
    }
}
