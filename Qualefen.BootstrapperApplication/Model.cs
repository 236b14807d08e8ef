using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Qualefen.BootstrapperApplication
{
    /// <summary>
    /// Drives the Burn engine: detect, then plan and apply on the user's command (or at once when
    /// no UI is shown), and reports the results as State and Operation. The engine calls back on
    /// its own thread; every change is made on the dispatcher of the thread that created the model,
    /// so the view model's handlers run on the UI thread.
    /// </summary>
    public sealed class Model
    {
        private const string s_bundleVersionVariable = "WixBundleVersion";
        private const string s_launchTargetVariable = "LaunchTarget";

        /// <summary>
        /// ERROR_INSTALL_USEREXIT: the exit code Burn expects when the user cancelled.
        /// </summary>
        private const int s_userCanceledExitCode = 1602;

        /// <summary>
        /// ERROR_INSTALL_FAILURE: the exit code when the bundle's launch conditions do not hold.
        /// </summary>
        private const int s_launchConditionsFailedExitCode = 1603;

        private readonly Dispatcher m_dispatcher;
        private IntPtr m_hwnd = IntPtr.Zero;
        private bool m_installed;
        private bool m_newerDetected;
        private bool m_upgradeDetected;
        private volatile bool m_isCanceled;
        private InstallationState m_state = InstallationState.Initializing;
        private RelatedOperation m_operation = RelatedOperation.None;

        public Model(Bootstrapper bootstrapper)
        {
            if (bootstrapper == null)
            {
                throw new ArgumentNullException("bootstrapper");
            }

            this.Bootstrapper = bootstrapper;
            m_dispatcher = Dispatcher.CurrentDispatcher;

            bootstrapper.DetectBegin += (sender, e) => m_installed = e.Installed;
            bootstrapper.DetectRelatedBundle += this.Bootstrapper_DetectRelatedBundle;
            bootstrapper.DetectComplete += (sender, e) => OnDispatcher(() => this.DetectComplete(e.Status));
            bootstrapper.PlanComplete += (sender, e) => OnDispatcher(() => this.PlanComplete(e.Status));
            bootstrapper.ApplyComplete += this.Bootstrapper_ApplyComplete;
            bootstrapper.Progress += this.Bootstrapper_Progress;
            bootstrapper.ExecuteProgress += this.Bootstrapper_Progress;
        }

        public event EventHandler Exit;

        public event EventHandler StateChanged;

        public event EventHandler OperationChanged;

        public event EventHandler IsCanceledChanged;

        public Bootstrapper Bootstrapper { get; private set; }

        public InstallationState State
        {
            get { return m_state; }
            private set
            {
                if (m_state != value)
                {
                    m_state = value;
                    Raise(this.StateChanged);
                }
            }
        }

        public RelatedOperation Operation
        {
            get { return m_operation; }
            private set
            {
                if (m_operation != value)
                {
                    m_operation = value;
                    Raise(this.OperationChanged);
                }
            }
        }

        /// <summary>
        /// The version of the bundle being run.
        /// </summary>
        public Version Version
        {
            get { return this.Bootstrapper.Engine.VersionVariables[s_bundleVersionVariable]; }
        }

        public bool IsRestartRequired { get; private set; }

        /// <summary>
        /// True when the bundle names a program to start after installing (its LaunchTarget variable).
        /// </summary>
        public bool CanLaunch
        {
            get
            {
                Engine engine = this.Bootstrapper.Engine;
                return engine.StringVariables.Contains(s_launchTargetVariable) && !string.IsNullOrEmpty(engine.StringVariables[s_launchTargetVariable]);
            }
        }

        public bool IsCanceled
        {
            get { return m_isCanceled; }
        }

        /// <summary>
        /// The code handed to Engine.Quit: the status of the last failed step, 1602 after a cancel,
        /// 1603 when the launch conditions do not hold.
        /// </summary>
        public int ExitCode { get; private set; }

        private bool IsUIShown
        {
            get { return this.Bootstrapper.Command.Display == Display.Full || this.Bootstrapper.Command.Display == Display.Embedded; }
        }

        public void Install()
        {
            // Installing over an installed bundle repairs it.
            this.Plan(m_installed ? LaunchAction.Repair : LaunchAction.Install);
        }

        public void Uninstall()
        {
            this.Plan(LaunchAction.Uninstall);
        }

        public void Cancel()
        {
            if (!m_isCanceled)
            {
                m_isCanceled = true;
                Raise(this.IsCanceledChanged);
            }
        }

        /// <summary>
        /// Ends the run: the view closes and the dispatcher loop in Bootstrapper.Run returns.
        /// </summary>
        public void Close()
        {
            Raise(this.Exit);
            m_dispatcher.InvokeShutdown();
        }

        /// <summary>
        /// The restart itself was requested from the engine when applying completed; the engine
        /// performs it once the application quits.
        /// </summary>
        public void Restart()
        {
            this.Close();
        }

        public void Launch()
        {
            Engine engine = this.Bootstrapper.Engine;
            string target = engine.FormatString(engine.StringVariables[s_launchTargetVariable]);
            this.Log(LogLevel.Verbose, "Launching: " + target);
            Process.Start(target);
            this.Close();
        }

        public void Log(LogLevel level, string message)
        {
            this.Bootstrapper.Engine.Log(level, message);
        }

        public void SetView(RootView view)
        {
            m_hwnd = new WindowInteropHelper(view).Handle;
        }

        private void Plan(LaunchAction action)
        {
            this.Log(LogLevel.Verbose, "Planning: " + action);
            this.State = InstallationState.Applying;
            this.Bootstrapper.Engine.Plan(action);
        }

        private void Bootstrapper_DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            // A related bundle that would be downgraded is newer than this one.
            if (e.Operation == RelatedOperation.Downgrade)
            {
                m_newerDetected = true;
            }
            else if (e.Operation == RelatedOperation.MajorUpgrade)
            {
                m_upgradeDetected = true;
            }
        }

        private void DetectComplete(int status)
        {
            if (status < 0)
            {
                this.Log(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, "Detection failed: 0x{0:X8}", status));
                this.ExitCode = status;
                this.State = InstallationState.Failed;
            }
            else if (m_newerDetected)
            {
                this.State = InstallationState.DetectedNewer;
            }
            else if (m_installed)
            {
                this.Operation = this.Bootstrapper.Command.Action == LaunchAction.Uninstall ? RelatedOperation.Remove : RelatedOperation.Repair;
                this.State = InstallationState.DetectedPresent;
            }
            else
            {
                this.Operation = m_upgradeDetected ? RelatedOperation.MajorUpgrade : RelatedOperation.Install;
                if (LaunchConditionsHold())
                {
                    this.State = InstallationState.DetectedAbsent;
                }
                else
                {
                    this.ExitCode = s_launchConditionsFailedExitCode;
                    this.State = InstallationState.LaunchConditionsFailed;
                }
            }

            if (!this.IsUIShown)
            {
                if (this.State == InstallationState.DetectedAbsent || this.State == InstallationState.DetectedPresent)
                {
                    this.Plan(this.Bootstrapper.Command.Action);
                }
                else
                {
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Evaluates the bundle's launch conditions; each one that fails is logged with its message.
        /// </summary>
        private bool LaunchConditionsHold()
        {
            bool result = true;
            foreach (LaunchCondition condition in BootstrapperApplicationData.LaunchConditions.Where(c => !this.Bootstrapper.Engine.EvaluateCondition(c.Condition)))
            {
                this.Log(LogLevel.Error, "Launch condition failed: " + condition.FailureMessage);
                result = false;
            }

            return result;
        }

        private void PlanComplete(int status)
        {
            if (status >= 0 && !m_isCanceled)
            {
                this.Bootstrapper.Engine.Apply(m_hwnd);
            }
            else
            {
                this.Finish(status);
            }
        }

        private void Bootstrapper_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            this.IsRestartRequired = e.Restart != ApplyRestart.None;
            // The engine restarts the machine after the application quits only when asked here.
            if (this.IsRestartRequired && this.Bootstrapper.Command.Restart != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Restart.Never)
            {
                e.Result = Result.Restart;
            }

            OnDispatcher(() => this.Finish(e.Status));
        }

        private void Finish(int status)
        {
            if (m_isCanceled)
            {
                this.ExitCode = s_userCanceledExitCode;
                this.State = InstallationState.Canceled;
            }
            else
            {
                this.ExitCode = status;
                this.State = status < 0 ? InstallationState.Failed : InstallationState.Applied;
            }

            if (!this.IsUIShown)
            {
                this.Close();
            }
        }

        private void Bootstrapper_Progress(object sender, ResultEventArgs e)
        {
            if (m_isCanceled)
            {
                e.Result = Result.Cancel;
            }
        }

        private void OnDispatcher(Action action)
        {
            m_dispatcher.Invoke(action);
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
