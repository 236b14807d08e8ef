using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Qualefen.SoftwareLicensing.Authentication;
using Qualefen.SoftwareLicensing.Configuration.Interfaces;
using Qualefen.SoftwareLicensing.Configuration.Models;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.Subscriptions.Service.Client;

namespace Qualefen.SoftwareLicensing.Configuration.Services
{
    /// <summary>
    /// Background service that monitors user subscriptions at regular intervals.
    /// Only operates when the user is authenticated.
    /// </summary>
    public class SubscriptionMonitoringService : ISubscriptionMonitoringService, IDisposable
    {
        #region Fields

        private readonly SubscriptionServiceHelper m_subscriptionServiceHelper;
        private readonly AuthenticationStateManager m_authenticationStateManager;
        private readonly ILicenseUpdateLogger m_logger;
        private readonly SubscriptionMonitoringConfiguration m_configuration;
        private readonly Dispatcher m_dispatcher;

        private DispatcherTimer m_pollingTimer;
        private SubscriptionStatusSnapshot m_lastSnapshot;
        private bool m_isRunning;
        private int m_isPolling; // 0 = not polling, 1 = polling in progress (thread-safe)
        private bool m_isDisposed;

        #endregion

        #region Constants

        /// <summary>
        /// Used both as the log source and as the object name in ObjectDisposedException.
        /// </summary>
        private const string s_source = "SubscriptionMonitoringService";

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new subscription monitoring service with the specified dependencies.
        /// </summary>
        /// <param name="subscriptionServiceHelper">Service helper for subscription operations.</param>
        /// <param name="authenticationStateManager">Authentication state manager.</param>
        /// <param name="logger">Logger for monitoring operations.</param>
        /// <param name="configuration">Monitoring configuration.</param>
        /// <param name="dispatcher">UI dispatcher for thread-safe UI event raising.</param>
        /// <exception cref="ArgumentNullException">Thrown when required parameters are null.</exception>
        public SubscriptionMonitoringService(
            SubscriptionServiceHelper subscriptionServiceHelper,
            AuthenticationStateManager authenticationStateManager,
            ILicenseUpdateLogger logger,
            SubscriptionMonitoringConfiguration configuration = null,
            Dispatcher dispatcher = null)
        {
            m_subscriptionServiceHelper = subscriptionServiceHelper ?? throw new ArgumentNullException(nameof(subscriptionServiceHelper));
            m_authenticationStateManager = authenticationStateManager ?? throw new ArgumentNullException(nameof(authenticationStateManager));
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
            m_configuration = configuration ?? new SubscriptionMonitoringConfiguration();
            // Dispatcher.CurrentDispatcher belongs to the calling thread. Timer ticks and
            // marshalled events only run while that thread pumps its dispatcher, so build this on
            // the UI thread or pass the UI dispatcher.
            m_dispatcher = dispatcher ?? Dispatcher.CurrentDispatcher;

            // Validate configuration
            m_configuration.Validate();

            // Initialize timer with background dispatcher priority
            m_pollingTimer = new DispatcherTimer(DispatcherPriority.Background, m_dispatcher);
            m_pollingTimer.Tick += OnPollingTimerTick;
            // Example: PollingIntervalSeconds = 300 gives a 5-minute tick.
            m_pollingTimer.Interval = TimeSpan.FromSeconds(m_configuration.PollingIntervalSeconds);

            // Initialize state
            m_isRunning = false;
            m_isPolling = 0;
            m_isDisposed = false;
            m_lastSnapshot = null;

            m_logger.LogInformation(s_source, "SubscriptionMonitoringService initialized with polling interval: " +
                $"{m_configuration.PollingIntervalSeconds}s");

            // Auto-start if configured
            if (m_configuration.EnableAutoStart)
            {
                // With auto-start, the first poll begins before the constructor returns. If its
                // result arrives before any handler is attached, no change event is raised, but
                // the snapshot still advances.
                Start();
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Releases all resources used by the service.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the service and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (!m_isDisposed)
            {
                if (disposing)
                {
                    // Dispose managed resources
                    Stop();

                    if (m_pollingTimer != null)
                    {
                        m_pollingTimer.Tick -= OnPollingTimerTick;
                        // After this the timer is gone. Start and TriggerImmediatePoll throw
                        // through ThrowIfDisposed first, and Stop checks for null.
                        m_pollingTimer = null;
                    }

                    m_logger.LogInformation(s_source, "SubscriptionMonitoringService disposed.");
                }

                m_isDisposed = true;
            }
        }

        #endregion

        #region ISubscriptionMonitoringService Implementation

        /// <summary>
        /// Gets whether the monitoring service is currently running.
        /// </summary>
        public bool IsRunning => m_isRunning;

        /// <summary>
        /// Gets or sets the polling interval in seconds.
        /// Changes take effect on the next polling cycle.
        /// Minimum value is determined by MinimumPollingIntervalSeconds from configuration.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when value is less than MinimumPollingIntervalSeconds.</exception>
        public int PollingIntervalSeconds
        {
            get => m_configuration.PollingIntervalSeconds;
            set
            {
                if (value < m_configuration.MinimumPollingIntervalSeconds)
                {
                    throw new ArgumentOutOfRangeException(nameof(value),
                        $"Polling interval cannot be less than {m_configuration.MinimumPollingIntervalSeconds}s.");
                }

                // The limit is checked before any state changes, so a rejected value leaves the
                // interval as it was. The configuration object passed to the constructor is
                // modified in place.
                m_configuration.PollingIntervalSeconds = value;

                // Update timer interval if the timer exists
                if (m_pollingTimer != null)
                {
                    m_pollingTimer.Interval = TimeSpan.FromSeconds(value);
                }

                m_logger.LogInformation(s_source, $"Polling interval updated to: {value}s");
            }
        }

        /// <summary>
        /// Event raised when subscription status changes are detected.
        /// Raised on the UI thread for safe UI updates.
        /// </summary>
        public event EventHandler<SubscriptionStatusChangedEventArgs> SubscriptionStatusChanged;

        /// <summary>
        /// Event raised after each polling cycle completes, regardless of whether changes were detected.
        /// Raised on the UI thread for safe UI updates.
        /// </summary>
        public event EventHandler MonitoringPollCompleted;

        /// <summary>
        /// Starts the monitoring service. Polling will only occur when the user is authenticated.
        /// </summary>
        public void Start()
        {
            ThrowIfDisposed();

            if (!m_isRunning)
            {
                m_isRunning = true;
                m_pollingTimer.Start();
                m_logger.LogInformation(s_source, "SubscriptionMonitoringService started.");

                // Trigger immediate poll on start
                TriggerImmediatePoll();
            }
            else
            {
                m_logger.LogInformation(s_source, "SubscriptionMonitoringService is already running.");
            }
        }

        /// <summary>
        /// Stops the monitoring service.
        /// </summary>
        public void Stop()
        {
            if (m_isRunning)
            {
                m_isRunning = false;

                if (m_pollingTimer != null)
                {
                    m_pollingTimer.Stop();
                }

                m_logger.LogInformation(s_source, "SubscriptionMonitoringService stopped.");
            }
        }

        /// <summary>
        /// Triggers an immediate poll outside the normal polling cycle.
        /// </summary>
        public void TriggerImmediatePoll()
        {
            ThrowIfDisposed();

            if (m_isRunning)
            {
                m_logger.LogInformation(s_source, "Immediate poll triggered.");
                // async void cannot be awaited. PerformPollAsync handles failures inside its own
                // try, apart from the authentication check.
                ExecutePollAsync(); // Fire and forget for immediate poll
            }
            else
            {
                m_logger.LogWarning(s_source, "Cannot trigger immediate poll: service is not running.");
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handles the polling timer tick event.
        /// </summary>
        private void OnPollingTimerTick(object sender, EventArgs e)
        {
            // A tick already queued on the dispatcher can arrive after Stop; this check turns it
            // into a no-op.
            if (m_isRunning)
            {
                ExecutePollAsync(); // Fire and forget for timer-based polling
            }
        }

        /// <summary>
        /// Executes a polling cycle and handles result comparison and event notification.
        /// Prevents overlapping polls and handles errors gracefully.
        /// </summary>
        private async void ExecutePollAsync()
        {
            // Check if polling is already in progress (thread-safe)
            if (Interlocked.CompareExchange(ref m_isPolling, 1, 0) != 0)
            {
                m_logger.LogInformation(s_source, "Poll skipped: previous poll still in progress.");
                return;
            }

            try
            {
                await PerformPollAsync();
            }
            finally
            {
                // The flag is reset in finally so that a failed or throwing poll cannot block
                // every later poll.
                Interlocked.Exchange(ref m_isPolling, 0);
            }
        }

        private async Task PerformPollAsync()
        {
            // Only poll if user is authenticated
            if (!m_authenticationStateManager.IsAuthenticated)
            {
                // While signed out, the timer keeps ticking; each tick just lands here.
                m_logger.LogInformation(s_source, "Poll skipped: user is not authenticated.");
                return;
            }

            m_logger.LogInformation(s_source, "Starting subscription status poll...");

            try
            {
                // Get user subscriptions
                var subscriptionResult = await m_subscriptionServiceHelper.GetUserSubscriptionsAsync();

                if (subscriptionResult.IsSuccess)
                {
                    // Check for billing issues
                    var billingResult = await m_subscriptionServiceHelper.CheckForBillingIssuesAsync();
                    // A failed billing check counts as "no billing issues", so the snapshot
                    // records false rather than keeping the previous value.
                    bool hasBillingIssues = billingResult.IsSuccess && billingResult.Data;

                    // Create snapshot from current data
                    var currentSnapshot = new SubscriptionStatusSnapshot(subscriptionResult.Data, hasBillingIssues);

                    // Compare with last snapshot
                    var comparison = currentSnapshot.CompareTo(m_lastSnapshot);

                    if (comparison.HasChanges)
                    {
                        m_logger.LogInformation(s_source, $"Subscription changes detected: {comparison.ChangeType}");

                        // Raise event for detected changes
                        OnSubscriptionStatusChanged(comparison);
                    }
                    else
                    {
                        m_logger.LogInformation(s_source, "No subscription changes detected.");
                    }

                    // Update last snapshot
                    m_lastSnapshot = currentSnapshot;
                }
                else
                {
                    m_logger.LogWarning(s_source, $"Failed to poll subscriptions: {subscriptionResult.ErrorMessage}");
                    // Don't update snapshot on failure to maintain diff integrity
                }

                // Notify that poll completed, whether or not the request succeeded
                OnMonitoringPollCompleted();
            }
            catch (Exception ex)
            {
                // An exception skips OnMonitoringPollCompleted, so subscribers get no completion
                // event for that cycle, and the last snapshot is left as it was.
                m_logger.LogError(s_source, $"Error during subscription poll: {ex.Message}");
                // Don't update snapshot on exception to maintain diff integrity
            }
        }

        /// <summary>
        /// Raises the SubscriptionStatusChanged event on the UI thread.
        /// </summary>
        /// <param name="comparison">Comparison result containing change details.</param>
        private void OnSubscriptionStatusChanged(SubscriptionSnapshotComparison comparison)
        {
            // Copying the delegate keeps a handler removed between the null check and the call
            // from causing a null invocation.
            var eventHandler = SubscriptionStatusChanged;
            if (eventHandler != null)
            {
                var eventArgs = new SubscriptionStatusChangedEventArgs(
                    comparison.ChangeType,
                    comparison.AllAffectedSubscriptionIds,
                    comparison.BillingStatusChanged,
                    comparison.CurrentHasBillingIssues,
                    comparison.PreviousHasBillingIssues);

                // Raise event on UI thread for thread-safe WPF property bindings
                if (m_dispatcher.CheckAccess())
                {
                    // Already on UI thread
                    eventHandler(this, eventArgs);
                }
                else
                {
                    // Marshal to UI thread
                    m_dispatcher.BeginInvoke(new Action(() => eventHandler(this, eventArgs)));
                }
            }
        }

        /// <summary>
        /// Raises the MonitoringPollCompleted event on the UI thread.
        /// </summary>
        private void OnMonitoringPollCompleted()
        {
            var eventHandler = MonitoringPollCompleted;
            if (eventHandler != null)
            {
                // Raise event on UI thread for thread-safe WPF property bindings
                if (m_dispatcher.CheckAccess())
                {
                    // Already on UI thread
                    eventHandler(this, EventArgs.Empty);
                }
                else
                {
                    // Marshal to UI thread
                    m_dispatcher.BeginInvoke(new Action(() => eventHandler(this, EventArgs.Empty)));
                }
            }
        }

        /// <summary>
        /// Throws an ObjectDisposedException if the object has been disposed.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (m_isDisposed)
            {
                throw new ObjectDisposedException(s_source);
            }
        }

        #endregion

        #region Additional Methods

        /// <summary>
        /// Clears the cached subscription data, forcing the next poll to treat any response as a change.
        /// This should be called when the user signs out to ensure proper change detection when they sign back in.
        /// </summary>
        public void ClearCache()
        {
            // The timer is not stopped. The next successful poll is compared against null.
            m_lastSnapshot = null;
            m_logger.LogInformation(s_source, "Monitoring cache cleared.");
        }

        #endregion
    }
}
