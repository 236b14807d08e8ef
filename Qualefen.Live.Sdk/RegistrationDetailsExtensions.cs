/*
 * Copies the registration email, first and last name and password between the V1 contract and
 * RegistrationDetails, in either direction, into a new object.
 */
namespace Qualefen.Live.Sdk
{
    internal static class RegistrationDetailsExtensions
    {
        /// <summary>
        /// A null contract throws NullReferenceException at the first property read.
        /// </summary>
        public static RegistrationDetails Translate(this Live.Contracts.V1.RegistrationDataContract dataContract)
        {
            return new RegistrationDetails
            {
                Email = dataContract.Email,
                FirstName = dataContract.FirstName,
                LastName = dataContract.LastName,
                Password = dataContract.Password
            };
        }

        /// <summary>
        /// Reverse of the method above; the password passes through unchanged.
        /// </summary>
        public static Live.Contracts.V1.RegistrationDataContract Translate(this RegistrationDetails details)
        {
            return new Live.Contracts.V1.RegistrationDataContract
            {
                Email = details.Email,
                FirstName = details.FirstName,
                LastName = details.LastName,
                Password = details.Password
            };
        }
    }
}
