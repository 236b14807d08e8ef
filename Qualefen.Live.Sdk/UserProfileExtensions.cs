/*
 * Converts between the SDK's UserProfile and the contract's UserProfileDataContract, copying first
 * and last name in each direction.
 */
using Qualefen.Live.Contracts.V1;
using System.Net.Http;

namespace Qualefen.Live.Sdk
{
    internal static class UserProfileExtensions
    {
        /// <summary>
        /// Neither direction checks for null, so a null source throws NullReferenceException on the
        /// first property read.
        /// </summary>
        public static UserProfileDataContract Translate(this UserProfile userProfile)
        {
            return new UserProfileDataContract
            {
                FirstName = userProfile.FirstName,
                LastName = userProfile.LastName
            };
        }

        public static UserProfile Translate(this UserProfileDataContract dataContract)
        {
            return new UserProfile
            {
                FirstName = dataContract.FirstName,
                LastName = dataContract.LastName
            };
        }
    }
}
