using System.Threading;
using System.Threading.Tasks;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
    /// <summary>
    /// Gives a licence container back to the licensing server with the product key it came from.
    /// </summary>
    internal sealed class SurrenderLicenseViewModel : AddOrSurrenderLicenseViewModel
    {
        public SurrenderLicenseViewModel(ILicenseUpdateLogger logger, string licenseId)
            : base(logger, nameof(SurrenderLicenseViewModel))
        {
            LicenseId = licenseId;
        }

        public string LicenseId { get; }

        protected override Task<bool> Run(Activation activation, CancellationToken cancellationToken)
        {
            return activation.SurrenderProductAsync(LicenseId, cancellationToken);
        }
    }
}
