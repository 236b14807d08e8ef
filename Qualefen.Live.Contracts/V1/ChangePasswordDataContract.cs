/*
 * Carries the current and the new password for a password change.
 */
namespace Qualefen.Live.Contracts.V1
{
    public class ChangePasswordDataContract
    {
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
