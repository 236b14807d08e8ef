namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// Describes the state of an individual application update.
    /// </summary>
    public enum ApplicationUpdateState
    {
        /// <summary>
        /// Idle.
        /// </summary>
        Idle,

        /// <summary>
        /// Checking for application updates.
        /// </summary>
        Checking,

        /// <summary>
        /// Checking the downloading of application updates.
        /// </summary>
        Checked,

        /// <summary>
        /// Initialising the download of application updates.
        /// </summary>
        StartingDownload,

        /// <summary>
        /// Downloading application updates.
        /// </summary>
        Downloading,

        /// <summary>
        /// Application updates downloaded ready to be installed.
        /// </summary>
        Downloaded,

        /// <summary>
        /// Waiting for device updates to complete .
        /// </summary>
        WaitingForDeviceUpdates,

        /// <summary>
        /// Waiting for idle device.
        /// </summary>
        WaitingForDevicesToBecomeIdle,

        /// <summary>
        /// Ready to install application updates.
        /// </summary>
        ReadyToInstall,

        /// <summary>
        /// Installing application updates.
        /// </summary>
        Installing
    }
}
