/*
 * Carries the email address given when requesting a reset.
 */
namespace Qualefen.Live.Contracts.V1
{
    public class RequestResetDataContract
    {
        public string Email { get; set; }
    }
}
