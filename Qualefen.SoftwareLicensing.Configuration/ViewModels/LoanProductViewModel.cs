using System;
using System.Globalization;
using System.IO;
using System.Security;
using Qualefen.SoftwareLicensing.Configuration.Properties;
using Qualefen.SoftwareLicensing.Configuration.Views;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
    /// <summary>
    /// Represents the view model for loaning a product license out
    /// </summary>
    internal sealed class LoanProductViewModel : GenerateRecipientFileViewModel
    {
        // Recipient file containing recipient file path and stream
        private readonly RecipientFile m_recipientFile = new RecipientFile();

        // Generate loan file errors
        private string m_loanProductError;

        // View model property names
        private const string s_source = "LoanProductViewModel";

        // Loan time in days
        private int m_loanTime = 1;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LoanProductViewModel"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="product">The product.</param>
        public LoanProductViewModel(ILicenseUpdateLogger logger, Product product)
            : base(logger, s_source)
        {
            // check arguments
            if (product == null)
            {
                // Product is required because LicenseId and the detach call dereference it.
                throw new ArgumentNullException("product");
            }

            // set product
            Product = product;

            // create command bindings
            SelectRecipientFile = new ParameterlessCommand(OnSelectRecipientFile);
            // Loan generation stays disabled until a recipient file has been imported with a
            // stream.
            GenerateLoanFile = new ParameterlessCommand(OnGenerateLoanFile) { IsExecuteDisabled = true };
        }

        /// <summary>
        /// Gets the select recipient file dialog command
        /// </summary>
        public ParameterlessCommand SelectRecipientFile { get; private set; }

        /// <summary>
        /// Gets the generate loan file command
        /// </summary>
        public ParameterlessCommand GenerateLoanFile { get; private set; }

        /// <summary>
        /// Gets the license identifier
        /// </summary>
        public string LicenseId
        {
            get
            {
                return Product.Container.Id;
            }
        }

        /// <summary>
        /// Gets or sets the recipient file path
        /// </summary>
        public string RecipientFilePath
        {
            get
            {
                return m_recipientFile.FilePath;
            }

            set
            {
                if (m_recipientFile.FilePath != value)
                {
                    m_recipientFile.FilePath = value;
                    OnPropertyChanged("RecipientFilePath");
                }
            }
        }

        /// <summary>
        /// Gets or sets the loan time.
        /// </summary>
        /// <value>
        /// The loan time.
        /// </value>
        public int LoanTime
        {
            get
            {
                return m_loanTime;
            }

            set
            {
                if (m_loanTime != value)
                {
                    m_loanTime = value;
                    OnPropertyChanged("LoanTime");
                }
            }
        }

        /// <summary>
        /// Gets the loan product error if any otherwise an empty string
        /// </summary>
        public string LoanProductError
        {
            get
            {
                return m_loanProductError;
            }

            private set
            {
                if (m_loanProductError != value)
                {
                    m_loanProductError = value;
                    OnPropertyChanged("LoanProductError");
                }
            }
        }

        /// <summary>
        /// Gets the product.
        /// </summary>
        public Product Product { get; private set; }

        /// <summary>
        /// Handles the select recipient file dialog
        /// </summary>
        private void OnSelectRecipientFile()
        {
            m_logger.LogInformation(s_source, "Showing select recipient file dialog");

            // Clear errors
            ClearErrors();

            // Attempt to import selected recipient file
            var message = string.Empty;

            try
            {
                // If the import leaves no stream, for example when the user cancels, the command
                // stays as it was and no error is recorded.
                m_recipientFile.Import();
                if (m_recipientFile.Stream != null)
                {
                    GenerateLoanFile.IsExecuteDisabled = false;
                }

                OnPropertyChanged("RecipientFilePath");
            }
            catch (SecurityException)
            {
                message = string.Format(
                    CultureInfo.InvariantCulture,
                    Resources.Error_InsufficientPermission, 
                    Resources.RecipientFile);
            }
            catch (FileNotFoundException)
            {
                // Caught before IOException, its base type, so the specific message is used.
                message = string.Format(
                    CultureInfo.InvariantCulture,
                    Resources.Error_FileDoesNotExist,
                    Resources.RecipientFile);
            }
            catch (IOException)
            {
                message = Resources.Error_IOError;
            }
            catch (UnauthorizedAccessException)
            {
                message = string.Format(
                    CultureInfo.InvariantCulture,
                    Resources.Error_InsufficientPermission, 
                    Resources.RecipientFile);
            }

            if (!string.IsNullOrEmpty(message))
            {
                // store error
                m_logger.LogError(s_source, message);
                AddError("RecipientFilePath", message);
            }
            else
            {
                m_logger.LogInformation(s_source, "Select recipient file succeeded");

                ClearError("RecipientFilePath");
            }
        }

        /// <summary>
        /// Handles the generate loan file command
        /// </summary>
        private void OnGenerateLoanFile()
        {
            m_logger.LogInformation(s_source, "Generating loan file");

            // Clear errors
            ClearErrors();

            var loanFile = string.Empty;
            var noLicenseError = false;
            var message = string.Empty;

            try
            {
                // Check whether recipient file imported
                if (m_recipientFile.Stream != null)
                {
                    // The detach call may have set loanFile even when it then throws, which lets
                    // the cleanup below find a partial file.
                    LicenseFile.Detach(
                        LicenseId, 
                        Product.Id, 
                        Product.Name,
                        LoanTime,
                        m_recipientFile.Stream, 
                        ref loanFile);
                }
            }
            catch (LicensingException exLicensing)
            {
                message = exLicensing.Status.ToErrorText();
                // Only a detach-not-allowed status triggers deletion of the loan file; files left
                // by other failures are kept.
                if (exLicensing.Status == Status.DetachDisabled)
                {
                    // no entitlement, remove loan file if created
                    noLicenseError = true;
                }
            }
            catch (SecurityException)
            {
                message = Resources.Error_InsufficientPermission;
            }
            catch (FileNotFoundException)
            {
                message = Resources.Error_FileDoesNotExist;
            }
            catch (UnauthorizedAccessException)
            {
                message = Resources.Error_InsufficientPermission;
            }
            catch (IOException)
            {
                message = Resources.Error_IOError;
            }

            // If there is no recipient stream, nothing is generated but this still reports
            // success.
            if (string.IsNullOrEmpty(message))
            {
                // import succeeded
                m_logger.LogInformation(s_source, "Loan file generated");
                RaiseSucceeded();
            }
            else
            {
                m_logger.LogError(s_source, message);

                // display message
                LoanProductError = message;

                if (noLicenseError)
                {
                    CleanUpLoanFile(loanFile);
                }
            }
        }

        /// <summary>
        /// This is best effort: a failure to delete is ignored so that the detach error shown to
        /// the user stays in place.
        /// </summary>
        private static void CleanUpLoanFile(string filePath)
        {
            // Remove any loan file that may have been created
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                if (File.Exists(filePath))
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch
                    {
                    }
                }
            }
        }

    }
}
