namespace Qualefen.SoftwareLicensing.Interfaces
{
    /// <summary>
    /// Interface for application settings
    /// </summary>
    public interface ISettingsProvider
    {
        /// <summary>
        /// Gets the server URL
        /// </summary>
        string ServerUrl { get; }
    }
}
