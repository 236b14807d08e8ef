namespace Qualefen.Infrastructure.Logging
{
    /// <summary>
    /// The importance of a log entry, most severe first.
    /// </summary>
    public enum Severity
    {
        Critical,
        Error,
        Warning,
        Information,
        Debug
    }
}
