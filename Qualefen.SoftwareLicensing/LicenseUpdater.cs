using System;
using System.Threading;
using System.Threading.Tasks;

namespace Qualefen.SoftwareLicensing
{
    /// <summary>
    /// Encapsulates license update operations including acknowledgement file management,
    /// activation object creation, and error handling.
    /// </summary>
    public class LicenseUpdater
    {
        /// <summary>
        /// Performs a license update using the provided product key and update action.
        /// </summary>
        /// <param name="productKey">The product key to update.</param>
        /// <param name="updateAction">The action to perform updates (e.g., UpdateAsync, ApplyLTFileAsync).</param>
        /// <param name="onProgress">Callback for progress updates.</param>
        /// <param name="onKeyError">Callback for key-specific errors.</param>
        /// <param name="cancellationTokenSource">The cancellation token source.</param>
        /// <returns>A tuple containing the update success status and the acknowledgement file path.</returns>
        public async Task<(bool success, string acknowledgementFile)> UpdateLicenseAsync(
            string productKey,
            Func<Activation, CancellationToken, Task<bool>> updateAction,
            Action<string> onProgress,
            Action<string> onKeyError,
            CancellationTokenSource cancellationTokenSource)
        {
            string acknowledgementFileToSave;
            
            // The store is disposed when the method returns, so the returned file name may refer
            // to a closed file, and the stream must not be used afterwards.
            using (var acknowledgementStore = new AcknowledgementStore(productKey))
            {
                acknowledgementFileToSave = acknowledgementStore.FileName;
                
                var activation = new Activation(
                    productKey, 
                    acknowledgementStore.FileStream, 
                    progress: new Progress<string>(onProgress), 
                    keyError: new Progress<string>(onKeyError));

                // The passed-in source is replaced by a new one, so cancelling the caller's source
                // has no effect on this update.
                cancellationTokenSource = new CancellationTokenSource();
                var activationTask = updateAction(activation, cancellationTokenSource.Token);

                // Awaiting rethrows a cancelled or faulted task, so after this line only
                // RanToCompletion can occur, and the Canceled and Faulted branches are never
                // reached.
                bool result = await activationTask.ConfigureAwait(true);

                switch (activationTask.Status)
                {
                    case TaskStatus.Canceled:
                        onProgress.Invoke("Cancelled");
                        break;
                    case TaskStatus.Faulted:
                        onProgress.Invoke("Error");
                        break;
                    case TaskStatus.RanToCompletion:
                        // A completed update that returns false reports no progress message.
                        if (result)
                        {
                            onProgress.Invoke($"License updated successfully: {productKey}");
                        }
                        break;
                    default:
                        throw new NotSupportedException();
                }

                return (result, acknowledgementFileToSave);
            }
        }
    }
}
