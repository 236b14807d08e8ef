/*
 * Backs the main licensing configuration window. It builds the child view models for
 * subscriptions, settings and network servers, wires their events, and exposes commands that open
 * modal license dialogs and then refresh the license list. The constructor does the synchronous
 * setup and reads the local Sentinel license service's settings through its Admin API.
 * InitializeAsync must then be awaited: it builds the authentication and subscription services,
 * hands them to SubscriptionsViewModel and SettingsViewModel, restores a session and may show the
 * welcome dialog. Selection flows from the servers collection view to SelectedLicense and then
 * SelectedProduct, and each change recomputes which license commands are enabled.
 */
using Qualefen.SoftwareLicensing.Authentication;
using Qualefen.SoftwareLicensing.Configuration.Properties;
using Qualefen.SoftwareLicensing.Configuration.Services;
using Qualefen.SoftwareLicensing.Configuration.Views;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.SoftwareLicensing.SubscriptionService;
using Qualefen.SoftwareLicensing.WelcomeDialog;
using SafeNet.Sentinel;
using DordaVio;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Data;
using System.Xml.Linq;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
	/// <summary>
	/// Creates and owns the authentication state manager and the HTTP client factory, so Dispose
	/// must be called when the window is finished with it.
	/// </summary>
	internal class RootViewModel : NotificationObject, IDisposable
	{
		/// <summary>
		/// Default view over NetworkServersViewModel.Servers; its CurrentItem is the server whose
		/// licenses drive SelectedLicense and command enabling.
		/// </summary>
		private readonly ICollectionView m_serversView;
		private readonly ILicenseUpdateLogger m_logger;
		private readonly IWelcomeDialogPreferencesService m_welcomeDialogPreferencesService;
		private IHttpClientFactory m_httpClientFactory;
		private AuthenticationStateManager m_authenticationStateManager;
		private SubscriptionServiceHelper m_subscriptionServiceHelper;
		private C2VUploadService m_subscriptionApiService;
		private Product m_selectedProduct;
		private LicenseContainer m_selectedLicense;
		/// <summary>
		/// Set by CheckServiceConfiguration to whether detach was already on or could be switched
		/// on by the write attempt.
		/// </summary>
		private bool m_serviceSupportsDetach;
		private string m_serviceConfigError;
		/// <summary>
		/// Three states: true or false from the service's accesstoremote setting, or null when it
		/// could not be read. Null keeps the remote-enable command disabled and leaves any existing
		/// ServiceConfigError untouched.
		/// </summary>
		private bool? m_serviceSupportsAcccessToRemote;
		private readonly string m_versionInfo;
		/// <summary>
		/// User-facing message set when InitializeAsync fails; null until then.
		/// </summary>
		private string m_authenticationError;

		private const string s_source = "RootViewModel";
		/// <summary>
		/// Admin API write that turns detaching on and persists it; sent only when the query finds
		/// the setting off.
		/// </summary>
		private const string s_enableDetachAction = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><config>\t<enabledetach>1</enabledetach>\t<writeconfig /></config>";
		/// <summary>
		/// Written by the remote-enable command to allow the service access to remote servers and
		/// persist that setting.
		/// </summary>
		private const string s_enableServiceAccessToRemote = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><config>\t<accesstoremote>1</accesstoremote>\t<writeconfig /></config>";
		private const string s_globalHaspScope = "<? xml version = \"1.0\" encoding = \"UTF-8\" ?>< haspscope />";
		/// <summary>
		/// Asks for the two settings that CheckServiceConfiguration looks for in the reply.
		/// </summary>
		private const string s_serviceConfigQuery = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><admin>\t<config>\t\t<element name=\"accesstoremote\" />\t\t<element name=\"enabledetach\" />\t</config></admin>";
		/// <summary>
		/// Both Admin API paths talk only to the service on the local machine.
		/// </summary>
		private const string s_localhostIp = "127.0.0.1";
		/// <summary>
		/// Subkey under the current-user hive (s_rootKey) holding the subscription monitoring
		/// overrides read in InitializeAsync.
		/// </summary>
		private const string s_softwareLicensingSettingsKey = @"SOFTWARE\Qualefen Electronics Ltd\Software Licensing\Settings";
		private const string s_subscriptionMonitoringPollingIntervalRegistryName = "SubscriptionMonitoringPollingInterval";
		private const string s_subscriptionMonitoringMinimumPollingIntervalRegistryName = "SubscriptionMonitoringMinimumPollingInterval";
		private const string s_subscriptionMonitoringAutoStartRegistryName = "SubscriptionMonitoringAutoStart";

		private static readonly Microsoft.Win32.RegistryKey s_rootKey = Microsoft.Win32.Registry.CurrentUser;

		/// <summary>
		/// Runs synchronously and calls the local service through the Admin API, so construction
		/// waits for those calls to return.
		/// </summary>
		public RootViewModel()
		{
			// Initialize services
			m_logger = new LogWrapper();
			m_welcomeDialogPreferencesService = new WelcomeDialogPreferencesService(m_logger);
			m_httpClientFactory = new HttpClientFactory(m_logger);

			// Create ViewModels
			SubscriptionsViewModel = new SubscriptionsViewModel(m_logger, null);
			SettingsViewModel = new SettingsViewModel(m_logger);
			NetworkServersViewModel = new NetworkServersViewModel(m_logger);

			// Set up conditional updates
			m_serversView = CollectionViewSource.GetDefaultView(NetworkServersViewModel.Servers);
			// GetDefaultView returns the same view for the same collection, so any change of its
			// current item raises CurrentChanged and reselects the license.
			m_serversView.CurrentChanged += m_serversView_CurrentChanged;
			// Toggling network licensing re-evaluates whether the remote-access warning and its
			// command apply.
			NetworkServers.NetworkLicensingEnabledChanged += NetworkServers_NetworkLicensingEnabledChanged;

			// Get version info
			VersionInfoHelper.GetAppVersionInfo(out _, out _, out m_versionInfo, out _);

			// Add and import need no selection. The license-specific commands below start disabled
			// until a selection lets UpdateCommands enable them.
			AddLicense = new ParameterlessCommand(OnAddLicense);
			ImportLicense = new ParameterlessCommand(OnImportLicense);
			TransferLicense = new ParameterlessCommand(OnTransferLicense) { IsExecuteDisabled = true };
			LoanProduct = new ParameterlessCommand(OnLoanProduct) { IsExecuteDisabled = true };
			CancelLoan = new ParameterlessCommand(OnCancelLoan) { IsExecuteDisabled = true };
			SurrenderLicense = new ParameterlessCommand(OnSurrenderLicense) { IsExecuteDisabled = true };
			// Takes the product as a command parameter, so it does not depend on the current
			// selection and stays executable.
			ViewProductSeatInfo = new ParameterCommand<Product>(OnViewProductSeatInfo) { CanAlwaysExecute = true };
			EnableRemoteServersInService = new ParameterlessCommand(OnEnableRemoteServersInService);

			// Reads the service settings now, so the remote-access warning and command state are
			// set before the window first binds.
			CheckServiceConfiguration();

			// Ensure TLS 1.2 requests.
			System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
		}

		/// <summary>
		/// Builds the authentication-dependent services in dependency order: the client factory
		/// feeds the configuration, the state manager needs the configuration, and the helper and
		/// monitor need both. Any exception stops setup where it occurred and becomes
		/// AuthenticationError instead of propagating, so later fields may still be null.
		/// </summary>
		public async System.Threading.Tasks.Task InitializeAsync()
		{
			try
			{
				m_logger.LogInformation(s_source, "Starting async initialization of authentication configuration...");

				// Create subscription service factory
				ISubscriptionServiceClientFactory subscriptionServiceClientFactory = new SubscriptionServiceClientFactory(
					m_httpClientFactory, m_logger);

				// Create authentication configuration using factory
				AuthenticationConfiguration authConfig = await new SettingsAuthenticationConfigurationFactory(
					subscriptionServiceClientFactory, m_logger, null).CreateConfigurationAsync();

				m_logger.LogInformation(s_source, "Creating authentication state manager...");

				// Create the authentication state manager
				m_authenticationStateManager = new AuthenticationStateManager(
					authConfig,
					m_logger);

				m_logger.LogInformation(s_source, "Creating SubscriptionApiService...");

				// Create the subscription API service
				m_subscriptionApiService = new C2VUploadService(
					subscriptionServiceClientFactory,
					m_logger,
					null);

				m_logger.LogInformation(s_source, "Creating SubscriptionServiceHelper...");

				// Create the subscription service helper
				m_subscriptionServiceHelper = new SubscriptionServiceHelper(
					subscriptionServiceClientFactory,
					m_authenticationStateManager,
					m_logger,
					null,
					null);

				// Create protection key matching service
				m_logger.LogInformation(s_source, "Creating ProtectionKeyMatchingService...");
				var protectionKeyMatchingService = new ProtectionKeyMatchingService(m_logger, null, null);

				// Create subscription monitoring service from registry settings.
				int pollingInterval = RegistryKeyExtensions.ReadInt(
					s_rootKey,
					s_softwareLicensingSettingsKey,
					s_subscriptionMonitoringPollingIntervalRegistryName,
					defaultValue: 120);
				// With the defaults passed here, the monitor is set to poll every 120 seconds,
				// with a 30-second minimum and no auto-start.
				int minimumPollingInterval = RegistryKeyExtensions.ReadInt(
					s_rootKey,
					s_softwareLicensingSettingsKey,
					s_subscriptionMonitoringMinimumPollingIntervalRegistryName,
					defaultValue: 30);
				bool enableAutoStart = RegistryKeyExtensions.ReadBool(
					s_rootKey,
					s_softwareLicensingSettingsKey,
					s_subscriptionMonitoringAutoStartRegistryName,
					defaultValue: false);

				m_logger.LogInformation(s_source, string.Format("Creating SubscriptionMonitoringService with polling interval: {0}s, minimum: {1}s, auto-start: {2}",
					pollingInterval,
					minimumPollingInterval,
					enableAutoStart));

				var monitoringConfig = new SubscriptionMonitoringConfiguration
				{
					PollingIntervalSeconds = pollingInterval,
					MinimumPollingIntervalSeconds = minimumPollingInterval,
					EnableAutoStart = enableAutoStart
				};

				// Initialize SubscriptionsViewModel with authentication and subscription API service
				m_logger.LogInformation(s_source, "Initializing SubscriptionsViewModel with authentication services...");
				// The helper, the monitor and SubscriptionsViewModel all receive the same state
				// manager instance, so they share one authentication state.
				SubscriptionsViewModel.Initialize(
					m_subscriptionServiceHelper,
					m_authenticationStateManager,
					protectionKeyMatchingService,
					new SubscriptionMonitoringService(
						m_subscriptionServiceHelper,
						m_authenticationStateManager,
						m_logger,
						monitoringConfig,
						null));

				// Settings receives the upload service only at this point. Raising
				// SettingsViewModel makes bindings re-read it after this late wiring.
				SettingsViewModel.SetSubscriptionApiService(m_subscriptionApiService);
				// This subscription is removed again in Dispose.
				SettingsViewModel.UpdatesChecked += SettingsViewModel_UpdatesChecked;
				OnPropertyChanged("SettingsViewModel");

				m_logger.LogInformation(s_source, "Async initialization completed successfully.");

				// After authentication is initialized, restore session and check if Welcome Dialog should be shown
				await RestoreAuthenticationAndShowWelcomeDialogAsync();

				// Check for pre-encoded license catalogue update.
				await SettingsViewModel.CheckForUpdateFilesAsync();
			}
			catch (InvalidOperationException ex)
			{
				// Both catch branches map the exception through GetUserFriendlyErrorMessage. Only
				// the log text differs, and the unexpected case also logs the stack trace.
				m_logger.LogError(s_source, "Configuration error during initialization: " + ex.Message);
				AuthenticationError = GetUserFriendlyErrorMessage(ex);
			}
			catch (Exception ex)
			{
				m_logger.LogError(s_source, "Unexpected error during initialization: " + ex.Message);
				m_logger.LogError(s_source, "Stack trace: " + ex.StackTrace);
				AuthenticationError = GetUserFriendlyErrorMessage(ex);
			}
		}

		/// <summary>
		/// Also works after a failed InitializeAsync, because each service created there is
		/// null-checked before it is disposed.
		/// </summary>
		public void Dispose()
		{
			// Dispose subscription change monitor service through ViewModel
			if (SubscriptionsViewModel != null)
				SubscriptionsViewModel.Dispose();

			if (m_authenticationStateManager != null)
			{
				m_authenticationStateManager.Dispose();
				m_authenticationStateManager = null;
			}

			// Dispose shared HTTP client factory
			if (m_httpClientFactory is IDisposable disposableFactory)
			{
				disposableFactory.Dispose();
				m_httpClientFactory = null;
			}

			if (NetworkServersViewModel != null)
				NetworkServersViewModel.Dispose();

			if (SettingsViewModel != null)
			{
				SettingsViewModel.UpdatesChecked -= SettingsViewModel_UpdatesChecked;
				SettingsViewModel = null;
			}
		}

		/// <summary>
		/// Acts only when SubscriptionsViewModel reports IsInitialized. The silent restore runs
		/// first, so the welcome dialog decision sees any restored session. Errors are logged and
		/// swallowed, so a failed restore never becomes AuthenticationError.
		/// </summary>
		private async System.Threading.Tasks.Task RestoreAuthenticationAndShowWelcomeDialogAsync()
		{
			try
			{
				if (SubscriptionsViewModel != null && SubscriptionsViewModel.IsInitialized)
				{
					// Attempt silent session restoration first
					await SubscriptionsViewModel.RestoreAuthenticationSessionAsync();

					// Check if user is now authenticated
					bool isAuthenticated = m_authenticationStateManager != null && m_authenticationStateManager.IsAuthenticated;

					// Show Welcome Dialog if not authenticated and policy allows
					if (m_welcomeDialogPreferencesService.ShouldShowWelcomeDialog(isAuthenticated, reminderIntervalDays: 30))
					{
						// Reached when the preferences service allows the dialog for the current
						// authentication state and a 30-day reminder interval.
						m_logger.LogInformation(s_source, "Showing Welcome Dialog on startup.");
						ShowWelcomeDialog();
					}
					else
					{
						m_logger.LogInformation(s_source, "Welcome Dialog will not be shown. User is authenticated or has recently dismissed it.");
					}
				}
				else
				{
					m_logger.LogWarning(s_source, "Cannot restore authentication or show Welcome Dialog: SubscriptionsViewModel not initialized.");
				}
			}
			catch (Exception ex)
			{
				m_logger.LogError(s_source, "Error during authentication restoration or Welcome Dialog check: " + ex.Message);
			}
		}

		/// <summary>
		/// Passes the same preferences service that made the show decision. Dialog and
		/// external-link services are passed as null.
		/// </summary>
		private void ShowWelcomeDialog()
		{
			try
			{
				if (m_authenticationStateManager != null)
				{
					var welcomeDialogViewModel = new WelcomeDialogViewModel(
						m_authenticationStateManager,
						m_logger,
						dialogService: null,
						externalLinksService: null,
						preferencesService: m_welcomeDialogPreferencesService);

					WelcomeDialogResult result = welcomeDialogViewModel.ShowWelcomeDialog();

					m_logger.LogInformation(s_source, string.Format("Welcome Dialog closed with result: {0}", result));

					// No refresh is triggered here for SignIn; only the result is logged.
					if (result == WelcomeDialogResult.SignIn)
					{
						m_logger.LogInformation(s_source, "User signed in via Welcome Dialog. Subscriptions will refresh automatically via event.");
					}
				}
				else
				{
					m_logger.LogWarning(s_source, "Cannot show Welcome Dialog: authentication state manager is not initialized.");
				}
			}
			catch (Exception ex)
			{
				m_logger.LogError(s_source, "Error showing Welcome Dialog: " + ex.Message);
			}
		}

		public NetworkServersViewModel NetworkServersViewModel { get; private set; }

		public SettingsViewModel SettingsViewModel { get; private set; }

		public SubscriptionsViewModel SubscriptionsViewModel { get; private set; }

		public ParameterlessCommand AddLicense { get; private set; }

		public ParameterlessCommand ImportLicense { get; private set; }

		public ParameterlessCommand TransferLicense { get; private set; }

		public ParameterlessCommand LoanProduct { get; private set; }

		public ParameterlessCommand CancelLoan { get; private set;}

		public ParameterlessCommand SurrenderLicense { get; private set; }

		public ParameterCommand<Product> ViewProductSeatInfo { get; private set; }

		public ParameterlessCommand EnableRemoteServersInService { get; private set; }

		public string AuthenticationError
		{
			get { return m_authenticationError; }
			private set
			{
				if (m_authenticationError != value)
				{
					m_authenticationError = value;
					OnPropertyChanged("AuthenticationError");
				}
			}
		}

		/// <summary>
		/// Each dialog command opens its window modally, owned by the main window, then refreshes
		/// licenses whatever the dialog result, including null or cancel.
		/// </summary>
		private void OnAddLicense()
		{
			m_logger.LogInformation(s_source, "Showing add license dialog");

			Window dialog = new AddLicenseWindow(m_logger)
			{
				Owner = Application.Current.MainWindow
			};
			bool? dialogResult = dialog.ShowDialog();
			m_logger.LogInformation(s_source, string.Format("Add license window dialog closed with result {0}", dialogResult));

			NetworkServersViewModel.RefreshLicenses();
		}

		private void OnImportLicense()
		{
			m_logger.LogInformation(s_source, "Showing import license dialog");

			Window dialog = new ImportLicenseWindow(m_logger)
			{
				Owner = Application.Current.MainWindow
			};
			bool? dialogResult = dialog.ShowDialog();
			m_logger.LogInformation(s_source, string.Format("Import license window dialog closed with result {0}", dialogResult));

			NetworkServersViewModel.RefreshLicenses();
		}

		/// <summary>
		/// Does nothing when no license is selected; the dialog receives only the license Id.
		/// </summary>
		private void OnTransferLicense()
		{
			if (m_selectedLicense != null)
			{
				m_logger.LogInformation(s_source, "Showing transfer license dialog");

				Window dialog = new TransferLicenseDialog(m_logger, m_selectedLicense.Id)
				{
					Owner = Application.Current.MainWindow
				};
				bool? dialogResult = dialog.ShowDialog();
				m_logger.LogInformation(s_source, string.Format("Transfer license dialog closed with result {0}", dialogResult));

				NetworkServersViewModel.RefreshLicenses();
			}
		}

		private void OnLoanProduct()
		{
			// Rechecks detachability and at least one free seat here. The expiry and localhost
			// checks exist only in UpdateCommands.
			if (m_selectedProduct != null && m_selectedProduct.IsDetachable && m_selectedProduct.CurrentFreeSeats > 0)
			{
				m_logger.LogInformation(s_source, "Showing loan product dialog");

				Window dialog = new LoanProductDialog(m_logger, m_selectedProduct)
				{
					Owner = Application.Current.MainWindow
				};
				bool? dialogResult = dialog.ShowDialog();
				m_logger.LogInformation(s_source, string.Format("Loan product dialog closed with result {0}", dialogResult));

				NetworkServersViewModel.RefreshLicenses();
			}
		}

		private void OnCancelLoan()
		{
			if (m_selectedLicense != null)
			{
				m_logger.LogInformation(s_source, "Showing cancel loan dialog");

				Window dialog = new CancelLoanDialog(m_logger, m_selectedLicense.Id)
				{
					Owner = Application.Current.MainWindow
				};
				bool? dialogResult = dialog.ShowDialog();
				m_logger.LogInformation(s_source, string.Format("Cancel loan dialog closed with result {0}", dialogResult));

				NetworkServersViewModel.RefreshLicenses();
			}
		}

		private void OnSurrenderLicense()
		{
			if (this.m_selectedLicense != null)
			{
				m_logger.LogInformation(s_source, "Showing surrender license dialog");

				Window dialog = new SurrenderLicenseWindow(m_logger, m_selectedLicense.Id)
				{
					Owner = Application.Current.MainWindow
				};
				bool? dialogResult = dialog.ShowDialog();
				m_logger.LogInformation(s_source, string.Format("Surrender license dialog closed with result {0}", dialogResult));

				NetworkServersViewModel.RefreshLicenses();
			}
		}

		/// <summary>
		/// The product comes from the command parameter; a null parameter is ignored.
		/// </summary>
		private void OnViewProductSeatInfo(Product productToView)
		{
			if (productToView != null)
			{
				m_logger.LogInformation(s_source, "Showing product seat info dialog");
				Window dialog = new ProductSeatInfoDialog(productToView)
				{
					Owner = Application.Current.MainWindow
				};
				bool? dialogResult = dialog.ShowDialog();
				m_logger.LogInformation(s_source, string.Format("Product seat info dialog closed with result {0}", dialogResult));
			}
		}

		/// <summary>
		/// Writes the accesstoremote setting to the local service. Success sets the cached flag to
		/// true and recomputes, which clears ServiceConfigError and disables this command. A
		/// password-protected config, a failed write or a failed connect each produces a message,
		/// formatted with the status where relevant, that is logged and shown in an error box.
		/// </summary>
		private void OnEnableRemoteServersInService()
		{
			m_logger.LogInformation(s_source, "Enabling remote servers");

			AdminApi adminApi = new AdminApi(s_localhostIp);
			AdminStatus status = adminApi.connect();
			string errorMessage = null;
			if (status == AdminStatus.HASP_STATUS_OK)
			{
				string warnings = null;
				status = adminApi.adminSet(s_enableServiceAccessToRemote, ref warnings);
				if (status == AdminStatus.HASP_STATUS_OK)
				{
					m_serviceSupportsAcccessToRemote = true;
					UpdateCommandEnableAccessToRemote();
				}
				else if (status == AdminStatus.HASP_CONFIG_INVALID_PASSWORD)
				{
					errorMessage = Resources.Error_FailedToUpdateConfig_Password;
				}
				else
				{
					errorMessage = string.Format(
					CultureInfo.InvariantCulture,
					Resources.Error_FailedToUpdateConfig,
					status);
				}
			}
			else
			{
				errorMessage = string.Format(
					CultureInfo.InvariantCulture,
					Resources.Error_FailedToConnectToService,
					status);
			}
			if (!string.IsNullOrEmpty(errorMessage))
			{
				m_logger.LogError(s_source, errorMessage);
				MessageBox.Show(
					Application.Current.MainWindow,
					errorMessage,
					Resources.Error_ConfigurationFailed,
					MessageBoxButton.OK,
					MessageBoxImage.Error);
			}
			else
			{
				m_logger.LogInformation(s_source, "Enabled remote servers");
			}
		}

		private void UpdateCommands()
		{
			NetworkServerViewModel serverViewModel = (NetworkServerViewModel)m_serversView.CurrentItem;
			// Shared gate: a selected license on the local server with at least one unexpired
			// product. When this is true, the || below short-circuits, so a null license is never
			// dereferenced.
			var isExecuteDisabled = (m_selectedLicense == null) ||
				(serverViewModel == null) ||
				!serverViewModel.NetworkServer.IsLocalhost ||
				!m_selectedLicense.Products.Any(product => { return !product.HasExpired; });
			// Attached licenses can only have their loan cancelled, while unattached ones can be
			// transferred, loaned or surrendered.
			TransferLicense.IsExecuteDisabled = isExecuteDisabled || m_selectedLicense.IsAttached;
			// Example: local server, unattached license, detachable unexpired product with 2 free
			// seats gives Transfer, Loan and Surrender enabled and CancelLoan disabled. At 0 free
			// seats only Loan turns off.
			LoanProduct.IsExecuteDisabled = TransferLicense.IsExecuteDisabled ||
				(m_selectedProduct == null) ||
				!m_selectedProduct.IsDetachable ||
				m_selectedProduct.CurrentFreeSeats == 0 ||
				m_selectedProduct.HasExpired;
			CancelLoan.IsExecuteDisabled = isExecuteDisabled || !m_selectedLicense.IsAttached;
			SurrenderLicense.IsExecuteDisabled = isExecuteDisabled || m_selectedLicense.IsAttached;
		}

		/// <summary>
		/// Reads enabledetach and accesstoremote from the local service. If detach is off, it tries
		/// to switch it on and stores the outcome. Every failure path sets ServiceConfigError, and
		/// the final UpdateCommandEnableAccessToRemote may replace or clear that text once the
		/// remote flag is known.
		/// </summary>
		private void CheckServiceConfiguration()
		{
			AdminApi adminApi = new AdminApi(s_localhostIp);
			AdminStatus status = adminApi.connect();
			if (status == AdminStatus.HASP_STATUS_OK)
			{
				string result = null;
				status = adminApi.adminGet(s_globalHaspScope, s_serviceConfigQuery, ref result);
				if (status == AdminStatus.HASP_STATUS_OK)
				{
					XDocument xDoc = XDocument.Parse(result);

					// Check for enabled detach support
					var enabledDetachElement = xDoc.Descendants("enabledetach").FirstOrDefault();
					// Only the exact text "1" counts as on. A missing element or any other value
					// leads to the write attempt.
					if (enabledDetachElement != null && enabledDetachElement.Value == "1")
					{
						m_serviceSupportsDetach = true;
					}
					else
					{
						string warnings = null;
						m_serviceSupportsDetach = (adminApi.adminSet(s_enableDetachAction, ref warnings) == AdminStatus.HASP_STATUS_OK);
					}

					// Checks for allow remote access support
					var serviceRemoteAccess = xDoc.Descendants("accesstoremote").FirstOrDefault();
					if (serviceRemoteAccess != null)
					{
						// An element present with any value other than "1" means remote access is
						// off.
						m_serviceSupportsAcccessToRemote = (serviceRemoteAccess.Value == "1");
					}
					else
					{
						// Null keeps this error visible, because UpdateCommandEnableAccessToRemote
						// leaves ServiceConfigError alone for an unknown flag.
						m_serviceSupportsAcccessToRemote = null;
						ServiceConfigError = Resources.Error_FailedToReadConfig;
					}
				}
				else if (status == AdminStatus.HASP_CONFIG_INVALID_PASSWORD)
				{
					ServiceConfigError = Resources.Error_ConfigPasswordProtected;
				}
				else
				{
					ServiceConfigError = string.Format(
						CultureInfo.InvariantCulture,
						Resources.Error_FailedToReadConfig,
						status);
				}
			}
			else
			{
				ServiceConfigError = string.Format(
					CultureInfo.InvariantCulture,
					Resources.Error_FailedToConnectToService,
					status);
			}

			// Update commands to enable/disable command that connects to Sentinel via Admin API
			UpdateCommandEnableAccessToRemote();
		}

		/// <summary>
		/// Joins the outer and inner exception messages and matches lowercase substrings. HTTP-like
		/// failures (inner HttpRequestException or ApiException, or text containing "status code")
		/// map by code. For example, "response status code does not indicate success: 404" gives
		/// not found; 401 or 403 gives denied; 500 or 503 gives unavailable; any other code gives
		/// cannot connect. Everything else gets the generic setup message.
		/// </summary>
		private string GetUserFriendlyErrorMessage(Exception ex)
		{
			// With no inner exception, ?. yields null, which concatenates as empty and leaves only
			// a trailing space.
			string msg = ex.Message + " " + ex.InnerException?.Message;
			var low = msg.ToLowerInvariant();

			if (ex.InnerException is HttpRequestException || ex.InnerException is ApiException || low.Contains("status code"))
			{
				if (low.Contains("404"))
					return ConfigurationResources.Error_SubscriptionServiceNotFound;

				if (low.Contains("401") || low.Contains("403"))
					return ConfigurationResources.Error_AuthenticationDenied;

				if (low.Contains("500") || low.Contains("503"))
					return ConfigurationResources.Error_SubscriptionServiceUnavailable;

				return ConfigurationResources.Error_UnableToConnectToSubscriptionService;
			}

			return ConfigurationResources.Error_UnexpectedSetupError;
		}

		public Product SelectedProduct
		{
			get { return m_selectedProduct; }
			set
			{
				// Commands are recomputed only when the product actually changes.
				if (m_selectedProduct != value)
				{
					m_selectedProduct = value;
					OnPropertyChanged("SelectedProduct");
					UpdateCommands();
				}
			}
		}

		public LicenseContainer SelectedLicense
		{
			get { return m_selectedLicense; }
			set
			{
				if (m_selectedLicense != value)
				{
					// The field is assigned before SelectedProduct changes, so UpdateCommands
					// running from the product setter already sees the new license.
					m_selectedLicense = value;
					if (value == null || value.Products == null)
					{
						SelectedProduct = null;
					}
					else if (!value.Products.Contains(SelectedProduct))
					{
						// Keeps the current product when the new license contains it; otherwise
						// the first product is chosen, or null when the list is empty.
						SelectedProduct = value.Products.FirstOrDefault();
					}
					OnPropertyChanged("SelectedLicense");
					UpdateCommands();
				}
			}
		}

		public string ServiceConfigError
		{
			get { return m_serviceConfigError; }
			private set
			{
				if (m_serviceConfigError != value)
				{
					m_serviceConfigError = value;
					OnPropertyChanged("ServiceConfigError");
				}
			}
		}

		public string VersionInfo
		{
			get { return m_versionInfo; }
		}

		/// <summary>
		/// Keeps the current license if the newly current server also lists it, otherwise selects
		/// that server's first license. UpdateCommands still runs because the localhost check can
		/// change even when the license stays the same.
		/// </summary>
		private void m_serversView_CurrentChanged(object sender, EventArgs e)
		{
			var serverViewModel = (NetworkServerViewModel)m_serversView.CurrentItem;
			if ((serverViewModel == null) || !serverViewModel.Licenses.Any())
			{
				SelectedLicense = null;
			}
			else if (!serverViewModel.Licenses.Contains(SelectedLicense))
			{
				SelectedLicense = serverViewModel.Licenses.FirstOrDefault();
			}

			UpdateCommands();
		}

		private void NetworkServers_NetworkLicensingEnabledChanged(object sender, EventArgs e)
		{
			UpdateCommandEnableAccessToRemote();
		}

		/// <summary>
		/// Enabled only when the flag is known false and network licensing is on, which shows
		/// AccessToRemoteDisabled. A known true flag, or licensing off, clears ServiceConfigError
		/// and disables the command. A null flag leaves the existing error and also disables it.
		/// </summary>
		private void UpdateCommandEnableAccessToRemote()
		{
			bool hasError = false;
			if (m_serviceSupportsAcccessToRemote != null)
			{
				if (NetworkServers.NetworkLicensingEnabled && m_serviceSupportsAcccessToRemote == false)
				{
					ServiceConfigError = Resources.AccessToRemoteDisabled;
					hasError = true;
				}
				else
				{
					ServiceConfigError = null;
				}
			}
			EnableRemoteServersInService.IsExecuteDisabled = !hasError;
		}

		/// <summary>
		/// Hooked up in InitializeAsync and removed in Dispose; the ?. skips the refresh when no
		/// network view model is set.
		/// </summary>
		private void SettingsViewModel_UpdatesChecked(object sender, EventArgs e)
		{
			// Refresh remote license monitor licenses on updates completion.
			NetworkServersViewModel?.RefreshLicenses();
		}
	}
}
