using System;
using System.IO;
using Qualefen.SoftwareLicensing.Configuration.Properties;
using Qualefen.SoftwareLicensing.Interfaces;
using Microsoft.Win32;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
    /// <summary>
    /// Represents the view model for saving an acknowledgement file
    /// </summary>
    internal class SaveAcknowledgementViewModel : NotificationObject
    {
        // Hidden acknowledgement file name
        private readonly string m_hiddenFileName;

        // Save errors
        private string m_errorMessage;

        private readonly ILicenseUpdateLogger m_logger;

        // View model property names
        private const string s_acknowledgementFileExtension = ".c2v";
        private const string s_errorMessageName = "ErrorMessage";
        private const string s_source = "SaveAcknowledgementViewModel";

        /// <summary>
        /// Initializes a new instance of the <see cref="SaveAcknowledgementViewModel"/> class.
        /// </summary>
        /// <param name="logger">Logger implementation to handle log events.</param>
        /// <param name="hiddenFileName">Hidden acknowledgement file name.</param>
        public SaveAcknowledgementViewModel(ILicenseUpdateLogger logger, string hiddenFileName)
        {
            m_logger = logger;
            m_hiddenFileName = hiddenFileName;

            SaveCommand = new ParameterlessCommand(OnSave);
        }

        /// <summary>
        /// Gets the save error message  if any otherwise an empty string
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return m_errorMessage;
            }

            private set
            {
                if (m_errorMessage != value)
                {
                    m_errorMessage = value;
                    OnPropertyChanged(s_errorMessageName);
                }
            }
        }

        /// <summary>
        /// Gets the save acknowledgement command
        /// </summary>
        public ParameterlessCommand SaveCommand { get; private set; }

        /// <summary>
        /// Called by <see cref="SaveCommand"/>
        /// </summary>
        private void OnSave()
        {
            m_logger.LogInformation(s_source, "Showing save acknowledgement file dialog");

            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Filter = Resources.AcknowledgementFilter,
                FileName = Path.GetFileName(m_hiddenFileName)
            };

            try
            {
                // Show save acknowledgement file dialog
                if (saveFileDialog.ShowDialog() == true)
                {
                    // Copy hidden acknowledgement file to user selected file name:overwrite existing file
                    File.Copy(m_hiddenFileName, saveFileDialog.FileName, true);

                    m_logger.LogInformation(s_source, "Acknowledgement file saved");
                    RaiseSucceeded();
                }
                else
                {
                    m_logger.LogInformation(s_source, "User chose not to save acknowledgement file");
                }
            }
            catch (Exception exc)
            {
                // Any failure, including dialog or copy errors, is shown as the raw exception
                // message, and the hidden file is left as it is.
                ErrorMessage = exc.Message;
                m_logger.LogError(s_source, ErrorMessage);
            }
        }

        /// <summary>
        /// Occurs whenever a save succeeds
        /// </summary>
        public event EventHandler Succeeded;

        /// <summary>
        /// Invokes <see cref="Succeeded"/>
        /// </summary>
        protected void RaiseSucceeded()
        {
            if (Succeeded != null)
            {
                Succeeded(this, EventArgs.Empty);
            }
        }
    }
}
