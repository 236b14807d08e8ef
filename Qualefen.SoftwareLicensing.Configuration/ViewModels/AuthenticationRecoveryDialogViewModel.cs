using System;
using Qualefen.SoftwareLicensing.Authentication;
using Qualefen.SoftwareLicensing.Configuration.Models;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.SoftwareLicensing.WelcomeDialog;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
	/// <summary>
	/// ViewModel for the AuthenticationRecoveryDialog - handles user authentication fallback UI and interactions.
	/// </summary>
	public class AuthenticationRecoveryDialogViewModel : NotificationObject
	{
		#region Fields

		private readonly AuthenticationStateManager m_authenticationStateManager;
		private readonly ILicenseUpdateLogger m_logger;
		private readonly IWelcomeDialogPreferencesService m_preferencesService;

		private string m_failureReason;
		private bool m_isBusy;
		private bool m_isDialogShown;

		private const string s_source = nameof(AuthenticationRecoveryDialogViewModel);

		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="AuthenticationRecoveryDialogViewModel"/> class.
		/// </summary>
		/// <param name="authenticationStateManager">The authentication state manager.</param>
		/// <param name="logger">The logger.</param>
		/// <param name="failureReason">Optional failure reason from background authentication.</param>
		/// <param name="preferencesService">The preferences service.</param>
		public AuthenticationRecoveryDialogViewModel(
			AuthenticationStateManager authenticationStateManager,
			ILicenseUpdateLogger logger,
			string failureReason,
			IWelcomeDialogPreferencesService preferencesService = null)
		{
			// Logger and state manager are required, while a missing failure reason gets a default
			// message and a missing preferences service gets a default instance.
			m_authenticationStateManager = authenticationStateManager ?? throw new ArgumentNullException(nameof(authenticationStateManager));
			m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			FailureReason = failureReason ?? "An unexpected error occurred during automatic sign-in.";
			m_preferencesService = preferencesService ?? new WelcomeDialogPreferencesService(logger);

			// None stays the result if the dialog is closed without either command completing.
			DialogResult = AuthenticationRecoveryDialogResult.None;

			SignInNow = new ParameterlessCommand(OnSignInNow);
			RemindMeLater = new ParameterlessCommand(OnRemindMeLater);

			m_logger.LogInformation(s_source, "AuthenticationRecoveryDialog initialized.");
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the dialog result.
		/// </summary>
		public AuthenticationRecoveryDialogResult DialogResult { get; private set; }

		/// <summary>
		/// Gets the failure reason displayed to the user.
		/// </summary>
		public string FailureReason
		{
			get => m_failureReason;
			private set
			{
				if (m_failureReason != value)
				{
					m_failureReason = value;
					OnPropertyChanged(nameof(FailureReason));
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the view model is busy performing an operation.
		/// </summary>
		public bool IsBusy
		{
			get => m_isBusy;
			private set
			{
				if (m_isBusy != value)
				{
					m_isBusy = value;
					OnPropertyChanged(nameof(IsBusy));
					// Commands are disabled while busy so a second sign-in or a dismissal cannot
					// start while an awaited sign-in is still running.
					UpdateCommands();
				}
			}
		}

		#endregion

		#region Commands

		/// <summary>
		/// Gets the command to initiate user-triggered sign-in.
		/// </summary>
		public ParameterlessCommand SignInNow { get; }

		/// <summary>
		/// Gets the command for "Remind Me Later".
		/// </summary>
		public ParameterlessCommand RemindMeLater { get; }

		#endregion

		#region Events

		/// <summary>
		/// Event raised when the dialog should be closed with a specific result.
		/// </summary>
		public event EventHandler<AuthenticationRecoveryDialogResult> DialogCloseRequested;

		#endregion

		#region Private Methods

		/// <summary>
		/// This is async void because it is a command handler; every exception is caught inside so
		/// none escapes to the dispatcher.
		/// </summary>
		private async void OnSignInNow()
		{
			IsBusy = true;
			bool success = false;
			Microsoft.Identity.Client.AuthenticationResult result = null;
			string errorMessage = string.Empty;

			m_logger.LogInformation(s_source, "User initiated sign-in from AuthenticationRecoveryDialog.");

			try
			{
				// Perform user-triggered sign-in with UI support
				result = await m_authenticationStateManager.SignInAsync();
				// Reaching this line only means no exception was thrown; a null result is checked
				// again below.
				success = true;
			}
			catch (AuthenticationCancelledException)
			{
				// A cancellation records no error and leaves the dialog open for another attempt.
				m_logger.LogInformation(s_source, "User canceled sign-in from AuthenticationRecoveryDialog.");
				return;
			}
			catch (Microsoft.Identity.Client.MsalException msalEx)
			{
				errorMessage = $"Authentication failed: {msalEx.Message}\n\n" +
							   "Please try again or contact support if the problem persists.";
			}
			catch (Exception ex)
			{
				errorMessage = $"An unexpected error occurred during sign-in: {ex.Message}\n\n" +
							   "Please try again or contact support if the problem persists.";
			}
			finally
			{
				// Cleared in finally so the commands are re-enabled whichever way sign-in ended.
				IsBusy = false;
			}

			UpdateCommands();

			if (success)
			{
				// A successful call that returns null neither closes the dialog nor records an
				// error, so the dialog stays open.
				if (result != null)
				{
					m_logger.LogInformation(s_source, 
						"Sign-in from AuthenticationRecoveryDialog successful.");
					DialogResult = AuthenticationRecoveryDialogResult.SignInNow;
					PersistUserChoice(AuthenticationRecoveryDialogResult.SignInNow);
					RaiseDialogCloseRequested(AuthenticationRecoveryDialogResult.SignInNow);
				}
			}
			else
			{
				m_logger.LogError(s_source, errorMessage);
				FailureReason = errorMessage;
				DialogResult = AuthenticationRecoveryDialogResult.Error;
				// When no dialog is open, the same instance opens a new modal dialog showing the
				// updated FailureReason, and its result is not used here.
				if (!m_isDialogShown)
				{
					ShowAuthenticationRecoveryDialog();
				}
			}
		}

		private void OnRemindMeLater()
		{
			try
			{
				m_logger.LogInformation(s_source, 
					"User chose 'Remind Me Later' from AuthenticationRecoveryDialog.");
				DialogResult = AuthenticationRecoveryDialogResult.RemindMeLater;
				PersistUserChoice(AuthenticationRecoveryDialogResult.RemindMeLater);
				RaiseDialogCloseRequested(AuthenticationRecoveryDialogResult.RemindMeLater);
			}
			catch (Exception ex)
			{
				m_logger.LogError(s_source, 
					$"Error handling 'Remind Me Later' from AuthenticationRecoveryDialog: {ex.Message}");
				// Still close dialog with reminder choice
				RaiseDialogCloseRequested(AuthenticationRecoveryDialogResult.RemindMeLater);
			}
		}

		private void PersistUserChoice(AuthenticationRecoveryDialogResult result)
		{
			try
			{
				var prefs = m_preferencesService.LoadPreferences();
				prefs.HasSeenDialog = true;
				prefs.LastActionTimestamp = DateTime.UtcNow;

				if (result == AuthenticationRecoveryDialogResult.RemindMeLater)
				{
					// Only a dismissal increments DismissalCount; a successful sign-in just marks
					// the dialog as seen and updates the timestamp.
					prefs.DismissalCount++;
				}

				m_preferencesService.SavePreferences(prefs);
				m_logger.LogInformation(s_source, $"User choice persisted securely: {result}");
			}
			catch (Exception ex)
			{
				// Log but don't fail the operation
				m_logger.LogWarning(s_source, $"Failed to persist user choice: {ex.Message}");
			}
		}

		private void UpdateCommands()
		{
			SignInNow.IsExecuteDisabled = m_isBusy;
			RemindMeLater.IsExecuteDisabled = m_isBusy;
		}

		private void RaiseDialogCloseRequested(AuthenticationRecoveryDialogResult result)
		{
			DialogCloseRequested?.Invoke(this, result);
		}

		/// <summary>
		/// Shows the AuthenticationRecoveryDialog and waits for user response.
		/// </summary>
		internal AuthenticationRecoveryDialogResult ShowAuthenticationRecoveryDialog()
		{
			m_logger.LogInformation(s_source, "Showing AuthenticationRecoveryDialog.");

			// The view is disposed after the modal loop ends, and DialogResult is read only after
			// the dialog has closed.
			using (var dialogView = new Views.AuthenticationRecoveryDialogView(this))
			{
				// The main window becomes the owner only when it is visible, because a hidden
				// owner would leave the modal dialog without a visible parent.
				if (System.Windows.Application.Current.MainWindow?.IsVisible ?? false)
				{
					dialogView.Owner = System.Windows.Application.Current.MainWindow;
				}

				// Show as modal dialog
				m_isDialogShown = true;
				try
				{
					dialogView.ShowDialog();
				}
				finally
				{
					m_isDialogShown = false;
				}
			}

			m_logger.LogInformation(s_source, $"AuthenticationRecoveryDialog closed with result: {DialogResult}");
			return DialogResult;
		}
		#endregion
	}
}
