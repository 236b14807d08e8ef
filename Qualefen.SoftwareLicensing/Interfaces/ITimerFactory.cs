namespace Qualefen.SoftwareLicensing.Interfaces
{
    /// <summary>
    /// Interface for creating timer instances
    /// </summary>
    public interface ITimerFactory
    {
        /// <summary>
        /// Creates a new timer instance
        /// </summary>
        /// <returns>A new timer instance</returns>
        ITimer Create();
    }
}
