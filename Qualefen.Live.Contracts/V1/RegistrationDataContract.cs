/*
 * Carries the email, first and last name and password given at registration.
 */
namespace Qualefen.Live.Contracts.V1
{
    public class RegistrationDataContract
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Password { get; set; }
    }
}
