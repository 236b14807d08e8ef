using System;
using System.Threading;
using System.Threading.Tasks;

namespace Qualefen.SoftwareLicensing.Interfaces
{
    /// <summary>
    /// Interface for automatic license update operations
    /// </summary>
    public interface IAutomaticLicenseUpdateHelper : IDisposable
    {
        /// <summary>
        /// Performs license updates for all available server entitlements.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>True if updates were performed successfully, false otherwise.</returns>
        Task<bool> UpdateLicenses(CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Event raised when a log message is generated
        /// </summary>
        event EventHandler<LogMessageEventArgs> LogMessage;
        
        /// <summary>
        /// Event raised when an error occurs
        /// </summary>
        event EventHandler<ErrorMessageEventArgs> ErrorMessage;
    }
    
    /// <summary>
    /// Factory interface for creating AutomaticLicenseUpdateHelper instances
    /// </summary>
    public interface IAutomaticLicenseUpdateHelperFactory
    {
        /// <summary>
        /// Creates a new AutomaticLicenseUpdateHelper instance
        /// </summary>
        /// <returns>A new AutomaticLicenseUpdateHelper instance</returns>
        IAutomaticLicenseUpdateHelper Create();
    }
}
