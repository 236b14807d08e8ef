using System;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// How an available update is downloaded, shown and installed.
    /// </summary>
    [Flags]
    public enum AvailableUpdateFlags
    {
        None = 0,
        ShowReleaseNote = 1,
        CanSideBySideInstall = 2,
        RequiresApplicationClose = 4,
        CloseBlockingWindowAfterDownload = 8,
        Installable = 16,
        RequiresApplicationRestart = 32,
        AllowSideBySideInstallation = 64,
        BlockUI = 128
    }
}
