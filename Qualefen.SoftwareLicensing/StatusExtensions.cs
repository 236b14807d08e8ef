/*
 * Turns a Sentinel Status code into a message from LicensingResources. Specific codes map to
 * dedicated resource strings, and every other code falls back to a generic message with the status
 * formatted into it.
 */
using System.Globalization;
using SafeNet.Sentinel;

namespace Qualefen.SoftwareLicensing
{
    public static class StatusExtensions
    {
        /// <summary>
        /// Gets the text representation of the Status enum code
        /// as documented by SafeNet.
        /// </summary>
        /// <param name="status">The Status code to get the text representation for,</param>
        public static string ToErrorText(this Status status)
        {
            string error = string.Empty;

            // Every branch, including the default, assigns error, so the empty initial value is
            // never returned.
            switch (status)
            {
                case Status.UnknownAlgorithm: error = LicensingResources.Status_UnknownAlgorithm; break;
                case Status.InvalidSignature: error = LicensingResources.Status_InvalidSignature; break;
                case Status.LocalCommErr: error = LicensingResources.Status_LocalCommErr; break;
                case Status.HardwareModified: error = LicensingResources.Status_HardwareModified; break;
                case Status.UnknownRecipient: error = LicensingResources.Status_UnknownRecipient; break;
                case Status.RemoteCommErr: error = LicensingResources.Status_RemoteCommErr; break;
                case Status.DetachedLicenseFound: error = LicensingResources.Status_DetachedLicenseFound; break;
                case Status.SecureStoreIdMismatch: error = LicensingResources.Status_SecureStoreIdMismatch; break;
                case Status.UpdateBlocked: error = LicensingResources.Status_UpdateBlocked; break;
                // An already-added update and an already-applied rehost both report the same
                // message.
                case Status.UpdateAlreadyAdded:
                case Status.RehostAlreadyApplied:
                    error = LicensingResources.Status_UpdateAlreadyAdded; break;
                case Status.InvalidDuration: error = LicensingResources.Status_InvalidDuration; break;
                case Status.AlreadyLoggedIn: error = LicensingResources.Status_AlreadyLoggedIn; break;
                case Status.UpdateTooNew: error = LicensingResources.Status_UpdateTooNew; break;
                case Status.InvalidUpdateData: error = LicensingResources.Status_InvalidUpdateData; break;
                case Status.HaspNotFound: error = LicensingResources.Status_HaspNotFound; break;
                // The status is inserted under the invariant culture. It appears by its enum name,
                // or as its number if that value has no name.
                default: error = string.Format(CultureInfo.InvariantCulture, LicensingResources.Status_ErrorMessage, status); break;
            }

            return error;
        }
    }
}
