using System;
using System.Windows;
using Qualefen.SoftwareLicensing.Configuration.Properties;
using Qualefen.SoftwareLicensing.Configuration.Views;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
    /// <summary>
    /// Represents the view model for the <see cref="SubscriptionActivationConfirmationDialog"/>
    /// </summary>
    public class SubscriptionActivationConfirmationViewModel : NotificationObject
    {
        private readonly ILicenseUpdateLogger m_logger;
        private const string s_source = "SubscriptionActivationConfirmationViewModel";

        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriptionActivationConfirmationViewModel"/> class.
        /// </summary>
        /// <param name="logger">To handle log messages</param>
        public SubscriptionActivationConfirmationViewModel(ILicenseUpdateLogger logger)
        {
            // Only the logger is checked for null here; the other members depend on it.
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            Confirm = new ParameterlessCommand(OnConfirm);
            Cancel = new ParameterlessCommand(OnCancel);
            m_logger.LogInformation(s_source, "SubscriptionActivationConfirmationDialog initialized.");
        }

        /// <summary>
        /// Gets a value indicating whether the user confirmed activation
        /// </summary>
        public bool UserConfirmed { get; private set; }

        /// <summary>
        /// Gets the confirm command
        /// </summary>
        public ParameterlessCommand Confirm { get; }

        /// <summary>
        /// Gets the cancel command
        /// </summary>
        public ParameterlessCommand Cancel { get; }

        /// <summary>
        /// Occurs when the dialog should be closed
        /// </summary>
        public event EventHandler<bool> DialogCloseRequested;

        private void OnConfirm()
        {
            m_logger.LogInformation(s_source, "User confirmed subscription activation.");
            // UserConfirmed is set before the close request so that handlers reading it see the
            // final answer.
            UserConfirmed = true;
            RaiseDialogCloseRequested(true);
        }

        private void OnCancel()
        {
            m_logger.LogInformation(s_source, "User cancelled subscription activation.");
            UserConfirmed = false;
            RaiseDialogCloseRequested(false);
        }

        private void RaiseDialogCloseRequested(bool confirmed)
        {
            DialogCloseRequested?.Invoke(this, confirmed);
        }

        /// <summary>
        /// Shows the dialog and waits for user confirmation
        /// </summary>
        /// <returns>True if the user confirmed activation, false otherwise</returns>
        public bool ShowDialog()
        {
            m_logger.LogInformation(s_source, "Showing SubscriptionActivationConfirmationDialog.");
            var dialog = new SubscriptionActivationConfirmationDialog(this);

            // Set the owner to the main window
            if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
            {
                dialog.Owner = Application.Current.MainWindow;
            }

            dialog.ShowDialog();
            m_logger.LogInformation(s_source, $"SubscriptionActivationConfirmationDialog closed with result: {UserConfirmed}");
            // If the window is closed without either command, this returns the last value, which
            // is false unless Confirm ran earlier.
            return UserConfirmed;
        }
    }
}
