namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// What happens to updates once they are downloaded.
    /// </summary>
    public enum DownloadMode
    {
        Auto,
        DownloadOnly,
        InstallNow,
        InstallOnClose
    }
}
