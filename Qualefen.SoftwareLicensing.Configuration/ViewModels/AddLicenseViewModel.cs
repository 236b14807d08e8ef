using System.Threading;
using System.Threading.Tasks;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
    /// <summary>
    /// Activates a product key on this computer; the registration details are sent when the
    /// server asks for them.
    /// </summary>
    internal sealed class AddLicenseViewModel : AddOrSurrenderLicenseViewModel
    {
        public AddLicenseViewModel(ILicenseUpdateLogger logger)
            : base(logger, nameof(AddLicenseViewModel))
        {
        }

        public string EmailAddress { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        protected override Task<bool> Run(Activation activation, CancellationToken cancellationToken)
        {
            activation.EmailAddress = EmailAddress;
            activation.FirstName = FirstName;
            activation.LastName = LastName;
            return activation.ActivateProductAsync(cancellationToken);
        }
    }
}
