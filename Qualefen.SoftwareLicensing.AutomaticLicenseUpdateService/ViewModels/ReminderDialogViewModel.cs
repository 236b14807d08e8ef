using Qualefen.SoftwareLicensing.AutomaticLicenseUpdateService.Views;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.SoftwareLicensing.WelcomeDialog;
using Qualefen.UI;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;

namespace Qualefen.SoftwareLicensing.AutomaticLicenseUpdateService.ViewModels
{
    /// <summary>
    /// ViewModel for the ReminderDialog following MVVM architecture.
    /// Handles business logic, state management, and command execution for the reminder dialog.
    /// </summary>
    public class ReminderDialogViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region Fields

        private readonly ILicenseUpdateLogger m_logger;
        private readonly IWelcomeDialogPreferencesService m_preferencesService;
        private bool m_isBusy = false;

        // Registry and application constants
        private const string s_membersWebsite = "https://members.example/";
        private const string s_softwareLicensingRegistryKey = @"SOFTWARE\Qualefen Electronics Ltd\Software Licensing";
        private const string s_softwareLicensingRegistryKeyWow64 = @"SOFTWARE\WOW6432Node\Qualefen Electronics Ltd\Software Licensing";
        private const string s_configurationRegistryValue = "Configuration";
        private const string s_source = "ReminderDialogViewModel";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReminderDialogViewModel"/> class.
        /// </summary>
        /// <param name="logger">The logger instance for recording dialog operations.</param>
        /// <param name="preferencesService">The preferences service for managing user choices (uses default if not provided).</param>
        public ReminderDialogViewModel(ILicenseUpdateLogger logger, IWelcomeDialogPreferencesService preferencesService = null)
        {
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // With no service passed, a default one is built that shares this logger.
            m_preferencesService = preferencesService ?? new WelcomeDialogPreferencesService(logger);

            // All three commands are disabled while IsBusy is true. Only OnSignIn sets it, so only
            // sign-in locks the buttons.
            SignIn = new SimpleCommand( OnSignIn, () => !IsBusy );
            SignUp = new SimpleCommand( OnSignUp, () => !IsBusy );
            RemindMeLater = new SimpleCommand( OnRemindMeLater, () => !IsBusy );

            m_logger.LogInformation(s_source, "ReminderDialog initialized.");
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets the dialog result.
        /// </summary>
        public Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult DialogResult { get; private set; } = Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult.None;

        /// <summary>
        /// Gets a value indicating whether an operation is currently in progress.
        /// </summary>
        public bool IsBusy
        {
            get => m_isBusy;
            private set
            {
                if( m_isBusy != value )
                {
                    m_isBusy = value;
                    OnPropertyChanged( nameof( IsBusy ) );
                    // Makes the bound buttons re-query CanExecute after a busy change.
                    RaiseCanExecuteChanged();
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Gets the Sign In command.
        /// </summary>
        public SimpleCommand SignIn { get; }

        /// <summary>
        /// Gets the Sign Up command.
        /// </summary>
        public SimpleCommand SignUp { get; }

        /// <summary>
        /// Gets the Remind Me Later command.
        /// </summary>
        public SimpleCommand RemindMeLater { get; }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the dialog should be closed.
        /// </summary>
        public event EventHandler<WelcomeDialogResult> DialogCloseRequested;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Shows the ReminderDialog and returns the user's choice.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for graceful shutdown.</param>
        /// <returns>The user's selected action result.</returns>
        internal Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult ShowReminderDialog(CancellationToken cancellationToken = default)
        {

            m_logger.LogInformation( s_source, "Showing ReminderDialog." );

            // Disposing the view after ShowDialog returns unsubscribes its close handler and
            // cancellation registration from this view model.
            using( ReminderDialogView dialog = new ReminderDialogView( this, cancellationToken ) )
            {
                // Set the main window as owner if it is visible
                System.Windows.Window mainWindow = System.Windows.Application.Current.MainWindow;
                // WPF throws if Owner is set to a window that has never been shown, so the owner
                // is assigned only when the main window is visible.
                if( mainWindow?.IsVisible is true )
                {
                    dialog.Owner = System.Windows.Application.Current.MainWindow;
                }

                dialog.ShowDialog();
            }

            m_logger.LogInformation( s_source, $"ReminderDialog closed with result: {DialogResult}" );
            // Returns the view model's result, not the window's. A window closed from the title
            // bar or by cancellation before any choice leaves it None.
            return DialogResult;
        }


        /// <summary>
        /// Handles the Sign In command action.
        /// </summary>
        private void OnSignIn()
        {
            try
            {
                IsBusy = true;
                m_logger.LogInformation( s_source, "User initiated sign-in from ReminderDialog. Launching Configuration Tool." );

                // The result is set and saved before the launch. A launch failure then switches
                // the result to Error and raises no close request, so the dialog stays open while
                // the saved choice remains SignIn.
                DialogResult = Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult.SignIn;
                PersistUserChoice( Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult.SignIn );

                LaunchConfigurationTool();
                RaiseDialogCloseRequested( Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult.SignIn );

                return;
            }
            catch( System.Exception ex )
            {
                m_logger.LogError( s_source, $"Error launching Configuration Tool from ReminderDialog: {ex.Message}" );
                DialogResult = Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult.Error;

                return;
            }
            finally
            {
                // Runs on success and failure alike, re-enabling the commands.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Handles the Sign Up command action.
        /// </summary>
        private void OnSignUp()
        {
            try
            {
                m_logger.LogInformation( s_source, "User initiated sign-up from ReminderDialog." );

                // Like sign-in, a failure here sets Error and leaves the dialog open, but no busy
                // state is set.
                DialogResult = Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult.SignUp;
                PersistUserChoice( Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult.SignUp );

                LaunchBrowser( s_membersWebsite );
                RaiseDialogCloseRequested( Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult.SignUp );
            }
            catch( System.Exception ex )
            {
                m_logger.LogError( s_source, $"Error during sign-up from ReminderDialog: {ex.Message}" );
                DialogResult = Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult.Error;
            }
        }

        /// <summary>
        /// Handles the Remind Me Later command action.
        /// </summary>
        private void OnRemindMeLater()
        {
            try
            {
                m_logger.LogInformation( s_source, "User chose 'Remind Me Later' from ReminderDialog." );

                DialogResult = Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult.RemindMeLater;
                PersistUserChoice( Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult.RemindMeLater );
                // Postponing requests a close on success and again from the catch, so an error
                // never leaves the dialog open.
                RaiseDialogCloseRequested( Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult.RemindMeLater );
            }
            catch( Exception ex )
            {
                m_logger.LogError( s_source, $"Error handling 'Remind Me Later' from ReminderDialog: {ex.Message}" );
                RaiseDialogCloseRequested( Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult.RemindMeLater );

            }
        }

        /// <summary>
        /// Attempts to launch the Configuration Tool for user sign-in.
        /// </summary>
        private void LaunchConfigurationTool()
        {
            try
            {
                string configPath = GetConfigurationToolPath();
                // Both a null or empty path and a path to a missing file count as not installed.
                // Either one throws to the caller.
                if( !string.IsNullOrEmpty( configPath ) && File.Exists( configPath ) )
                {
                    Process.Start( new ProcessStartInfo
                    {
                        FileName = configPath,
                        UseShellExecute = true
                    } );
                    m_logger.LogInformation( s_source, $"Configuration Tool launched from: {configPath}" );
                }
                else
                {
                    m_logger.LogError( s_source, $"Configuration Tool not found. Registry path: {configPath ?? "not set"}" );
                    throw new FileNotFoundException( "Configuration Tool not found.", configPath );
                }
            }
            catch( Exception ex )
            {
                m_logger.LogError( s_source, $"Failed to launch Configuration Tool: {ex.Message}" );
                // Rethrown so OnSignIn can set Error instead of closing.
                throw;
            }
        }

        /// <summary>
        /// Gets the path to the Configuration Tool from the registry.
        /// </summary>
        /// <returns>The path to ConfigurationTool.exe or null if not found.</returns>
        private string GetConfigurationToolPath()
        {
            string configPath = null;
            try
            {
                // Try 64-bit registry key first
                using( Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( s_softwareLicensingRegistryKey ) )
                {
                    // Null when the key is missing or the value is not a string.
                    configPath = key?.GetValue( s_configurationRegistryValue ) as string;
                }

                // Fallback to 32-bit registry key if needed
                if( string.IsNullOrEmpty( configPath ) )
                {
                    // Reached only when the first lookup gave null or empty.
                    using( RegistryKey key = Registry.LocalMachine.OpenSubKey( s_softwareLicensingRegistryKeyWow64 ) )
                    {
                        if( key != null )
                        {
                            configPath = key.GetValue( s_configurationRegistryValue ) as string;
                        }
                    }
                }

                if( !string.IsNullOrEmpty( configPath ) )
                {
                    m_logger.LogInformation( s_source, $"Configuration Tool path from registry: {configPath}" );
                }
                else
                {
                    m_logger.LogWarning( s_source, "Configuration Tool path not found in registry." );
                }
            }
            catch( Exception ex )
            {
                // Registry errors are logged and swallowed, so the caller sees the value read so
                // far, usually null.
                m_logger.LogError( s_source, $"Error reading Configuration Tool path from registry: {ex.Message}" );
            }

            return configPath;
        }

        /// <summary>
        /// Launches the default system browser with the specified URL.
        /// </summary>
        /// <param name="url">The URL to open.</param>
        private void LaunchBrowser(string url)
        {
            try
            {
                // UseShellExecute must be true for a URL to open in the default browser. Without
                // it, Process.Start treats the URL as an executable path.
                Process.Start( new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                } );
                m_logger.LogInformation( s_source, $"Browser launched with URL: {url}" );
            }
            catch( Exception ex )
            {
                m_logger.LogError( s_source, $"Failed to launch browser: {ex.Message}" );
                throw;
            }
        }

        /// <summary>
        /// Persists user choice to local preferences storage.
        /// </summary>
        /// <param name="result">The user's chosen action.</param>
        private void PersistUserChoice(Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult result)
        {
            try
            {
                // Load, modify, then save, so fields this method does not touch keep their stored
                // values.
                WelcomeDialogPreferences preferences = m_preferencesService.LoadPreferences();

                preferences.HasSeenDialog = true;
                preferences.LastAction = result;
                preferences.LastActionTimestamp = DateTime.UtcNow;

                if( result == Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult.RemindMeLater )
                {
                    // Only postponing counts as a dismissal. Sign-in and sign-up update the last
                    // action and time but leave the count unchanged.
                    preferences.DismissalCount++;
                }

                m_preferencesService.SavePreferences( preferences );
                m_logger.LogInformation( s_source, $"User choice persisted securely: {result}" );
            }
            catch( Exception ex )
            {
                // A failed save is only a warning, and the chosen action still goes ahead.
                m_logger.LogWarning( s_source, $"Failed to persist user choice: {ex.Message}" );
            }
        }

        /// <summary>
        /// Raises the CanExecuteChanged event for all commands.
        /// </summary>
        private void RaiseCanExecuteChanged()
        {
            SignIn.RaiseCanExecuteChanged();
            SignUp.RaiseCanExecuteChanged();
            RemindMeLater.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Raises the <see cref="DialogCloseRequested"/> event.
        /// </summary>
        /// <param name="result">The dialog result to return.</param>
        private void RaiseDialogCloseRequested(Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult result)
        {
            // With no subscriber, nothing closes the dialog.
            DialogCloseRequested?.Invoke( this, result );
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke( this, new System.ComponentModel.PropertyChangedEventArgs( propertyName ) );
        }


        #endregion
    }
}
