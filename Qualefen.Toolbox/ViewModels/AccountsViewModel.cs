/*
 * A view model for signing in and out of two accounts, QualefenLive and YouTube, both taken from
 * an AccountManager resolved out of the Unity container. Each account's UserName seeds its email
 * field. Each action is a DelegateCommand whose can-execute check reads the account's CanLogIn,
 * CanLogOut or Status. The accounts' StatusChanged events and edits to the email and password
 * properties call RaiseCanExecuteChanged, so bound controls ask those checks again. Log-in and
 * log-out run as async void handlers that await the account's async methods, and QualefenLive
 * log-in failures are shown through ErrorMessage.
 */
namespace Qualefen.Toolbox.ViewModels
{
    using System;
    using System.Diagnostics;
    using System.Security;
    using System.Threading;
    using Accounts;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.ViewModel;
    using Microsoft.Practices.Unity;
    using Properties;

    public class AccountsViewModel : NotificationObject
    {
        private string m_qualefenLiveEmailAddress;
        private SecureString m_qualefenLivePassword;
        private string m_youTubeEmailAddress;
        private string m_errorMessage;

        /// <summary>
        /// The order matters here: every command is created before its account's StatusChanged is
        /// subscribed, because the handlers call RaiseCanExecuteChanged on those commands. The
        /// final UpdateYouTubeLoginVisibility call sets the first visibility, since no status event
        /// has fired yet.
        /// </summary>
        public AccountsViewModel(IUnityContainer container)
        {
            var accountManager = container.Resolve<AccountManager>();

            // The cast assumes AccountManager returns a QualefenLiveAccount for this type;
            // anything else throws here.
            QualefenLive = (QualefenLiveAccount)accountManager.GetAccount(AccountType.QualefenLive);
            // This writes the backing field instead of the property on purpose. The setter would
            // call RaiseCanExecuteChanged on LogInQualefenLiveCommand, which is still null at this
            // point.
            m_qualefenLiveEmailAddress = QualefenLive.UserName;

            CreateQualefenLiveAccountCommand = new DelegateCommand(ExecuteCreateQualefenLiveAccountCommand);
            LogInQualefenLiveCommand = new DelegateCommand(ExecuteLogInQualefenLiveCommand, CanExecuteLogInQualefenLiveCommand);
            LogOutQualefenLiveCommand = new DelegateCommand(ExecuteLogOutQualefenLiveCommand, CanExecuteLogOutQualefenLiveCommand);

            QualefenLive.StatusChanged += QualefenLive_StatusChanged;

            YouTube = (YouTubeAccount)accountManager.GetAccount(AccountType.YouTube);
            // The field is set for the same reason as the QualefenLive email: the property setter
            // would touch LogInYouTubeCommand before it exists.
            m_youTubeEmailAddress = YouTube.UserName;

            CreateYouTubeAccountCommand = new DelegateCommand(ExecuteCreateYouTubeAccountCommand);
            LogInYouTubeCommand = new DelegateCommand(ExecuteLogInYouTubeCommand, CanExecuteLogInYouTubeCommand);
            CancelLogInYouTubeCommand = new DelegateCommand(ExecuteCancelLogInYouTubeCommand, CanExecuteCancelLogInYouTubeCommand);
            LogOutYouTubeCommand = new DelegateCommand(ExecuteLogOutYouTubeCommand, CanExecuteLogOutYouTubeCommand);

            YouTube.StatusChanged += YouTube_StatusChanged;

            UpdateYouTubeLoginVisibility();
        }

        public QualefenLiveAccount QualefenLive { get; private set; }

        public YouTubeAccount YouTube { get; private set; }

        public string QualefenLiveEmailAddress
        {
            get
            {
                return m_qualefenLiveEmailAddress;
            }

            set
            {
                // Only a real change raises notifications. Both QualefenLive commands are then
                // re-queried, because the log-in check depends on the email.
                if (m_qualefenLiveEmailAddress != value)
                {
                    m_qualefenLiveEmailAddress = value;
                    RaisePropertyChanged(() => QualefenLiveEmailAddress);
                    LogInQualefenLiveCommand.RaiseCanExecuteChanged();
                    LogOutQualefenLiveCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public SecureString QualefenLivePassword
        {
            get
            {
                return m_qualefenLivePassword;
            }

            set
            {
                // This is a reference comparison. Assigning a new SecureString counts as a change
                // even if its content matches. Changing the current instance in place raises
                // nothing, so the log-in command is not re-queried.
                if (m_qualefenLivePassword != value)
                {
                    m_qualefenLivePassword = value;
                    RaisePropertyChanged(() => QualefenLivePassword);
                    LogInQualefenLiveCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string YouTubeEmailAddress
        {
            get
            {
                return m_youTubeEmailAddress;
            }

            set
            {
                if (m_youTubeEmailAddress != value)
                {
                    m_youTubeEmailAddress = value;
                    RaisePropertyChanged(() => YouTubeEmailAddress);
                    LogInYouTubeCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string ErrorMessage
        {
            get
            {
                return m_errorMessage;
            }

            set
            {
                if (m_errorMessage != value)
                {
                    m_errorMessage = value;
                    RaisePropertyChanged(() => ErrorMessage);
                }
            }
        }

        public DelegateCommand CreateQualefenLiveAccountCommand { get; private set; }
        private void ExecuteCreateQualefenLiveAccountCommand()
        {
            // Process.Start is given the registration URL from application settings, so it opens
            // through the shell's default handler.
            Process.Start(Settings.Default.QualefenLiveRegistrationUrl);
        }

        public DelegateCommand LogInQualefenLiveCommand { get; private set; }
        private async void ExecuteLogInQualefenLiveCommand()
        {
            // The check is repeated because Execute can be called directly, even while the bound
            // control still shows the command as enabled.
            if (CanExecuteLogInQualefenLiveCommand())
            {
                // CancellationToken.None means this log-in has no timeout and cannot be cancelled
                // from here. A non-null result shows its Message. A null result leaves any earlier
                // ErrorMessage unchanged.
                var result = await QualefenLive.LogInAsync(QualefenLiveEmailAddress, QualefenLivePassword, CancellationToken.None);

                if (result != null)
                {
                    ErrorMessage = result.Message;
                }
            }
        }
        private bool CanExecuteLogInQualefenLiveCommand()
        {
            // Example: with CanLogIn true, email "a@b" and an empty password (Length 0), this
            // returns false. The same happens when the password is null.
            return QualefenLive.CanLogIn
                && !string.IsNullOrEmpty(QualefenLiveEmailAddress)
                && QualefenLivePassword != null && QualefenLivePassword.Length > 0;
        }

        public DelegateCommand LogOutQualefenLiveCommand { get; private set; }
        private async void ExecuteLogOutQualefenLiveCommand()
        {
            if (CanExecuteLogOutQualefenLiveCommand())
            {
                await QualefenLive.LogOutAsync();
            }
        }
        private bool CanExecuteLogOutQualefenLiveCommand()
        {
            return QualefenLive.CanLogOut;
        }

        public DelegateCommand CreateYouTubeAccountCommand { get; private set; }
        private void ExecuteCreateYouTubeAccountCommand()
        {
            Process.Start(Settings.Default.YouTubeRegistrationUrl);
        }

        public DelegateCommand LogInYouTubeCommand { get; private set; }
        private async void ExecuteLogInYouTubeCommand()
        {
            if (CanExecuteLogInYouTubeCommand())
            {
                // The source cancels its token on its own once s_logInTimeOut (60 seconds) has
                // passed. The field keeps the source reachable while the await is pending.
                m_youTubeLogInCancellation = new CancellationTokenSource(s_logInTimeOut);
                await YouTube.LogInAsync("QualefenLive", null, m_youTubeLogInCancellation.Token);
                // The source is disposed and cleared only after LogInAsync completes, so a later
                // log-in starts with a fresh 60-second source.
                m_youTubeLogInCancellation.Dispose();
                m_youTubeLogInCancellation = null;
            }
        }
        private bool CanExecuteLogInYouTubeCommand()
        {
            return YouTube.CanLogIn;
        }

        public DelegateCommand CancelLogInYouTubeCommand { get; private set; }
        private void ExecuteCancelLogInYouTubeCommand()
        {
            if (CanExecuteCancelLogInYouTubeCommand())
            {
                // Cancelling goes through the account's own CancelLogIn and not through
                // m_youTubeLogInCancellation. The timeout token is a separate way for the log-in
                // to end.
                YouTube.CancelLogIn();
            }
        }
        private bool CanExecuteCancelLogInYouTubeCommand()
        {
            // The null check lets this run safely even when YouTube has not been assigned.
            return YouTube != null && YouTube.Status == AccountStatus.LoggingIn;
        }

        private bool m_youTubeLogInIsVisible;
        public bool YouTubeLogInIsVisible
        {
            get
            {
                return m_youTubeLogInIsVisible;
            }

            set
            {
                if (value != m_youTubeLogInIsVisible)
                {
                    m_youTubeLogInIsVisible = value;
                    RaisePropertyChanged(() => YouTubeLogInIsVisible);
                }
            }
        }

        private CancellationTokenSource m_youTubeLogInCancellation;
        /// <summary>
        /// One timeout value is shared by every instance and is used for each YouTube log-in
        /// attempt.
        /// </summary>
        private static readonly TimeSpan s_logInTimeOut = TimeSpan.FromSeconds(60);

        public DelegateCommand LogOutYouTubeCommand { get; private set; }
        private async void ExecuteLogOutYouTubeCommand()
        {
            if (CanExecuteLogOutYouTubeCommand())
            {
                await YouTube.LogOutAsync();
            }
        }
        private bool CanExecuteLogOutYouTubeCommand()
        {
            return YouTube.CanLogOut;
        }

        private void QualefenLive_StatusChanged(object sender, EventArgs e)
        {
            LogInQualefenLiveCommand.RaiseCanExecuteChanged();
            LogOutQualefenLiveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Visibility is updated first, then each YouTube command is re-queried against the new
        /// Status.
        /// </summary>
        private void YouTube_StatusChanged(object sender, EventArgs e)
        {
            UpdateYouTubeLoginVisibility();
            LogInYouTubeCommand.RaiseCanExecuteChanged();
            CancelLogInYouTubeCommand.RaiseCanExecuteChanged();
            LogOutYouTubeCommand.RaiseCanExecuteChanged();
        }

        private void UpdateYouTubeLoginVisibility()
        {
            // The log-in form is visible only when the account exists and its Status is neither
            // LoggedIn nor LoggingIn. For example, LoggingIn hides it, and any other status such
            // as LoggedOut shows it. A null YouTube hides it.
            if (YouTube != null && YouTube.Status != AccountStatus.LoggedIn && YouTube.Status != AccountStatus.LoggingIn)
            {
                YouTubeLogInIsVisible = true;
            }
            else
            {
                YouTubeLogInIsVisible = false;
            }
        }
    }
}
