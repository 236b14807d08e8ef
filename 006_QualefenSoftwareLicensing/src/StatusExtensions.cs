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

            switch (status)
            {
                case Status.UNKNOWN_ALGORITHM: error = LicensingResources.Status_UnknownAlgorithm; break;
                case Status.INV_SIGNATURE: error = LicensingResources.Status_InvalidSignature; break;
                case Status.LOCAL_COMM_ERR: error = LicensingResources.Status_LocalCommErr; break;
                case Status.HASPID_MOVED: error = LicensingResources.Status_HardwareModified; break;
                case Status.UNKNOWN_RECIPIENT: error = LicensingResources.Status_UnknownRecipient; break;
                case Status.REMOTE_COMM_ERR: error = LicensingResources.Status_RemoteCommErr; break;
                case Status.DETACHED_LICENSE_FOUND: error = LicensingResources.Status_DetachedLicenseFound; break;
                case Status.SECUREID_NOMATCH: error = LicensingResources.Status_SecureStoreIdMismatch; break;
                case Status.UPDATE_BLOCKED: error = LicensingResources.Status_UpdateBlocked; break;
                // Both codes mean the update was already present, so they share one message.
                case Status.MEMORY_ALREADY_ADDED:
                case Status.UPDATE_ALREADY_APPLIED:
                    error = LicensingResources.Status_UpdateAlreadyAdded; break;
                case Status.INV_DURATION: error = LicensingResources.Status_InvalidDuration; break;
                case Status.MULTI_LOGIN_DISALLOWED: error = LicensingResources.Status_AlreadyLoggedIn; break;
                case Status.UPDATE_TOO_NEW: error = LicensingResources.Status_UpdateTooNew; break;
                case Status.INV_MEM_UPDATE_DATA: error = LicensingResources.Status_InvalidUpdateData; break;
                case Status.HASP_NOT_FOUND: error = LicensingResources.Status_HaspNotFound; break;
                default: error = string.Format(CultureInfo.InvariantCulture, LicensingResources.Status_ErrorMessage, status); break;
            }

            return error;
        }
    }
}
