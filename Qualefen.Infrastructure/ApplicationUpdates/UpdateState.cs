namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// The state of an updates service.
    /// </summary>
    public enum UpdateState
    {
        Idle,
        Checking,
        Checked,
        StartingDownload,
        Downloading,
        Downloaded,
        DownloadCancelled,
        DownloadError,
        ReadyToInstall,
        Installing
    }
}
