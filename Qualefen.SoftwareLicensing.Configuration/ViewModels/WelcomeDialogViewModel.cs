/*
 * Shows a modal welcome window bound to this object and returns the user's choice once the window
 * closes. Each of the three commands ends in Close, which stores the result and a timestamp
 * through the preferences service and then raises DialogCloseRequested; the view handles that
 * event by closing itself. Sign-in runs asynchronously, and while it runs SetBusy disables all
 * three commands. A failed sign-in or sign-up sets DialogResult to Error but leaves the window
 * open, and a cancelled sign-in leaves the result unchanged.
 */
using System;
using System.Windows;
using Qualefen.SoftwareLicensing.Authentication;
using Qualefen.SoftwareLicensing.Configuration.Services;
using Qualefen.SoftwareLicensing.Configuration.Views;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.SoftwareLicensing.WelcomeDialog;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
    /// <summary>
    /// The welcome dialog offered to a user who is not signed in: sign in, sign up, or be
    /// reminded later. The answer is remembered so the dialog is not shown again too soon.
    /// </summary>
    internal class WelcomeDialogViewModel : NotificationObject
    {
        private const string s_source = nameof(WelcomeDialogViewModel);

        private readonly AuthenticationStateManager m_authenticationStateManager;
        private readonly ILicenseUpdateLogger m_logger;
        private readonly IMessageBoxWrapper m_dialogService;
        private readonly IBrowserLauncher m_externalLinksService;
        private readonly IWelcomeDialogPreferencesService m_preferencesService;
        /// <summary>
        /// Backs IsBusy; it is assigned only in SetBusy, so it always matches the commands'
        /// disabled state.
        /// </summary>
        private bool m_isBusy;

        public WelcomeDialogViewModel(
            AuthenticationStateManager authenticationStateManager,
            ILicenseUpdateLogger logger,
            IMessageBoxWrapper dialogService = null,
            IBrowserLauncher externalLinksService = null,
            IWelcomeDialogPreferencesService preferencesService = null)
        {
            m_authenticationStateManager = authenticationStateManager ?? throw new ArgumentNullException(nameof(authenticationStateManager));
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // Optional services fall back to default implementations when null, so callers need
            // only pass the state manager and logger.
            m_dialogService = dialogService ?? new MessageBoxWrapper();
            m_externalLinksService = externalLinksService ?? new BrowserLauncher();
            m_preferencesService = preferencesService ?? new WelcomeDialogPreferencesService(logger);

            SignIn = new ParameterlessCommand(OnSignIn);
            SignUp = new ParameterlessCommand(OnSignUp);
            RemindMeLater = new ParameterlessCommand(OnRemindMeLater);
        }

        /// <summary>
        /// If no command ever reaches Close or an error path, ShowWelcomeDialog returns None.
        /// </summary>
        public WelcomeDialogResult DialogResult { get; private set; } = WelcomeDialogResult.None;

        public ParameterlessCommand SignIn { get; }

        public ParameterlessCommand SignUp { get; }

        public ParameterlessCommand RemindMeLater { get; }

        public event EventHandler<WelcomeDialogResult> DialogCloseRequested;

        public WelcomeDialogResult ShowWelcomeDialog()
        {
            m_logger.LogInformation(s_source, "Showing Welcome Dialog.");

            var dialog = new WelcomeDialogView(this);
            // An owner is set only when a main window exists and is visible; otherwise the dialog
            // opens with no owner.
            if (Application.Current.MainWindow?.IsVisible == true)
            {
                dialog.Owner = Application.Current.MainWindow;
            }
            // ShowDialog blocks until the view closes in response to DialogCloseRequested, so
            // DialogResult holds the final choice when it is returned below.
            dialog.ShowDialog();

            return DialogResult;
        }

        /// <summary>
        /// async void fits the parameterless command, so errors are handled here rather than by the
        /// caller.
        /// </summary>
        private async void OnSignIn()
        {
            SetBusy(true);
            try
            {
                await m_authenticationStateManager.SignInAsync();
                // Close runs only after a successful sign-in; on cancel or error the window stays
                // open for another choice.
                Close(WelcomeDialogResult.SignIn);
            }
            catch (AuthenticationCancelledException)
            {
                m_logger.LogInformation(s_source, "Sign-in canceled from Welcome Dialog.");
            }
            catch (Exception ex)
            {
                m_logger.LogError(s_source, $"Sign-in from Welcome Dialog failed: {ex.Message}");
                // An error keeps the window open and shows the exception text, so the user can
                // retry or choose something else.
                DialogResult = WelcomeDialogResult.Error;
                m_dialogService.Show(ex.Message, "Sign In", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Re-enables the commands after success, cancellation or failure alike.
                SetBusy(false);
            }
        }

        /// <summary>
        /// If the browser launch throws, Close is skipped: nothing is saved and the window stays
        /// open with Error, and no message box is shown.
        /// </summary>
        private void OnSignUp()
        {
            try
            {
                m_externalLinksService.Launch(m_authenticationStateManager.CustomerPortalUrl);
                Close(WelcomeDialogResult.SignUp);
            }
            catch (Exception ex)
            {
                m_logger.LogError(s_source, $"Error opening the sign-up page: {ex.Message}");
                DialogResult = WelcomeDialogResult.Error;
            }
        }

        private void OnRemindMeLater()
        {
            Close(WelcomeDialogResult.RemindMeLater);
        }

        private void Close(WelcomeDialogResult result)
        {
            DialogResult = result;
            try
            {
                var preferences = m_preferencesService.LoadPreferences();
                preferences.HasSeenDialog = true;
                preferences.LastAction = result;
                preferences.LastActionTimestamp = DateTime.UtcNow;
                // Only reminders count as dismissals; for example, a stored count of 2 becomes 3,
                // while sign-in and sign-up leave it unchanged.
                if (result == WelcomeDialogResult.RemindMeLater)
                {
                    preferences.DismissalCount++;
                }
                m_preferencesService.SavePreferences(preferences);
            }
            catch (Exception ex)
            {
                // A failed save is only logged, so the close event below still fires.
                m_logger.LogWarning(s_source, $"Failed to persist user choice: {ex.Message}");
            }
            DialogCloseRequested?.Invoke(this, result);
        }

        private void SetBusy(bool isBusy)
        {
            m_isBusy = isBusy;
            SignIn.IsExecuteDisabled = isBusy;
            SignUp.IsExecuteDisabled = isBusy;
            RemindMeLater.IsExecuteDisabled = isBusy;
            // Raises the change after the commands are updated, so bindings see a consistent
            // state.
            OnPropertyChanged("IsBusy");
        }

        public bool IsBusy => m_isBusy;
    }
}
