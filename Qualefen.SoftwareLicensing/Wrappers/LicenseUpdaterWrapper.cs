/*
 * Exposes LicenseUpdater through ILicenseUpdater, creating a new updater on every call and passing
 * all arguments straight through.
 */
using Qualefen.SoftwareLicensing;
using Qualefen.SoftwareLicensing.Interfaces;
using SafeNet.Sentinel;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Qualefen.SoftwareLicensing.Wrappers
{
    public class LicenseUpdaterWrapper : ILicenseUpdater
    {
        public async Task<(bool success, string message)> UpdateLicenseAsync(string productKey, Func<Activation, CancellationToken, Task<bool>> updateAction, Action<string> onProgress, Action<string> onKeyError, CancellationTokenSource cancellationTokenSource)
        {
            LicenseUpdater updater = new LicenseUpdater();
            // A null source is replaced by a new one, so the updater always receives a source. The
            // caller holds no reference to that new source and so cannot cancel such a run.
            CancellationTokenSource cts = cancellationTokenSource ?? new CancellationTokenSource();

            return await updater.UpdateLicenseAsync(productKey, updateAction, onProgress, onKeyError, cts);
        }
    }
}
