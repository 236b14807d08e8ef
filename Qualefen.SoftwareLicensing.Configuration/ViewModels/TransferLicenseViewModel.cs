/*
 * Lets the user import a recipient file and then rehost the license given by LicenseId onto it,
 * producing a transfer file. The recipient file object is shared state: OnSelectRecipientFile
 * loads it and enables GenerateTransferFile once it has a stream, and OnGenerateTransferFile
 * passes that stream to LicenseFile.Rehost. Failures are mapped to resource messages, either as a
 * validation error on RecipientFilePath or through TransferLicenseError. A successful generate
 * raises the base class's succeeded notification.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Security;

using Qualefen.SoftwareLicensing.Configuration.Properties;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
    /// <summary>View model for transferring a network license.</summary>
    internal sealed class TransferLicenseViewModel : GenerateRecipientFileViewModel
    {
        private string m_transferLicenseError;
        /// <summary>
        /// Holds the selected path and the imported stream; both commands and RecipientFilePath
        /// read from this one instance.
        /// </summary>
        private readonly RecipientFile m_recipientFile = new RecipientFile();

        /// <summary>
        /// These strings name the properties for change notification and error tracking, so they
        /// must match the property names exactly.
        /// </summary>
        private const string s_recipientFilePath = "RecipientFilePath";
        private const string s_transferLicenseError = "TransferLicenseError";

        /// <summary>Initializes a new instance of the <see cref="TransferLicenseViewModel"/> class.</summary>
        public TransferLicenseViewModel(ILicenseUpdateLogger logger, string licenseId)
            : base(logger, "TransferLicenseViewModel")
        {
            LicenseId = licenseId;
            SelectRecipientFile = new ParameterlessCommand(OnSelectRecipientFile);
            // Starts disabled so a transfer cannot be generated before a recipient file with a
            // stream has been imported.
            GenerateTransferFile = new ParameterlessCommand(OnGenerateTransferFile) { IsExecuteDisabled = true };
        }

        /// <summary>Gets the select recipient file command.</summary>
        public ParameterlessCommand SelectRecipientFile { get; private set; }

        /// <summary>Gets the generate transfer file command.</summary>
        public ParameterlessCommand GenerateTransferFile { get; private set; }

        /// <summary>Gets the identifier of the license that is being transferred.</summary>
        public string LicenseId { get; private set; }

        /// <summary>Gets or sets the path of the selected recipient file.</summary>
        public string RecipientFilePath
        {
            get
            {
                return m_recipientFile.FilePath;
            }

            set
            {
                // Notifying only on a real change avoids redundant binding updates when the same
                // path is set again.
                if (m_recipientFile.FilePath != value)
                {
                    m_recipientFile.FilePath = value;
                    OnPropertyChanged(s_recipientFilePath);
                }
            }
        }

        /// <summary>Gets a description of the error encountered while transferring the license, or <see langword="null"/> if the license has not been transferred yet.</summary>
        public string TransferLicenseError
        {
            get
            {
                return m_transferLicenseError;
            }

            private set
            {
                if (m_transferLicenseError != value)
                {
                    m_transferLicenseError = value;
                    OnPropertyChanged(s_transferLicenseError);
                }
            }
        }

        /// <summary>Select button event handler.</summary>
        private void OnSelectRecipientFile()
        {
            // Drops errors from an earlier attempt so only this import's outcome is shown.
            ClearErrors();

            string error = string.Empty;
            try
            {
                m_recipientFile.Import();
                if (m_recipientFile.Stream != null)
                {
                    // The command is only enabled here, so a failed or empty import leaves it in
                    // its previous state.
                    GenerateTransferFile.IsExecuteDisabled = false;
                }

                // Import works on the recipient file object directly and bypasses the setter's own
                // notification, so bindings are told here.
                OnPropertyChanged(s_recipientFilePath);
            }
            catch (SecurityException)
            {
                error = string.Format(CultureInfo.InvariantCulture, Resources.Error_InsufficientPermission, Resources.RecipientFile);
            }
            catch (FileNotFoundException)
            {
                error = string.Format(CultureInfo.InvariantCulture, Resources.Error_FileDoesNotExist, Resources.RecipientFile);
            }
            catch (IOException)
            {
                error = Resources.Error_IOError;
            }
            catch (System.UnauthorizedAccessException)
            {
                error = string.Format(CultureInfo.InvariantCulture, Resources.Error_InsufficientPermission, Resources.RecipientFile);
            }

            // An empty message means the import threw nothing, so any stale error on the path is
            // cleared.
            if (!string.IsNullOrEmpty(error))
            {
                AddError(s_recipientFilePath, error);
            }
            else
            {
                ClearError(s_recipientFilePath);
            }
        }

        /// <summary>Generate transfer file button event handler.</summary>
        private void OnGenerateTransferFile()
        {
            ClearErrors();

            // Set only when Rehost fails with Status.LicenseRehosted; in that case the transfer
            // file is removed afterward.
            bool wasNoRehost = false;
            string transferFilePath = string.Empty;
            string error = string.Empty;
            try
            {
                if (m_recipientFile.Stream != null)
                {
                    // Rehost reports the transfer file's path through the ref argument, and any
                    // value assigned before an exception is still visible to the cleanup step.
                    LicenseFile.Rehost(LicenseId, m_recipientFile.Stream, ref transferFilePath);
                }
            }
            catch (LicensingException licenseEx)
            {
                // The licensing status is turned into display text, so every LicensingException
                // produces a non-empty error here.
                error = licenseEx.Status.ToErrorText();
                if (licenseEx.Status == Status.LicenseRehosted)
                {
                    wasNoRehost = true;
                }
            }
            catch (SecurityException)
            {
                error = Resources.Error_InsufficientPermission;
            }
            catch (FileNotFoundException)
            {
                error = Resources.Error_FileDoesNotExist;
            }
            catch (IOException)
            {
                error = Resources.Error_IOError;
            }

            if (string.IsNullOrEmpty(error))
            {
                RaiseSucceeded();
            }
            else
            {
                // Setting this raises a change notification, so the view can show the failure.
                TransferLicenseError = error;
                if (wasNoRehost)
                {
                    CleanUpTransferFile(transferFilePath);
                }
            }
        }

        /// <summary>Attempts to delete the transfer file.</summary>
        /// <param name="filePath">The path of the transfer file.</param>
        private static void CleanUpTransferFile(string filePath)
        {
            // Skips cleanup when no path was produced or the file does not exist, for example when
            // Rehost threw before creating it.
            if (string.IsNullOrWhiteSpace(filePath) == false && File.Exists(filePath))
            {
                try
                {
                    // A failed delete is swallowed, so cleanup can never replace the error that
                    // was already reported.
                    File.Delete(filePath);
                }
                catch
                {
                }
            }
        }
    }
}
