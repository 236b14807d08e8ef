/*
 * Presents the state of a WiX Burn bundle installation to a WPF window. The view model subscribes
 * to the model's exit, state, operation and cancel events. On each event it recomputes a one-line
 * description and the caption and flags of a single main action button. Title, subtitle, extra
 * component lines and the log path are read from bundle string variables, with a fallback for the
 * title. UpdateCommands, CanExecute and OnExecute each switch on InstallationState, so a new state
 * needs a case in all three to keep caption, enabled state and action in step. Both update methods
 * run in the constructor, so bindings start with values before any model event fires.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Windows.Input;
using System.Windows.Resources;
using Qualefen.BootstrapperApplication.Properties;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Qualefen.BootstrapperApplication
{
    /// <summary>
    /// Window view model that holds no installation logic itself; install, repair, uninstall,
    /// cancel, restart, launch and close requests are passed on to Model.
    /// </summary>
    public sealed class RootViewModel : NotificationObject
    {
        /// <summary>
        /// Burn's built-in variable holding the path of the bundle log; OnDisplayLogFile opens the
        /// file it names.
        /// </summary>
        private const string s_logFileVariableName = "WixBundleLog";
        /// <summary>
        /// Burn's built-in bundle name variable, used by Title when the configured title variable
        /// is unset, missing or empty.
        /// </summary>
        private const string s_burnBundleName = "WixBundleName";

        /// <summary>
        /// Composite format strings that receive Major, Minor, Build and Revision as {0} to {3};
        /// UpdateInstallationDescription picks one by whether Revision is zero.
        /// </summary>
        private readonly string m_versionFormatWithoutServiceRelease;
        private readonly string m_versionFormatWithServiceRelease;
        /// <summary>
        /// Names of bundle variables, not their values; AdditionalComponents looks them up each
        /// time it is enumerated.
        /// </summary>
        private readonly IEnumerable<string> m_additionComponentProperties;
        /// <summary>
        /// Pack or resource URI that LicenceAgreement resolves through
        /// Application.GetResourceStream on first read.
        /// </summary>
        private readonly Uri m_licenceAgreement;
        /// <summary>
        /// Holds a variable name; Title and Subtitle read the variable's current value on every
        /// get.
        /// </summary>
        private readonly string m_titleProperty;
        private readonly string m_subtitleProperty;
        private System.Windows.WindowState m_windowState;
        private bool m_isPrimaryCommand;
        private bool m_isCancelCommand;
        private bool m_isDefaultCommand;
        private bool m_isElevationCommand;
        private bool m_isLicenceAccepted;
        /// <summary>
        /// Backing field for InstallationDescription.
        /// </summary>
        private string m_installationType;
        private string m_commandTitle;
        /// <summary>
        /// Opened on the first read of LicenceAgreement and handed back on every later read. The
        /// same Stream instance is returned each time and is never reopened.
        /// </summary>
        private Stream m_cachedLicenseAgreementStream;

        /// <summary>
        /// Only model is checked for null. A null additionComponentProperties fails only when
        /// AdditionalComponents is enumerated. Null or empty online addresses leave the matching
        /// display command disabled.
        /// </summary>
        internal RootViewModel(Model model, string versionFormatWithoutServiceRelease, string versionFormatWithServiceRelease,
            IEnumerable<string> additionComponentProperties, Uri licenseAgreementRtf, string onlineLicenseAddress, string titleProperty, string subtitleProperty, string onlinePrivacyPolicyAddress)
        {
            if (model == null)
            {
                throw new System.ArgumentNullException("model");
            }

            this.Model = model;
            // OperationChanged refreshes the description, StateChanged refreshes the button,
            // IsCanceledChanged re-queries only Execute, and Exit asks the view to close.
            this.Model.Exit += this.Model_Exit;
            this.Model.StateChanged += this.Model_StateChanged;
            this.Model.OperationChanged += this.Model_OperationChanged;
            this.Model.IsCanceledChanged += this.Model_IsCanceledChanged;

            this.Minimize = new SimpleCommand(OnMinimize);
            this.Close = new SimpleCommand(OnClose, CanClose);
            this.Execute = new SimpleCommand(OnExecute, CanExecute);
            this.DisplayLogFile = new SimpleCommand(OnDisplayLogFile);
            // The can-execute lambdas read the properties on every query. They therefore see the
            // addresses assigned a few lines below, even though the commands are created first.
            this.DisplayOnlineLicenceTerms = new SimpleCommand(OnDisplayOnlineLicenceTerms, () => !string.IsNullOrEmpty(this.OnlineLicenceAddress));
            this.DisplayOnlinePrivacyPolicy = new SimpleCommand(OnDisplayOnlinePrivacyPolicy, () => !string.IsNullOrEmpty(this.OnlinePrivacyPolicyAddress));
            this.OnlineLicenceAddress = onlineLicenseAddress;
            this.OnlinePrivacyPolicyAddress = onlinePrivacyPolicyAddress;
            m_versionFormatWithoutServiceRelease = versionFormatWithoutServiceRelease;
            m_versionFormatWithServiceRelease = versionFormatWithServiceRelease;
            m_additionComponentProperties = additionComponentProperties;
            m_licenceAgreement = licenseAgreementRtf;
            m_titleProperty = titleProperty;
            m_subtitleProperty = subtitleProperty;

            // Fills the bindings before any model event arrives. For a Remove operation this also
            // sets IsLicenceAccepted to true.
            this.UpdateInstallationDescription();
            this.UpdateCommands();
        }

        public Model Model
        {
            get;
            private set;
        }

        /// <summary>
        /// Caption of the single main button, chosen from Model.State by UpdateCommands.
        /// </summary>
        public string CommandTitle
        {
            get
            {
                return m_commandTitle;
            }
            private set
            {
                // Like the other setters here, this notifies only on a real change, so repeated
                // UpdateCommands calls in the same state raise nothing.
                if (m_commandTitle != value)
                {
                    m_commandTitle = value;
                    RaisePropertyChanged("CommandTitle");
                }
            }
        }

        /// <summary>
        /// This flag and the three that follow are set together by UpdateCommands for the view to
        /// style the main button. Their combinations are listed there per state.
        /// </summary>
        public bool IsPrimaryCommand
        {
            get
            {
                return m_isPrimaryCommand;
            }
            private set
            {
                if (m_isPrimaryCommand != value)
                {
                    m_isPrimaryCommand = value;
                    RaisePropertyChanged("IsPrimaryCommand");
                }
            }
        }

        public bool IsCancelCommand
        {
            get
            {
                return m_isCancelCommand;
            }
            private set
            {
                if (m_isCancelCommand != value)
                {
                    m_isCancelCommand = value;
                    RaisePropertyChanged("IsCancelCommand");
                }
            }
        }

        public bool IsDefaultCommand
        {
            get
            {
                return m_isDefaultCommand;
            }
            private set
            {
                if (m_isDefaultCommand != value)
                {
                    m_isDefaultCommand = value;
                    RaisePropertyChanged("IsDefaultCommand");
                }
            }
        }

        public bool IsElevationCommand
        {
            get
            {
                return m_isElevationCommand;
            }
            private set
            {
                if (m_isElevationCommand != value)
                {
                    m_isElevationCommand = value;
                    RaisePropertyChanged("IsElevationCommand");
                }
            }
        }

        public string InstallationDescription
        {
            get
            {
                return m_installationType;
            }
            private set
            {
                if (m_installationType != value)
                {
                    m_installationType = value;
                    RaisePropertyChanged("InstallationDescription");
                }
            }
        }

        /// <summary>
        /// Settable by the view for two-way binding; OnMinimize sets it to Minimized.
        /// </summary>
        public System.Windows.WindowState WindowState
        {
            get
            {
                return m_windowState;
            }
            set
            {
                if (m_windowState != value)
                {
                    m_windowState = value;
                    RaisePropertyChanged("WindowState");
                }
            }
        }

        /// <summary>
        /// The configured variable wins only when it is set, exists and has a non-empty value. For
        /// example, if the variable exists but holds "", the bundle name is used instead.
        /// </summary>
        public string Title
        {
            get
            {
                string result = null;
                if (!string.IsNullOrEmpty(m_titleProperty) && this.Model.Bootstrapper.Engine.StringVariables.Contains(m_titleProperty))
                {
                    result = this.Model.Bootstrapper.Engine.StringVariables[m_titleProperty];
                }

                if (string.IsNullOrEmpty(result))
                {
                    result = this.Model.Bootstrapper.Engine.StringVariables[s_burnBundleName];
                }

                return result;
            }
        }

        /// <summary>
        /// Unlike Title, there is no fallback. The result is null when no variable is configured or
        /// it is missing, and an empty value is returned as is.
        /// </summary>
        public string Subtitle
        {
            get
            {
                string result = null;
                if (!string.IsNullOrEmpty(m_subtitleProperty) && this.Model.Bootstrapper.Engine.StringVariables.Contains(m_subtitleProperty))
                {
                    result = this.Model.Bootstrapper.Engine.StringVariables[m_subtitleProperty];
                }

                return result;
            }
        }

        /// <summary>
        /// ShowActionCenter is derived from this value, so its notification is raised here as well.
        /// </summary>
        public bool IsLicenceAccepted
        {
            get
            {
                return m_isLicenceAccepted;
            }
            set
            {
                if (m_isLicenceAccepted != value)
                {
                    m_isLicenceAccepted = value;
                    RaisePropertyChanged("IsLicenceAccepted");
                    RaisePropertyChanged("ShowActionCenter");
                }
            }
        }

        /// <summary>
        /// True once the licence is accepted, or when launch conditions failed so the failure view
        /// shows without a licence step. Its change notification is raised only from the
        /// IsLicenceAccepted setter.
        /// </summary>
        public bool ShowActionCenter
        {
            get
            {
                return IsLicenceAccepted || this.Model.State == InstallationState.LaunchConditionsFailed;
            }
        }

        /// <summary>
        /// Null when no licence URI was given; otherwise the cached resource stream.
        /// </summary>
        public Stream LicenceAgreement
        {
            get
            {
                Stream result = null;
                if (m_licenceAgreement != null)
                {
                    if (m_cachedLicenseAgreementStream == null)
                    {
                        StreamResourceInfo resourceStreamInfo = System.Windows.Application.GetResourceStream(m_licenceAgreement);
                        m_cachedLicenseAgreementStream = resourceStreamInfo.Stream;
                    }
                        
                    result = m_cachedLicenseAgreementStream;
                }

                return result;
            }
        }

        /// <summary>
        /// The address where you can find a privacy policy online.
        /// </summary>
        /// <example>
        /// http://www.microsoft.com/privacy/licenses/eula.aspx
        /// </example>
        public string OnlinePrivacyPolicyAddress
        {
            // Assigned once in the constructor; DisplayOnlinePrivacyPolicy is enabled only while
            // this is non-empty.
            get; private set;
        }

        /// <summary>
        /// The address where you can find a licence online.
        /// </summary>
        /// <example>
        /// http://go.microsoft.com/fwlink/p/?LinkId=232507
        /// </example>
        public string OnlineLicenceAddress
        {
            // Assigned once in the constructor; DisplayOnlineLicenceTerms is enabled only while
            // this is non-empty.
            get; private set;
        }

        /// <summary>
        /// Lazy iterator that re-reads the variables on each enumeration and keeps the configured
        /// order. Empty names, missing variables and empty values are skipped. Example: names A and
        /// B, where A holds "Tools" and B is missing, yield only "Tools".
        /// </summary>
        public IEnumerable<string> AdditionalComponents
        {
            get
            {
                foreach (string propertyName in m_additionComponentProperties)
                {
                    if (!string.IsNullOrEmpty(propertyName) && this.Model.Bootstrapper.Engine.StringVariables.Contains(propertyName))
                    {
                        string value = this.Model.Bootstrapper.Engine.StringVariables[propertyName];
                        if (!string.IsNullOrEmpty(value))
                        {
                            yield return value;
                        }
                    }
                }
            }
        }

        public event EventHandler CloseWindow;
        /// <summary>
        /// Raised from Model_Exit with this view model as sender.
        /// </summary>
        private void OnCloseWindow(EventArgs args)
        {
            if (this.CloseWindow != null)
            {
                this.CloseWindow(this, args);
            }
        }

#pragma warning disable 6504
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Qualefen.BootstrapperApplication.Model.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel,System.String)", Justification = "These are internal log messages used for debugging customer installation problems")]
        private void UpdateInstallationDescription()
        {
            string operation = string.Empty;
            switch (this.Model.Operation)
            {
                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.Install:
                    operation = Resources.InstallationType_Install;
                    break;

                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.MajorUpgrade:
                    operation = Resources.InstallationType_Upgrade;
                    break;

                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.Repair:
                    operation = Resources.InstallationType_Repair;
                    break;

                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.Remove:
                    operation = Resources.InstallationType_Remove;
                    // An uninstall has no licence page to pass, so acceptance is set here. That
                    // also makes ShowActionCenter true.
                    this.IsLicenceAccepted = true;
                    break;

                default:
                    this.Model.Log(LogLevel.Verbose, string.Format(System.Globalization.CultureInfo.InvariantCulture, "Updating installation description for unexpected operation: {0}", this.Model.Operation));
                    break;
            }

            Version version = this.Model.Version;
            string versionNumberText = string.Format(System.Globalization.CultureInfo.CurrentCulture, version.Revision != 0 ? m_versionFormatWithServiceRelease : m_versionFormatWithoutServiceRelease, version.Major, version.Minor, version.Build, version.Revision);
            this.InstallationDescription = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}", operation, versionNumberText);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Qualefen.BootstrapperApplication.Model.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel,System.String)", Justification = "These are internal log messages used for debugging customer installation problems")]
        private void UpdateCommands()
        {
            switch (this.Model.State)
            {
                case InstallationState.DetectedAbsent:
                    this.CommandTitle = Resources.CommandTitle_Install;
                    this.IsPrimaryCommand = true;
                    this.IsCancelCommand = false;
                    this.IsDefaultCommand = true;
                    this.IsElevationCommand = true;
                    break;

                case InstallationState.DetectedNewer:
                    this.CommandTitle = Resources.CommandTitle_Close;
                    this.IsPrimaryCommand = false;
                    this.IsCancelCommand = false;
                    this.IsDefaultCommand = true;
                    this.IsElevationCommand = false;
                    break;

                // The same state serves two cases: a Remove operation shows Uninstall, anything
                // else shows Repair. OnExecute runs Install for the latter.
                case InstallationState.DetectedPresent:
                    if (this.Model.Operation == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.Remove)
                    {
                        this.CommandTitle = Resources.CommandTitle_Uninstall;
                    }
                    else
                    {
                        this.CommandTitle = Resources.CommandTitle_Repair;
                    }

                    this.IsPrimaryCommand = true;
                    this.IsCancelCommand = false;
                    this.IsDefaultCommand = true;
                    this.IsElevationCommand = true;
                    break;

                // While applying, the main button becomes Cancel and is not marked default.
                case InstallationState.Applying:
                    this.CommandTitle = Resources.CommandTitle_Cancel;
                    this.IsPrimaryCommand = false;
                    this.IsCancelCommand = true;
                    this.IsDefaultCommand = false;
                    this.IsElevationCommand = false;
                    break;

                // Priority is restart, then launch (never after a Remove), then close. OnExecute
                // uses the same order, so the caption matches the action.
                case InstallationState.Applied:
                    if (this.Model.IsRestartRequired)
                    {
                        this.CommandTitle = Resources.CommandTitle_Restart;
                        this.IsPrimaryCommand = true;
                    }
                    else if (this.Model.Operation != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.Remove && this.Model.CanLaunch)
                    {
                        this.CommandTitle = Resources.CommandTitle_Launch;
                        this.IsPrimaryCommand = true;
                    }
                    else
                    {
                        this.CommandTitle = Resources.CommandTitle_Close;
                        this.IsPrimaryCommand = false;
                    }

                    this.IsCancelCommand = false;
                    this.IsDefaultCommand = true;
                    this.IsElevationCommand = false;
                    break;

                case InstallationState.LaunchConditionsFailed:
                case InstallationState.Failed:
                case InstallationState.Canceled:
                    this.CommandTitle = Resources.CommandTitle_Close;
                    this.IsPrimaryCommand = false;
                    this.IsCancelCommand = false;
                    this.IsDefaultCommand = true;
                    this.IsElevationCommand = false;
                    break;

                // Leaves the previous values in place. At construction those are null and false.
                case InstallationState.Initializing:
                    break;

                default:
                    this.Model.Log(LogLevel.Error, string.Format(System.Globalization.CultureInfo.InvariantCulture, "Encountered change to unexpected state: {0}", this.Model.State));
                    break;
            }

            // Both checks read Model.State, so they are re-evaluated after every state change.
            this.Close.RaiseCanExecuteChanged();
            this.Execute.RaiseCanExecuteChanged();
        }

        private void Model_Exit(object sender, EventArgs e)
        {
            this.OnCloseWindow(EventArgs.Empty);
        }

        private void Model_OperationChanged(object sender, EventArgs e)
        {
            this.UpdateInstallationDescription();
        }

        private void Model_StateChanged(object sender, EventArgs e)
        {
            this.UpdateCommands();
        }

        /// <summary>
        /// Only CanExecute reads IsCanceled, in the Applying case, so Close is not re-queried here.
        /// </summary>
        private void Model_IsCanceledChanged(object sender, EventArgs e)
        {
            this.Execute.RaiseCanExecuteChanged();
        }

        #region Commands

        public SimpleCommand Minimize
        {
            get;
            private set;
        }

        private void OnMinimize()
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        public SimpleCommand Close
        {
            get;
            private set;
        }

        private void OnClose()
        {
            this.Model.Close();
        }

        /// <summary>
        /// Close is disabled during Applying and whenever a restart is pending. In the second case
        /// the main button, captioned Restart, is the way forward.
        /// </summary>
        private bool CanClose()
        {
            return this.Model.State != InstallationState.Applying && !this.Model.IsRestartRequired;
        }

        public SimpleCommand Execute
        {
            get;
            private set;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Qualefen.BootstrapperApplication.Model.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel,System.String)", Justification = "These are internal log messages used for debugging customer installation problems")]
        private void OnExecute()
        {
            switch (this.Model.State)
            {
                case InstallationState.Applied:
                    if (this.Model.IsRestartRequired)
                    {
                        this.Model.Restart();
                    }
                    else if (this.Model.Operation != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.Remove && this.Model.CanLaunch)
                    {
                        this.Model.Launch();
                    }
                    else
                    {
                        this.Model.Close();
                    }

                    break;

                case InstallationState.Initializing:
                case InstallationState.Applying:
                    this.Model.Cancel();
                    break;

                case InstallationState.DetectedAbsent:
                    this.Model.Install();
                    break;

                case InstallationState.LaunchConditionsFailed:
                case InstallationState.DetectedNewer:
                case InstallationState.Failed:
                case InstallationState.Canceled:
                    this.Model.Close();
                    break;

                case InstallationState.DetectedPresent:
                    if (this.Model.Operation == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.Remove)
                    {
                        this.Model.Uninstall();
                    }
                    else
                    {
                        this.Model.Install();
                    }

                    break;

                default:
                    this.Model.Log(LogLevel.Error, string.Format(System.Globalization.CultureInfo.InvariantCulture, "Encountered unexpected state when executing command: {0}", this.Model.State));
                    break;
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Qualefen.BootstrapperApplication.Model.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel,System.String)", Justification = "These are internal log messages used for debugging customer installation problems")]
        private bool CanExecute()
        {
            bool result;

            switch (this.Model.State)
            {
                case InstallationState.Initializing:
                    result = false;
                    break;

                case InstallationState.LaunchConditionsFailed:
                case InstallationState.DetectedAbsent:
                case InstallationState.DetectedPresent:
                case InstallationState.DetectedNewer:
                case InstallationState.Applied:
                case InstallationState.Failed:
                case InstallationState.Canceled:
                    result = true;
                    break;

                case InstallationState.Applying:
                    result = !this.Model.IsCanceled;
                    break;

                default:
                    result = false;
                    this.Model.Log(LogLevel.Error, string.Format(System.Globalization.CultureInfo.InvariantCulture, "Encountered change to unexpected state: {0}", this.Model.State));
                    break;
            }

            return result;
        }

        public ICommand DisplayLogFile
        {
            get;
            private set;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Qualefen.BootstrapperApplication.Model.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel,System.String)", Justification = "These are internal log messages used for debugging customer installation problems")]
        private void OnDisplayLogFile()
        {
            if (this.Model.Bootstrapper.Engine.StringVariables.Contains(s_logFileVariableName))
            {
                string fileName = this.Model.Bootstrapper.Engine.StringVariables[s_logFileVariableName];
                if (File.Exists(fileName))
                {
                    this.Model.Log(LogLevel.Error, string.Format(System.Globalization.CultureInfo.InvariantCulture, "Displaying log file: {0}'", fileName));

                    // With the .NET Framework defaults, a bare file name starts through the shell,
                    // which opens the file in the program associated with its extension.
                    Process.Start(fileName);
                }
                else
                {
                    this.Model.Log(LogLevel.Error, string.Format(System.Globalization.CultureInfo.InvariantCulture, "Unable to display log file: {0}'", fileName));
                }
            }
            else
            {
                this.Model.Log(LogLevel.Error, "Log file location not defined");
            }
        }

        public ICommand DisplayOnlineLicenceTerms
        {
            get;
            private set;
        }

        private void OnDisplayOnlineLicenceTerms()
        {
            // Passing an address to Process.Start opens it through the shell, typically in the
            // default browser. The command is disabled while the address is empty.
            System.Diagnostics.Process.Start(this.OnlineLicenceAddress);
        }

        public ICommand DisplayOnlinePrivacyPolicy
        {
            get;
            private set;
        }

        private void OnDisplayOnlinePrivacyPolicy()
        {
            System.Diagnostics.Process.Start(this.OnlinePrivacyPolicyAddress);
        }
        #endregion
    }
}
