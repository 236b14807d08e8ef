/*
 * Each wrapper creates its own AutomaticLicenseUpdateHelper from the given upload service. It
 * forwards update calls, disposal and event subscriptions to that helper. The helper stays hidden,
 * so callers and tests see only the IAutomaticLicenseUpdateHelper interface.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Wrappers
{
    /// <summary>
    /// Instance wrapper handed out by <see cref="AutomaticLicenseUpdateHelperFactory"/>; each one
    /// owns a new helper and passes its events on.
    /// </summary>
    public class AutomaticLicenseUpdateHelperWrapper : IAutomaticLicenseUpdateHelper
    {
        private readonly AutomaticLicenseUpdateHelper m_helper;

        public AutomaticLicenseUpdateHelperWrapper(IC2VUploadService c2vUploadService)
        {
            m_helper = new AutomaticLicenseUpdateHelper(c2vUploadService);
        }

        /// <summary>
        /// The custom accessors attach handlers straight to the helper's events, so the wrapper
        /// keeps no delegates of its own and removal must pass the same handler.
        /// </summary>
        public event EventHandler<LogMessageEventArgs> LogMessage
        {
            add { m_helper.LogMessage += value; }
            remove { m_helper.LogMessage -= value; }
        }

        public event EventHandler<ErrorMessageEventArgs> ErrorMessage
        {
            add { m_helper.ErrorMessage += value; }
            remove { m_helper.ErrorMessage -= value; }
        }

        public Task<bool> UpdateLicenses(CancellationToken cancellationToken = default)
        {
            return m_helper.UpdateLicenses(cancellationToken);
        }

        /// <summary>
        /// Disposing releases only the wrapped helper, the one resource the wrapper holds.
        /// </summary>
        public void Dispose()
        {
            m_helper.Dispose();
        }
    }
}
