/*
 * Carries a user's email address and first and last name.
 */
namespace Qualefen.Live.Contracts.V1
{
    public class UserProfileDataContract
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
