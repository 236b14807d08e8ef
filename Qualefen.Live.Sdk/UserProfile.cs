/*
 * Holds a user's first and last name, which login joins into the name claim.
 */
namespace Qualefen.Live.Sdk
{
    public class UserProfile
    {
        #region Properties

        public string FirstName { get; set; }

        public string LastName { get; set; }

        #endregion

        #region Constructors

        public UserProfile() { }

        #endregion
    }
}
