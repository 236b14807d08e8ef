using System;

using System.Threading;

using System.Threading.Tasks;


namespace Qualefen.SoftwareLicensing.Interfaces
{
    /// <summary>
    /// Provides methods to update a Sentinel RMS license using a C2V file.
    /// </summary>
    public interface ILicenseUpdater
    {
        /// <summary>
        /// Updates the license for the specified product key and entitlement using the provided update action.
        /// </summary>
        /// <param name="productKey">Entitlement ID</param>
        /// <param name="updateAction">The action to perform on the license</param>
        /// <param name="onProgress">Callback for progress updates</param>
        /// <param name="onKeyError">Callback for key errors</param>
        /// <param name="cancellationTokenSource">Optional cancellation token for the update process. The token source can be used to cancel progress and support in multiple places in the pipeline. If not supplied it isn't supported.</param>
        Task<(bool success, string message)> UpdateLicenseAsync(string productKey, Func<Activation, CancellationToken, Task<bool>> updateAction, Action<string> onProgress, Action<string> onKeyError, CancellationTokenSource cancellationTokenSource = null);
    }
}
