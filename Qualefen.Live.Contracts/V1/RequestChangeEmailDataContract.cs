/*
 * Carries the new email address for an email change request.
 */
namespace Qualefen.Live.Contracts.V1
{
    public class RequestChangeEmailDataContract
    {
        public string NewEmail { get; set; }
    }
}
