/*
 * Runs a license update when the app starts and then exits, with the process exit code reporting
 * whether the update succeeded. Startup makes a window the main window, starts the log and reads
 * two options from the current-user registry. It then branches on the command-line argument.
 * "/CheckPeriodically" runs the update with intervals read from the registry, gated by the
 * automatic-check and metered-connection options. No argument runs a single pass and may show a
 * reminder dialog. Any other argument logs an error. One cancellation token source is shared by
 * the update service and the dialog, and OnExit cancels it before disposing the services and the
 * log writer.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using Qualefen.SoftwareLicensing.AutomaticLicenseUpdateService.ViewModels;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.SoftwareLicensing.SubscriptionService;
using Qualefen.SoftwareLicensing.WelcomeDialog;
using Microsoft.Win32;
using DordaVio;
using DordaVio.Diagnostics;

namespace Qualefen.SoftwareLicensing.AutomaticLicenseUpdateService
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App
	{
		#region Private Constants
		/// <summary>
		/// Every setting is read from and written to the current user's hive.
		/// </summary>
		private static readonly RegistryKey s_rootKey = Registry.CurrentUser;
		private const string s_applicationName = "Automatic License Update Service";

		// Log source
		private const String s_source = "Application";

		// Options
		private const string s_automaticallyCheckForUpdatesRegistryName = "AutomaticallyCheckForUpdates";
		private const string s_disableChecksOnMeteredNetworkConnectionRegistryName = "DisableChecksOnMeteredNetworkConnection";
		private const string s_automaticLicenseRetryInterval = "RetryInterval";
		private const string s_automaticLicenseDailyCheckInterval = "DailyCheckInterval";
		private const string s_softwareLicensingSettingsKey = @"SOFTWARE\Qualefen Electronics Ltd\Software Licensing\Settings";
		#endregion

		#region Private Variables
		/// <summary>
		/// Its token goes to the update service and the reminder dialog, so cancelling it in OnExit
		/// signals shutdown to any work still running.
		/// </summary>
		private readonly CancellationTokenSource m_shutdownTokenSource = new CancellationTokenSource();
		#endregion

		#region Private Variables
		private XmlLogWriter m_logWriter;
		
		private LicenseUpdateService m_licenseService;
		private C2VUploadService m_subscriptionApiService;
		private Qualefen.SoftwareLicensing.SubscriptionService.IHttpClientFactory m_httpClientFactory;

		/// <summary>
		/// Both defaults are overwritten at startup. The registry defaults, false here and true for
		/// automatic checks, decide the effective values.
		/// </summary>
		private bool m_disableCheckOnMeteredNetworkConnection = false;
		private bool m_automaticallyCheckForUpdates = false;
		#endregion

		#region Handlers
		/// <summary>
		/// Shutdown is reached only after the awaited update completes, so the process stays alive
		/// for the whole update.
		/// </summary>
		private async void Application_Startup(object sender, StartupEventArgs e)
        {
            // Subscribed first, so a logoff during a long update still ends the run.
            SessionEnding += app_SessionEnding;

            // Made the main window before any await; the run ends through the explicit Shutdown
            // calls below.
            var window = new HiddenWindow();
            window.Show();
            MainWindow = window;

			// Set the default language at runtime
			FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
				new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            // Always setup the Application log
			string buildTitle, gitIdentifier, appConfigPath, versionString;
			// Only versionString is used below.
			VersionInfoHelper.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly(), out buildTitle, out versionString, out gitIdentifier, out appConfigPath);
			var applicationVersion = string.Format(CultureInfo.InvariantCulture, "{0} {1}", s_applicationName, versionString);
			// Kept in a field so OnExit can dispose it after Log.End.
			m_logWriter = new XmlLogWriter(s_applicationName, applicationVersion, logDebugEntries: true);
			Log.Start();
			Log.Add(Severity.Information, s_source, "Application started.");
			Log.Add(Severity.Information, s_source, applicationVersion);

			// Read all our settings
			m_disableCheckOnMeteredNetworkConnection = s_rootKey.ReadBool(s_softwareLicensingSettingsKey, s_disableChecksOnMeteredNetworkConnectionRegistryName, false);
            // With a default of true, checks run unless they have been turned off.
            m_automaticallyCheckForUpdates = s_rootKey.ReadBool(s_softwareLicensingSettingsKey, s_automaticallyCheckForUpdatesRegistryName, true);

			// Stays false on every skipped or invalid path, so those runs exit with code 1.
			bool licenseUpdateProcessResult = false;
            // runWithTimer is false both for no argument and for an unknown one, so the return
            // value must be checked first.
            if (ValidateArguments(e, out var runWithTimer))
            {
                if (runWithTimer)
                {
                    Log.Add(Severity.Information, s_source, "Performing License Update.");

                    if (m_automaticallyCheckForUpdates)
                    {
						// The update is skipped only when the option is on and the connection is
						// metered. Because of short-circuiting, the metered check runs only when
						// the option is enabled.
						if (!m_disableCheckOnMeteredNetworkConnection || !NetworkConnectionChecker.IsMeteredConnection())
						{
							// Defaults are 60 and 1440 (24 * 60) when no value is stored. Both are
							// passed unchanged to LicenseUpdateService.
							var retryInterval = s_rootKey.ReadInt(s_softwareLicensingSettingsKey, s_automaticLicenseRetryInterval, 60);
							var dailyCheckInterval = s_rootKey.ReadInt(s_softwareLicensingSettingsKey, s_automaticLicenseDailyCheckInterval, 24 * 60);

							// One logger instance is shared by the HTTP factory, the client
							// factory and the upload service.
							var logger = new LicenseUpdateLoggerWrapper();
							m_httpClientFactory = new HttpClientFactory(logger);
							ISubscriptionServiceClientFactory subscriptionServiceClientFactory = new SubscriptionServiceClientFactory(m_httpClientFactory, logger);
							m_subscriptionApiService = new C2VUploadService(subscriptionServiceClientFactory, logger);
							m_licenseService = new LicenseUpdateService(retryInterval, dailyCheckInterval, m_subscriptionApiService, m_shutdownTokenSource.Token);

							// The result and the local time of completion are both stored, so
							// other readers can see the outcome of the last run.
							licenseUpdateProcessResult = await m_licenseService.StartLicenseUpdateProcess();
							s_rootKey.SaveBool(s_softwareLicensingSettingsKey, "UpdateResult", licenseUpdateProcessResult);
							s_rootKey.WriteDateTime(s_softwareLicensingSettingsKey, "LastUpdateTime", DateTime.Now);
						}
						else
						{
							Log.Add(Severity.Information, s_source, "License update skipped because a metered connection was detected and automatic updates on metered connections are disabled. Enable updates on metered connections in Settings, or manually check for updates when on an unmetered connection.");
						}
                    }
                    else
                    {
                        Log.Add(Severity.Information, s_source, "License update skipped because automatic update checking is disabled.");
                    }
				}
				else
				{
					Log.Add(Severity.Information, s_source, "Performing single license update (no timer/retry).");

					var logger = new LicenseUpdateLoggerWrapper();
					m_httpClientFactory = new HttpClientFactory(logger);
					ISubscriptionServiceClientFactory subscriptionServiceClientFactory = new SubscriptionServiceClientFactory(m_httpClientFactory, logger);
					m_subscriptionApiService = new C2VUploadService(subscriptionServiceClientFactory, logger);
					// Both intervals are zero for this single pass, unlike the periodic branch.
					m_licenseService = new LicenseUpdateService(0, 0, m_subscriptionApiService, m_shutdownTokenSource.Token);

					licenseUpdateProcessResult = await m_licenseService.StartLicenseUpdateProcess();
					s_rootKey.SaveBool(s_softwareLicensingSettingsKey, "UpdateResult", licenseUpdateProcessResult);
					s_rootKey.WriteDateTime(s_softwareLicensingSettingsKey, "LastUpdateTime", DateTime.Now);

					// After single update, show welcome dialog if appropriate
					var preferencesService = new WelcomeDialogPreferencesService(logger);
					// Always asked with isAuthenticated false on this path.
					if (preferencesService.ShouldShowWelcomeDialog(isAuthenticated: false))
					{
						Log.Add(Severity.Information, s_source, "Showing Welcome Dialog on startup.");
						var reminderDialogViewModel = new ReminderDialogViewModel(logger);
						// Receives the shutdown token, so cancellation in OnExit reaches the
						// dialog too.
						reminderDialogViewModel.ShowReminderDialog(m_shutdownTokenSource.Token);
					}
					else
					{
						Log.Add(Severity.Information, s_source, "Welcome Dialog will not be shown. User is authenticated or has recently dismissed it.");
					}
				}
            }
            else
            {
                    Log.Add(Severity.Error, s_source, "Invalid arguments provided. Application will exit.");
                }

            // A success result gives 0; anything else, including skipped runs, gives 1.
            Shutdown(licenseUpdateProcessResult ? 0 : 1);
		}

		/// <summary>
		/// Only the first argument is examined, and extra ones are ignored. For example,
		/// "/checkperiodically" matches because the comparison ignores case.
		/// </summary>
		private bool ValidateArguments(StartupEventArgs e, out bool runWithTimer)
        {
            var isValidArgument = false;
            runWithTimer = false;

            if(e.Args.Length > 0)
            {
                var arg = e.Args[0];
            
                if (string.Equals(arg, "/CheckPeriodically", StringComparison.OrdinalIgnoreCase))
                    {
                        runWithTimer = true;
                    isValidArgument = true;
                    }
                    else
                    {
                    // Invalid argument
					Log.Add(Severity.Warning, s_source, "Unknown argument: " + arg + ".");
					isValidArgument = false;
                    }
                }
            else
                {
                // No arguments is valid and selects the single-pass branch.
                isValidArgument = true;
            }
            
            return isValidArgument;
        }

		/// <summary>
		/// Order matters: cancel first so running work can stop, then dispose the services, then
		/// the token source, and end the log last.
		/// </summary>
		protected override void OnExit(ExitEventArgs e)
		{
			if (!m_shutdownTokenSource.IsCancellationRequested)
			{
				m_shutdownTokenSource.Cancel();
			}

            m_licenseService?.Dispose();
            m_licenseService = null;
            // The upload service reference is dropped without being disposed.
            m_subscriptionApiService = null;
            (m_httpClientFactory as IDisposable)?.Dispose();
            m_httpClientFactory = null;

            // Disposed only after the service, which was given its token.
            m_shutdownTokenSource.Dispose();

			Log.Add(Severity.Information, s_source, "Application closed");
			// Ended before the writer is disposed, so the "Application closed" entry is still
			// recorded.
			Log.End();
			m_logWriter?.Dispose();
			m_logWriter = null;

			base.OnExit(e);
		}

		private void app_SessionEnding(object sender, SessionEndingCancelEventArgs e)
		{
			// Logs the reason the session is ending.
			Log.Add(Severity.Information, s_source, string.Format("Session ending: {0}", e.ReasonSessionEnding));
            // Exits with 0 whatever the update result, and OnExit still runs the cleanup.
            Shutdown(0);
		}
		#endregion
    }
}
