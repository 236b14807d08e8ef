using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows;

namespace Qualefen.Toolbox.ViewModels
{
    /// <summary>
    /// View model to display error messages.
    /// </summary>
    public class ErrorDialogViewModel : NotificationObject
    {
        /// <summary>
        /// The error message to be displayed.
        /// </summary>
        private string m_errorMessage;

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        public ErrorDialogViewModel()
        {
            DismissErrorDialogCommand = new DelegateCommand(DismissErrorDialog);
        }

        #region View-Binding Properties

        /// <summary>
        /// Error text message that dialog should ordinarily display.
        /// </summary>
        public string ErrorMessage
        {
            get { return m_errorMessage; }
            set
            {
                // Setting the same text again raises no PropertyChanged, so a repeated identical
                // error does not notify the view a second time.
                if (value != m_errorMessage)
                {
                    m_errorMessage = value;
                    RaisePropertyChanged(() => ErrorMessage);
                }
            }
        }

        /// <summary>
        /// The command to dismiss the error dialog.
        /// </summary>
        public DelegateCommand DismissErrorDialogCommand { get; private set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Implementation of <see cref="DismissErrorDialogCommand"/>.
        /// </summary>
        private void DismissErrorDialog()
        {
            // Setting the message to null is how the dialog is dismissed, so a null or empty
            // ErrorMessage is taken to mean that no error is shown.
            ErrorMessage = null;
        }

        #endregion
    }
}
