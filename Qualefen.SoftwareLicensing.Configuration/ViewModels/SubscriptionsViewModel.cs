/*
 * Shows the signed-in user's subscriptions and lets them be activated or deactivated on this
 * computer. After construction, the four parameterless commands are disabled. Initialize supplies
 * the services, subscribes to authentication and monitoring events, and enables the commands the
 * state allows. A change to Authenticated loads the subscriptions through RefreshAsync, runs
 * migration processing for each subscription and then starts monitoring; a change to
 * Unauthenticated stops monitoring and clears the list. RefreshAsync merges the service's
 * subscription list with the installed protection keys, and IsBusy both blocks overlapping
 * refreshes and drives the command states.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Qualefen.SoftwareLicensing.Authentication;
using Qualefen.SoftwareLicensing.Configuration.Interfaces;
using Qualefen.SoftwareLicensing.Configuration.Models;
using Qualefen.SoftwareLicensing.Configuration.Services;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
    /// <summary>
    /// The cloud subscriptions of the signed-in user and whether each is activated on this
    /// computer. Nothing works until <see cref="Initialize"/> hands over the services.
    /// </summary>
    internal class SubscriptionsViewModel : NotificationObject, IDisposable
    {
        private const string s_source = nameof(SubscriptionsViewModel);

        private readonly ILicenseUpdateLogger m_logger;
        private readonly IBrowserLauncher m_browserLauncher;
        private SubscriptionServiceHelper m_subscriptionServiceHelper;
        private AuthenticationStateManager m_authenticationStateManager;
        private ProtectionKeyMatchingService m_protectionKeyMatchingService;
        private ISubscriptionMonitoringService m_monitoringService;
        private bool m_isBusy;
        private string m_errorMessage;
        private string m_statusMessage;
        private bool m_hasBillingIssues;

        public SubscriptionsViewModel(ILicenseUpdateLogger logger, IBrowserLauncher browserLauncher)
        {
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // A null browser launcher falls back to BrowserLauncher, while a null logger is
            // rejected.
            m_browserLauncher = browserLauncher ?? new BrowserLauncher();

            // These four commands start disabled and are enabled only by UpdateCommands, once
            // Initialize and the authentication state allow. Activate and Deactivate are not gated
            // by a flag: they can run whenever their parameter is a SubscriptionViewModel.
            SignIn = new ParameterlessCommand(OnSignIn) { IsExecuteDisabled = true };
            SignOut = new ParameterlessCommand(OnSignOut) { IsExecuteDisabled = true };
            // The lambda awaits RefreshAsync so the command's void action still runs the refresh.
            // RefreshAsync itself returns at once when no one is signed in or a refresh is already
            // busy.
            Refresh = new ParameterlessCommand(async () => await RefreshAsync()) { IsExecuteDisabled = true };
            ManageSubscriptions = new ParameterlessCommand(OnManageSubscriptions) { IsExecuteDisabled = true };
            Activate = new ParameterCommand<SubscriptionViewModel>(OnActivate);
            Deactivate = new ParameterCommand<SubscriptionViewModel>(OnDeactivate);
        }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// This is false before Initialize, because the manager is null and the null-conditional
        /// result does not equal true.
        /// </summary>
        public bool IsAuthenticated => m_authenticationStateManager?.IsAuthenticated == true;

        public string UserName => m_authenticationStateManager?.CurrentAccount?.Username;

        public ObservableCollection<SubscriptionViewModel> Subscriptions { get; } = new ObservableCollection<SubscriptionViewModel>();

        public ParameterlessCommand SignIn { get; }

        public ParameterlessCommand SignOut { get; }

        public ParameterlessCommand Refresh { get; }

        public ParameterlessCommand ManageSubscriptions { get; }

        public ParameterCommand<SubscriptionViewModel> Activate { get; }

        public ParameterCommand<SubscriptionViewModel> Deactivate { get; }

        public bool IsBusy
        {
            get { return m_isBusy; }
            // Each IsBusy change re-evaluates the commands, so while work runs, sign-in, sign-out,
            // refresh and manage are disabled.
            private set { m_isBusy = value; OnPropertyChanged(nameof(IsBusy)); UpdateCommands(); }
        }

        public string ErrorMessage
        {
            get { return m_errorMessage; }
            private set { m_errorMessage = value; OnPropertyChanged(nameof(ErrorMessage)); }
        }

        public string StatusMessage
        {
            get { return m_statusMessage; }
            private set { m_statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); }
        }

        public bool HasBillingIssues
        {
            get { return m_hasBillingIssues; }
            private set { m_hasBillingIssues = value; OnPropertyChanged(nameof(HasBillingIssues)); }
        }

        public void Initialize(
            SubscriptionServiceHelper subscriptionServiceHelper,
            AuthenticationStateManager authenticationStateManager,
            ProtectionKeyMatchingService protectionKeyMatchingService,
            ISubscriptionMonitoringService monitoringService)
        {
            m_subscriptionServiceHelper = subscriptionServiceHelper ?? throw new ArgumentNullException(nameof(subscriptionServiceHelper));
            m_authenticationStateManager = authenticationStateManager ?? throw new ArgumentNullException(nameof(authenticationStateManager));
            m_protectionKeyMatchingService = protectionKeyMatchingService ?? throw new ArgumentNullException(nameof(protectionKeyMatchingService));
            m_monitoringService = monitoringService ?? throw new ArgumentNullException(nameof(monitoringService));

            // Handlers are attached only after every argument check has passed. Dispose detaches
            // them only when IsInitialized is true, so a call that throws on a null argument
            // leaves nothing to detach.
            m_authenticationStateManager.StateChanged += AuthenticationStateManager_StateChanged;
            m_monitoringService.SubscriptionStatusChanged += MonitoringService_SubscriptionStatusChanged;

            IsInitialized = true;
            UpdateCommands();
        }

        /// <summary>
        /// Restores the session of a user who signed in before; the subscriptions then load through
        /// the state change.
        /// </summary>
        public async Task RestoreAuthenticationSessionAsync()
        {
            // Before Initialize this does nothing. When a session is restored, the resulting
            // StateChanged event drives the refresh.
            if (IsInitialized)
            {
                await m_authenticationStateManager.TryRestoreSessionAsync();
            }
        }

        public void Dispose()
        {
            if (IsInitialized)
            {
                m_authenticationStateManager.StateChanged -= AuthenticationStateManager_StateChanged;
                m_monitoringService.SubscriptionStatusChanged -= MonitoringService_SubscriptionStatusChanged;
                // The monitoring service is disposed here, so after Initialize this view model
                // owns it.
                m_monitoringService.Dispose();
            }
        }

        /// <summary>
        /// Runs on each authentication state change. The property notifications come first, so
        /// bindings and command states reflect the new state before any loading starts.
        /// </summary>
        private async void AuthenticationStateManager_StateChanged(object sender, AuthenticationStateChangedEventArgs e)
        {
            OnPropertyChanged(nameof(IsAuthenticated));
            OnPropertyChanged(nameof(UserName));
            UpdateCommands();

            if (e.NewState == AuthenticationState.Authenticated)
            {
                await RefreshAsync();
                // ToList takes a snapshot, so the awaits below run over a fixed list even if a
                // refresh replaces Subscriptions in the meantime. The migration calls run one
                // after another, and monitoring starts only after all of them.
                foreach (var subscription in Subscriptions.ToList())
                {
                    await m_subscriptionServiceHelper.ProcessMigrationLoginAsync(subscription.Subscription.Id);
                }
                m_monitoringService.Start();
            }
            else if (e.NewState == AuthenticationState.Unauthenticated)
            {
                // Signing out stops polling, drops the helper's cache and the list, and clears the
                // billing flag. As a result, the previous user's subscriptions and billing state
                // are no longer shown.
                m_monitoringService.Stop();
                m_subscriptionServiceHelper.ClearCache();
                Subscriptions.Clear();
                HasBillingIssues = false;
            }
        }

        private async void MonitoringService_SubscriptionStatusChanged(object sender, SubscriptionStatusChangedEventArgs e)
        {
            // A status change reported by monitoring triggers a refresh. A change that arrives
            // while IsBusy is true is dropped by the guard in RefreshAsync.
            await RefreshAsync();
        }

        private async void OnSignIn()
        {
            // The old error is cleared before each attempt. A user cancellation is only logged,
            // while the message of any other failure is shown.
            ErrorMessage = null;
            try
            {
                await m_authenticationStateManager.SignInAsync();
            }
            catch (AuthenticationCancelledException)
            {
                m_logger.LogInformation(s_source, "Sign-in canceled.");
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }

        private async void OnSignOut()
        {
            try
            {
                await m_authenticationStateManager.SignOutAsync();
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Loads the subscriptions and marks those activated on this computer. When the service no
        /// longer accepts the sign-in, the user is offered to sign in again.
        /// </summary>
        private async Task RefreshAsync()
        {
            // This guard keeps refreshes from overlapping. It also means a caller must reset
            // IsBusy before calling, as OnActivate and OnDeactivate do after their finally blocks.
            if (!IsAuthenticated || IsBusy)
            {
                return;
            }

            IsBusy = true;
            ErrorMessage = null;
            try
            {
                var result = await m_subscriptionServiceHelper.GetUserSubscriptionsAsync();

                if (result.IsSuccess)
                {
                    // A successful result whose Data or Subscriptions is null is treated as an
                    // empty list.
                    var subscriptions = result.Data?.Subscriptions ?? new System.Collections.Generic.List<Qualefen.Subscriptions.Service.Client.SubscriptionDetailsItem>();
                    var installed = m_protectionKeyMatchingService.GetInstalledLicenses();

                    // The list is cleared only after the installed licences have been read, and is
                    // then rebuilt from the matching result.
                    Subscriptions.Clear();
                    foreach (SubscriptionDeviceInfo device in m_protectionKeyMatchingService.MatchSubscriptions(subscriptions, installed))
                    {
                        var viewModel = new SubscriptionViewModel(device.Subscription);
                        // There are three outcomes. A licence installed here marks the
                        // subscription active, with the fingerprint flag taken from its container.
                        // Otherwise, any licence with a protection key marks it active on another
                        // computer. With neither, the view model keeps its default status.
                        // Example: licences with keys K1 and K2, with only K2 installed, give
                        // active here on K2.
                        if (device.IsActiveOnCurrentDevice)
                        {
                            viewModel.SetDeviceActivationStatus(true, device.ActiveLicense.ProtectionKeyId, device.ActiveLicense,
                                fingerprintChanged: device.InstalledLicenseInfo.MachineFingerprintChanged);
                        }
                        else if (device.Subscription.Licenses?.Any(license => !string.IsNullOrEmpty(license.ProtectionKeyId)) == true)
                        {
                            viewModel.SetDeviceActivationStatus(false, null, null, isActiveElsewhere: true);
                        }
                        Subscriptions.Add(viewModel);
                    }

                    // A failed billing check reads as no billing issues; it neither replaces the
                    // list nor shows an error.
                    var billing = await m_subscriptionServiceHelper.CheckForBillingIssuesAsync();
                    HasBillingIssues = billing.IsSuccess && billing.Data;
                }
                else if (result.ErrorType == ServiceErrorType.Authentication)
                {
                    // An authentication failure opens the recovery dialog instead of setting
                    // ErrorMessage, while other failures show their message.
                    new AuthenticationRecoveryDialogViewModel(m_authenticationStateManager, m_logger, result.ErrorMessage).ShowAuthenticationRecoveryDialog();
                }
                else
                {
                    ErrorMessage = result.ErrorMessage;
                }
            }
            finally
            {
                // IsBusy is reset in finally, so an exception from a service call still re-enables
                // the commands; the exception then propagates to the awaiting caller.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Activates a subscription's licence here, then records the new protection key with the
        /// subscription service.
        /// </summary>
        private async void OnActivate(SubscriptionViewModel subscription)
        {
            if (subscription == null) return;

            IsBusy = true;
            ErrorMessage = null;
            try
            {
                // Container ids are recorded before activation so the new protection key can be
                // found afterwards as the set difference. Example: ids [A] before and [A, B] after
                // give B.
                var keysBefore = m_protectionKeyMatchingService.GetInstalledLicenses().Select(info => info.ContainerId).ToList();
                // The progress and error callbacks write straight into StatusMessage and
                // ErrorMessage while the activation runs.
                var result = await m_subscriptionServiceHelper.ActivateSubscriptionLicenseAsync(subscription, message => StatusMessage = message, error => ErrorMessage = error);

                if (!result.IsSuccess)
                {
                    ErrorMessage = result.ErrorMessage;
                }
                else if (result.Data != null)
                {
                    // Only the first licence of the subscription is updated. The update happens
                    // only when that licence has an EntitlementId and at least one new container
                    // appeared; when several appeared, the first one is used.
                    var license = subscription.Subscription.Licenses?.FirstOrDefault();
                    var newKey = m_protectionKeyMatchingService.GetInstalledLicenses().Select(info => info.ContainerId).Except(keysBefore).FirstOrDefault();
                    if (license?.EntitlementId != null && newKey != null)
                    {
                        await m_subscriptionServiceHelper.UpdateLicenseProtectionKeyIdAsync(subscription.Subscription.Id, license.EntitlementId.Value, newKey);
                    }
                }
            }
            finally
            {
                // IsBusy is reset before the refresh because RefreshAsync returns at once while
                // busy. An exception skips the refresh.
                IsBusy = false;
            }
            await RefreshAsync();
        }

        private async void OnDeactivate(SubscriptionViewModel subscription)
        {
            if (subscription == null) return;

            IsBusy = true;
            try
            {
                var result = await m_subscriptionServiceHelper.DeactivateLicenseFromCurrentMachineAsync(subscription);
                // Unlike OnActivate, ErrorMessage is not cleared first. Here it is overwritten
                // with null on success or with the failure message.
                ErrorMessage = result.IsSuccess ? null : result.ErrorMessage;
            }
            finally
            {
                IsBusy = false;
            }
            await RefreshAsync();
        }

        private async void OnManageSubscriptions()
        {
            // The portal address from the authentication manager goes to the helper, and the
            // address it returns is opened in the browser. On failure, only ErrorMessage is set.
            var result = await m_subscriptionServiceHelper.GetSubscriptionManagementUrl(m_authenticationStateManager.CustomerPortalUrl);
            if (result.IsSuccess)
            {
                m_browserLauncher.Launch(result.Data);
            }
            else
            {
                ErrorMessage = result.ErrorMessage;
            }
        }

        private void UpdateCommands()
        {
            // Sign-in needs initialization and no current session, while the other three commands
            // need a session. All four are disabled while busy.
            SignIn.IsExecuteDisabled = !IsInitialized || IsAuthenticated || m_isBusy;
            SignOut.IsExecuteDisabled = !IsAuthenticated || m_isBusy;
            Refresh.IsExecuteDisabled = !IsAuthenticated || m_isBusy;
            ManageSubscriptions.IsExecuteDisabled = !IsAuthenticated || m_isBusy;
        }
    }
}
