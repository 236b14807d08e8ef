/*
 * Carries the fields a new account is registered with. LiveRegisterAsync sends it to the service
 * and reuses its Email and Password to sign in straight afterwards.
 */
using Qualefen.Live.Contracts.V1;

namespace Qualefen.Live.Sdk
{
    public class RegistrationDetails
    {
        #region Properties

        public string Email { get; set; }

        public string FirstName { get; set; }
        
        public string LastName { get; set; }

        public string Password { get; set; }

        public string ConfirmPassword { get; set; }

        #endregion

        #region Constructors

        public RegistrationDetails() { }
        
        #endregion
    }
}
