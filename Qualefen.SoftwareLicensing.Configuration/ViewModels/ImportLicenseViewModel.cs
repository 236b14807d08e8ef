using System;
using System.Globalization;
using System.IO;
using System.Security;
using System.Windows;
using Qualefen.SoftwareLicensing.Configuration.Properties;
using Qualefen.SoftwareLicensing.Configuration.Views;
using Qualefen.SoftwareLicensing.Interfaces;
using Microsoft.Win32;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
    /// <summary>
    /// Represents the view model for importing a license
    /// </summary>
    internal sealed class ImportLicenseViewModel : GenerateRecipientFileViewModel
    {
        // License file containing license file path, product key and license type
        private readonly LicenseFile m_licenseFile = new LicenseFile();

        // Import license errors
        private string m_importLicenseError;

        // View model property names
        private const string s_licenseFilePath = "LicenseFilePath";
        /// <summary>
        /// These names must match the public property names exactly, because they are passed to
        /// OnPropertyChanged and AddError for binding.
        /// </summary>
        private const string s_licenseKey = "LicenseKey";
        private const string s_licenseType = "LicenseType";
        private const string s_licenseFileIsValid = "LicenseFileIsValid";
        private const string s_importLicenseError = "ImportLicenseError";
        private const string s_source = "ImportLicenseViewModel";

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportLicenseViewModel"/> class.
        /// </summary>
        /// <param name="logger">To handle log messages</param>
        public ImportLicenseViewModel(ILicenseUpdateLogger logger)
            : base(logger, s_source)
        {
            // Both commands are created before UpdateCommands runs, since it sets
            // ImportLicense.IsExecuteDisabled.
            SelectLicenseFile = new ParameterlessCommand(OnSelectLicenseFile);
            ImportLicense = new ParameterlessCommand(OnImport);

            // With no path chosen yet, the import command starts disabled.
            UpdateCommands();
        }

        /// <summary>
        /// Gets the select license file dialog command
        /// </summary>
        public ParameterlessCommand SelectLicenseFile { get; private set; }

        /// <summary>
        /// Gets the import license command
        /// </summary>
        public ParameterlessCommand ImportLicense { get; private set; }

        /// <summary>
        /// Gets or sets the license file path
        /// </summary>
        public string LicenseFilePath
        {
            get
            {
                return m_licenseFile.FilePath;
            }

            set
            {
                if (m_licenseFile.FilePath != value)
                {
                    // Only the path is stored here; key, type and validity change only when
                    // ProcessFile runs from the file dialog.
                    m_licenseFile.FilePath = value;
                    OnPropertyChanged(s_licenseFilePath);
                }
            }
        }

        /// <summary>
        /// Gets the license key
        /// </summary>
        public string LicenseKey
        {
            get
            {
                return m_licenseFile.Key;
            }
        }
        
        /// <summary>
        /// Gets the license type
        /// </summary>
        public LicenseType LicenseType
        {
            get
            {
                return m_licenseFile.Type;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [license file is valid]
        /// </summary>
        public bool LicenseFileIsValid
        {
            get
            {
                return m_licenseFile.IsValid;
            }
        }

        /// <summary>
        /// Gets the import license error if any otherwise an empty string
        /// </summary>
        public string ImportLicenseError
        {
            get
            {
                return m_importLicenseError;
            }

            private set
            {
                if (m_importLicenseError != value)
                {
                    m_importLicenseError = value;
                    OnPropertyChanged(s_importLicenseError);
                }
            }
        }

        /// <summary>
        /// Handles the select license file dialog command
        /// </summary>
        private void OnSelectLicenseFile()
        {
            m_logger.LogInformation(s_source, "Showing select license file dialog");

            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Filter = Resources.LicenseFileFilter
            };

            // Show select license file dialog
            if (openFileDialog.ShowDialog() == true)
            {
                m_logger.LogInformation(s_source, "License file selected");

                // Store path of license file selected
                LicenseFilePath = openFileDialog.FileName;

                // Process license file selected
                m_licenseFile.ProcessFile(openFileDialog.FileName);

                // License key and license type are derived from license file
                OnPropertyChanged(s_licenseKey);
                // LicenseKey, LicenseType and LicenseFileIsValid have no setters, so change
                // notifications are raised by hand after processing.
                OnPropertyChanged(s_licenseType);
                OnPropertyChanged(s_licenseFileIsValid);

                // Validate license file
                Validate();
                // Validate runs first so its error is shown, then UpdateCommands enables import
                // only for a non-empty path to a valid file.
                UpdateCommands();
            }
            else
            {
                m_logger.LogInformation(s_source, "User did not select a license file");
            }
        }

        /// <summary>
        /// Handles the import license command
        /// </summary>
        private void OnImport()
        {
            // Clear license import error
            ClearErrors();

            m_logger.LogInformation(s_source, "Importing license file");

            try
            {
                // The licence stream stays open until the acknowledgement has been written and the
                // save dialog has closed.
                using (FileStream licenseStream = File.OpenRead(LicenseFilePath))
                {
                    string acknowledgementPath = null;

                    // The store is disposed before the file's length is read, so everything
                    // written to it is in place when it is checked.
                    using (AcknowledgementStore ackStore = new AcknowledgementStore(Path.GetFileNameWithoutExtension(LicenseFilePath)))
                    {
                        // Call native update licenses passing license file stream
                        var response = Native.Update(licenseStream);

                        // A null response leaves acknowledgementPath null, so no save prompt
                        // appears and the import still counts as a success.
                        if (response != null)
                        {
                            // Copy response to hidden acknowledgement file
                            response.CopyTo(ackStore.FileStream);

                            // Get path to hidden acknowledgement file
                            acknowledgementPath = ackStore.FileName;
                        }
                    }

                    // Determine whether to prompt user to save acknowledgement file
                    if (acknowledgementPath != null)
                    {
                        FileInfo file = new FileInfo(acknowledgementPath);

                        // A zero-length acknowledgement is deleted instead of offered for saving.
                        if (file.Length > 0)
                        {
                            // Create and show SaveAcknowledgementDialog
                            Window dialog = new SaveAcknowledgementDialog(m_logger, acknowledgementPath)
                            {
                                Owner = Application.Current.MainWindow
                            };

                            // This is modal, so the success event below is raised only after the
                            // user finishes with the save dialog.
                            dialog.ShowDialog();
                        }
                        else
                        {
                            // Empty acknowledgement file is an error in the native code
                            // so delete the file as acknowledgement file is empty
                            file.Delete();
                        }
                    }
                }
            }
            catch (LicensingException exLicensing)
            {
                ImportLicenseError = exLicensing.Status.ToErrorText();
            }
            catch (SecurityException)
            {
                ImportLicenseError = string.Format(
                    CultureInfo.InvariantCulture,
                    Resources.Error_InsufficientPermission, 
                    Resources.LicenseFile);
            }
            catch (FileNotFoundException)
            {
                // FileNotFoundException derives from IOException, so it has to be caught before
                // the IOException handler.
                ImportLicenseError = string.Format(
                    CultureInfo.InvariantCulture,
                    Resources.Error_FileDoesNotExist, 
                    Resources.LicenseFile);
            }
            catch (IOException)
            {
                ImportLicenseError = Resources.Error_IOError;
            }
            catch (UnauthorizedAccessException)
            {
                ImportLicenseError = string.Format(
                    CultureInfo.InvariantCulture,
                    Resources.Error_InsufficientPermission, 
                    Resources.LicenseFile);
            }

            // Success depends only on the error text, which ClearErrors reset to empty at the
            // start of this method.
            if (string.IsNullOrEmpty(ImportLicenseError))
            {
                // Import license succeeded
                m_logger.LogInformation(s_source, "License file imported");
                RaiseSucceeded();
            }
            else
            {
                m_logger.LogError(s_source, ImportLicenseError);
            }
        }

        /// <summary>
        /// Updates commands based upon validation state
        /// </summary>
        private void UpdateCommands()
        {
            // Import stays disabled while no path is chosen or the processed file is invalid.
            ImportLicense.IsExecuteDisabled = string.IsNullOrEmpty(LicenseFilePath) || !LicenseFileIsValid;
        }
        
        /// <summary>
        /// Validates license key
        /// </summary>
        public void Validate()
        {
            // Clear errors
            ClearErrors();

            // Check license file path
            if (!LicenseFileIsValid && !string.IsNullOrEmpty(LicenseFilePath))
            {
                // No error is shown while the path is empty; an untouched form is not reported as
                // invalid.
                AddError(s_licenseFilePath, Resources.Error_InvalidLicenseFile);
            }
        }

        /// <summary>
        /// Clears all implementing view model property errors
        /// </summary>
        protected override void ClearErrors()
        {
            base.ClearErrors();

            // Clear license file path
            ClearError(s_licenseFilePath);

            // Empty import license error
            ImportLicenseError = string.Empty;
        }
    }
}
