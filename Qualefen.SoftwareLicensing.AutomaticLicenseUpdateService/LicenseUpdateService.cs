using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.SoftwareLicensing.Wrappers;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Qualefen.SoftwareLicensing.AutomaticLicenseUpdateService.Properties;

namespace Qualefen.SoftwareLicensing.AutomaticLicenseUpdateService
{
    /// <summary>
    /// Provides functionality to update software licenses automatically with retry and scheduling.
    /// Implements IDisposable for proper resource cleanup.
    /// </summary>
    public class LicenseUpdateService : IDisposable
    {
        #region Private Fields
        /// <summary>
        /// Every log entry written by this service uses this source name, so it is the key for
        /// filtering its messages in the shared diagnostics log.
        /// </summary>
        private const string s_source = "License Update Service";

        // Interlocked constants for better performance and code maintainability
        private const int s_interlockedTrue = 1;
        /// <summary>
        /// Flags handled through Interlocked are ints because Interlocked has no bool overloads; 0
        /// means clear and 1 means set.
        /// </summary>
        private const int s_interlockedFalse = 0;

        private readonly CancellationToken m_cancellationToken;
        private CancellationTokenRegistration m_cancellationTokenRegistration;
        /// <summary>
        /// This is created anew on each StartLicenseUpdateProcess call, and every completion path
        /// uses TrySetResult, so only the first outcome counts and later ones are ignored.
        /// </summary>
        private TaskCompletionSource<bool> m_sessionCompletion;
        private readonly bool m_isSingleCheckMode;
        private readonly int m_retryIntervalMinutes;
        private ITimer m_retryTimer;
        private readonly int m_dailyCheckIntervalMinutes;
        private ITimer m_dailyCheckTimer;
        private int m_retryCount;
        // Thread-safe flags for better concurrency handling
        private bool m_isUpdating;
        /// <summary>
        /// This guards timer and network-triggered runs across threads. m_isUpdating is separate
        /// and only guards TryUpdateLicensesAsync itself, so a run holds both.
        /// </summary>
        private int m_isUpdatingFlag;
        private bool m_lastUpdateSuccessful;
        private int m_sessionEndedFlag;

        // Dependencies
        private readonly ILicenseUpdateLogger m_logger;
        private readonly IAutomaticLicenseUpdateHelperFactory m_helperFactory;
        private readonly INetworkChecker m_networkChecker;
        private readonly ITimerFactory m_timerFactory;
        private readonly ISessionEventsProvider m_sessionEventsProvider;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of the LicenseUpdateService class
        /// </summary>
        /// <param name="logger">Service for logging operations and errors</param>
        /// <param name="helperFactory">Factory for creating license update helper instances</param>
        /// <param name="networkChecker">Service for checking internet connectivity</param>
        /// <param name="timerFactory">Factory for creating timer instances</param>
        /// <param name="sessionEventsProvider">Provider for session lifecycle events</param>
        /// <param name="retryIntervalMinutes">Retry interval in minutes (0 or negative for single-check mode)</param>
        /// <param name="dailyCheckIntervalMinutes">Daily check interval in minutes (0 or negative for single-check mode)</param>
        /// <param name="cancellationToken">Token to signal cancellation of the service</param>
        public LicenseUpdateService(
            ILicenseUpdateLogger logger,
            IAutomaticLicenseUpdateHelperFactory helperFactory,
            INetworkChecker networkChecker,
            ITimerFactory timerFactory,
            ISessionEventsProvider sessionEventsProvider,
            int retryIntervalMinutes,
            int dailyCheckIntervalMinutes,
            CancellationToken cancellationToken = default)
        {
            m_logger = logger;
            m_helperFactory = helperFactory;
            m_networkChecker = networkChecker;
            m_timerFactory = timerFactory;
            m_sessionEventsProvider = sessionEventsProvider;
            m_retryIntervalMinutes = retryIntervalMinutes;
            m_dailyCheckIntervalMinutes = dailyCheckIntervalMinutes;
            // Single-check mode applies only when both intervals are zero or less. If one is
            // positive and the other is not, the service runs in continuous mode with a timer
            // period of zero or less.
            m_isSingleCheckMode = retryIntervalMinutes <= 0 && dailyCheckIntervalMinutes <= 0;
            m_cancellationToken = cancellationToken;

            // Register cancellation callback
            if (cancellationToken.CanBeCanceled)
            {
                m_cancellationTokenRegistration = cancellationToken.Register(() =>
                {
                    m_logger.LogInformation(s_source, "Cancellation requested for license update operations.");
                    // Cancellation ends the session with the last known result, not false. A
                    // service that has already succeeded once still reports true when it is
                    // cancelled.
                    m_sessionCompletion?.TrySetResult(m_lastUpdateSuccessful);
                });
            }

            if (!m_isSingleCheckMode)
            {
                // Event subscriptions exist only in continuous mode, and Dispose uses the same
                // test to unsubscribe, so the mode must stay fixed for the object's lifetime.
                m_networkChecker.SubscribeNetworkChange(m_networkChangeHandler);
                m_sessionEventsProvider.SubscribeSessionEnded(m_sessionEndedHandler);
            }
        }

        /// <summary>
        /// Creates a new instance of the LicenseUpdateService class with default dependencies
        /// </summary>
        /// <param name="retryIntervalMinutes">Retry interval in minutes (0 or negative for single-check mode)</param>
        /// <param name="dailyCheckIntervalMinutes">Daily check interval in minutes (0 or negative for single-check mode)</param>
        /// <param name="cancellationToken">Optional cancellation token to signal cancellation of the service</param>
        /// <param name="c2vUploadService">C2V file upload service</param>
        public LicenseUpdateService(
            int retryIntervalMinutes,
            int dailyCheckIntervalMinutes,
            IC2VUploadService c2vUploadService,
            CancellationToken cancellationToken = default) : this(
            new LicenseUpdateLoggerWrapper(),
            new AutomaticLicenseUpdateHelperFactory(c2vUploadService),
            new NetworkCheckerWrapper(),
            new TimerFactoryWrapper(),
            new SessionEventsProviderWrapper(),
            retryIntervalMinutes,
            dailyCheckIntervalMinutes,
            cancellationToken)
        {
        }
        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets the cancellation token used by the service
        /// </summary>
        /// <remarks>
        /// This is an internal property provided for testing purposes,  to access the cancellation token must be ignored by static analysis tools.
        /// </remarks>
        internal CancellationToken CancellationToken => m_cancellationToken;
        #endregion

        #region Public Methods
        /// <summary>
        /// Starts the license update process and returns when the update operation completes or fails.
        /// </summary>
        /// <returns>True if the license update was successful, false otherwise</returns>
        public async Task<bool> StartLicenseUpdateProcess()
        {
            // This must be created before the first attempt. Otherwise a single-check result or an
            // early cancellation would be set on a null source and lost, leaving the await below
            // waiting forever.
            m_sessionCompletion = new TaskCompletionSource<bool>();

            // Start the update process
            await TryUpdateLicensesAsync();

            // Wait for completion
            return await m_sessionCompletion.Task;
        }

        /// <summary>
        /// Releases all resources used by the <see cref="LicenseUpdateService"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="LicenseUpdateService"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose managed resources
                StopRetryTimer();
                StopDailyCheckTimer();
                if (!m_isSingleCheckMode)
                {
                    m_networkChecker.UnsubscribeNetworkChange(m_networkChangeHandler);
                    m_sessionEventsProvider.UnsubscribeSessionEnded(m_sessionEndedHandler);
                }
                // Disposing the registration stops the cancellation callback from firing after
                // disposal. The default registration is disposed harmlessly when the token could
                // not be cancelled.
                m_cancellationTokenRegistration.Dispose();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Attempts to update licenses and handles the outcome using modern async/await pattern
        /// </summary>
        /// <returns>A task representing the asynchronous operation</returns>
        private async Task TryUpdateLicensesAsync()
        {
            // Check for cancellation first
            if (m_cancellationToken.IsCancellationRequested)
            {
                m_logger.LogInformation(s_source, "License update cancelled before starting.");
                m_sessionCompletion?.TrySetResult(m_lastUpdateSuccessful);
                return;
            }

            // Reading with CompareExchange(0, 0) gives an atomic read of the ended flag without
            // changing it. After the session has ended, no new attempt starts.
            if (Interlocked.CompareExchange(ref m_sessionEndedFlag, s_interlockedFalse, s_interlockedFalse) != s_interlockedFalse || m_isUpdating)
            {
                return;
            }

            m_isUpdating = true;

            try
            {
                // Create instance of the helper for each update attempt to ensure proper cleanup
                m_logger.LogInformation(s_source, Resources.PerformingLicenseUpdate);
                using IAutomaticLicenseUpdateHelper helper = m_helperFactory.Create();
                helper.LogMessage += m_helper_LogMessage;
                helper.ErrorMessage += m_helper_ErrorMessage;
                
                bool success = await helper.UpdateLicenses(m_cancellationToken);

                // The handlers are removed only on the normal path. If UpdateLicenses throws, they
                // stay attached until the helper is disposed.
                helper.LogMessage -= m_helper_LogMessage;
                helper.ErrorMessage -= m_helper_ErrorMessage;

                if (success)
                {
                    m_logger.LogInformation(s_source, Resources.LicenseUpdateSucceeded);
                    m_lastUpdateSuccessful = true;
                    m_retryCount = 0;
                    // The retry timer is stopped before the daily timer is scheduled, so after a
                    // success only the long-interval check remains active.
                    StopRetryTimer();

                    if (m_isSingleCheckMode)
                    {
                        m_sessionCompletion?.TrySetResult(true);
                    }
                    else
                    {
                        ScheduleDailyCheck();
                    }
                }
                else
                {
                    m_lastUpdateSuccessful = false;
                    if (m_isSingleCheckMode)
                    {
                        m_sessionCompletion?.TrySetResult(false);
                    }
                    else
                    {
                        ScheduleRetry();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                m_logger.LogInformation(s_source, "License update operation was cancelled.");
                m_sessionCompletion?.TrySetResult(m_lastUpdateSuccessful);
                // Don't schedule retry for cancellation - this is expected during shutdown
            }
            catch (HttpRequestException ex)
            {
                // Connection-related exceptions should trigger network-aware retry
                m_logger.LogError(s_source, string.Format(Resources.ExceptionDuringLicenseUpdate, ex.Message));
                m_lastUpdateSuccessful = false;
                
                if (m_isSingleCheckMode)
                {
                    m_sessionCompletion?.TrySetResult(false);
                }
                else
                {
                    // Connection failures start the same retry timer, but the network change
                    // handler only acts while that timer exists. This lets a reconnect trigger an
                    // immediate attempt instead of waiting for the interval.
                    ScheduleRetryForConnectionFailure();
                }
            }
            catch (System.Net.WebException ex)
            {
                // WebException should be treated similar to HttpRequestException for connection issues
                m_logger.LogError(s_source, string.Format(Resources.ExceptionDuringLicenseUpdate, ex.Message));
                m_lastUpdateSuccessful = false;
                
                if (m_isSingleCheckMode)
                {
                    m_sessionCompletion?.TrySetResult(false);
                }
                else
                {
                    ScheduleRetryForConnectionFailure();
                }
            }
            catch (Exception ex)
            {
                // For other exceptions, use the old retry behavior
                m_logger.LogError(s_source, string.Format(Resources.ExceptionDuringLicenseUpdate, ex.Message));
                m_lastUpdateSuccessful = false;
                
                if (m_isSingleCheckMode)
                {
                    m_sessionCompletion?.TrySetResult(false);
                }
                else
                {
                    ScheduleRetry();
                }
            }
            finally
            {
                // The flag is cleared even after an exception, so the next timer or network event
                // can start an attempt.
                m_isUpdating = false;
            }
        }

        /// <summary>
        /// Starts a timer for retrying the license update process
        /// </summary>
        private void StartRetryTimer()
        {
            // If a timer already exists it is kept and not restarted, so repeated failures do not
            // stack timers or reset the wait.
            if (m_retryTimer == null)
            {
                m_retryTimer = m_timerFactory.Create();
                // With retryIntervalMinutes = 5 the timer fires after TimeSpan 00:05:00. A zero or
                // negative value here depends on the timer implementation.
                m_retryTimer.Start(TimeSpan.FromMinutes(m_retryIntervalMinutes), OnRetryTimer);
            }
        }

        /// <summary>
        /// Stops the periodic retry timer and cleans up resources
        /// </summary>
        private void StopRetryTimer()
        {
            if (m_retryTimer != null)
            {
                m_retryTimer.Stop();
                m_retryTimer.Dispose();
                m_retryTimer = null;
            }
        }

        /// <summary>
        /// Starts a timer for daily license checks
        /// </summary>
        private void StartDailyCheckTimer()
        {
            if (m_dailyCheckTimer == null)
            {
                m_dailyCheckTimer = m_timerFactory.Create();
                m_dailyCheckTimer.Start(TimeSpan.FromMinutes(m_dailyCheckIntervalMinutes), OnDailyCheckTimer);
            }
        }

        /// <summary>
        /// Stops the daily license check timer
        /// </summary>
        private void StopDailyCheckTimer()
        {
            if (m_dailyCheckTimer != null)
            {
                m_dailyCheckTimer.Stop();
                m_dailyCheckTimer.Dispose();
                m_dailyCheckTimer = null;
            }
        }

        private void OnRetryTimer()
        {
            // The task is not awaited. Any exception inside RetryUpdate must be handled there,
            // which its catch block does.
            RetryUpdate().ConfigureAwait(false);
        }

        private void OnDailyCheckTimer()
        {
            PerformDailyCheck().ConfigureAwait(false);
        }

        /// <summary>
        /// Attempts to retry the license update after a failure
        /// </summary>
        private async Task RetryUpdate()
        {
            // The session must not have ended, and the isUpdating flag is taken atomically from 0
            // to 1. If another run holds the flag, this tick is skipped instead of queued.
            if (Interlocked.CompareExchange(ref m_sessionEndedFlag, s_interlockedFalse, s_interlockedFalse) != s_interlockedFalse || Interlocked.CompareExchange(ref m_isUpdatingFlag, s_interlockedTrue, s_interlockedFalse) != s_interlockedFalse)
            {
                return;
            }
            try
            {
                // m_retryCount is only incremented by the schedule methods and reset on success,
                // so this shows how many failures have occurred in a row.
                m_logger.LogInformation(s_source, string.Format(Resources.RetryAttemptNoMax, m_retryCount));

                await TryUpdateLicensesAsync();
            }
            catch (Exception ex)
            {
                m_logger.LogError(s_source, string.Format(Resources.ExceptionDuringRetry, ex.Message));
            }
            finally
            {
                Interlocked.Exchange(ref m_isUpdatingFlag, s_interlockedFalse);
            }
        }

        /// <summary>
        /// Performs the daily license check
        /// </summary>
        private async Task PerformDailyCheck()
        {
            if (Interlocked.CompareExchange(ref m_sessionEndedFlag, s_interlockedFalse, s_interlockedFalse) != s_interlockedFalse || Interlocked.CompareExchange(ref m_isUpdatingFlag, s_interlockedTrue, s_interlockedFalse) != s_interlockedFalse)
            {
                return;
            }

            try
            {
                m_logger.LogInformation(s_source, Resources.PerformingDailyCheck);
                // The daily timer is stopped first so the next one is created fresh by
                // ScheduleDailyCheck after a success. A failure moves the service onto the retry
                // timer instead.
                StopDailyCheckTimer();
                await TryUpdateLicensesAsync();
            }
            catch (Exception ex)
            {
                m_logger.LogError(s_source, string.Format(Resources.ExceptionDuringLicenseUpdate, ex.Message));
                // Daily check failure is handled by the retry mechanism in TryUpdateLicensesAsync
            }
            finally
            {
                Interlocked.Exchange(ref m_isUpdatingFlag, s_interlockedFalse);
            }
        }

        /// <summary>
        /// Handles network availability changes
        /// </summary>
        private void m_networkChangeHandler(object sender, EventArgs e)
        {
            // If we're updating, let it continue - don't interrupt
            if (Interlocked.CompareExchange(ref m_sessionEndedFlag, s_interlockedFalse, s_interlockedFalse) == s_interlockedFalse && m_retryTimer != null && m_networkChecker.IsConnectedToInternet() && Interlocked.CompareExchange(ref m_isUpdatingFlag, s_interlockedTrue, s_interlockedFalse) == s_interlockedFalse)
            {
                m_logger.LogInformation(s_source, Resources.NetworkAvailableAttemptingLicenseUpdate);
                
                // Use Task.Run to ensure the operation runs on a background thread
                // This prevents network change events from blocking the calling thread
                Task.Run(async () =>
                {
                    try
                    {
                        // The pending retry timer is stopped so it cannot fire during this
                        // attempt. A failure then creates a new timer with a full interval.
                        StopRetryTimer();
                        await TryUpdateLicensesAsync();
                    }
                    finally
                    {
                        // The flag taken in the handler is released here, after the background
                        // attempt ends, not when the handler returns.
                        Interlocked.Exchange(ref m_isUpdatingFlag, s_interlockedFalse);
                    }
                });

            }
        }

        /// <summary>
        /// Handles session ending events
        /// </summary>
        private void m_sessionEndedHandler(object sender, EventArgs e)
        {
            m_logger.LogInformation(s_source, Resources.SessionEndedStoppingService);

            // Mark session as ended
            Interlocked.Exchange(ref m_sessionEndedFlag, s_interlockedTrue);

            // Stop all timers to prevent further operations
            StopRetryTimer();
            StopDailyCheckTimer();

            // The session completes with the last result, so a caller awaiting
            // StartLicenseUpdateProcess returns when the user session ends.
            m_sessionCompletion?.TrySetResult(m_lastUpdateSuccessful);
        }

        /// <summary>
        /// Logs update messages from the helper
        /// </summary>
        private void m_helper_LogMessage(object sender, LogMessageEventArgs e)
        {
            m_logger.LogInformation(s_source, e.Message);
        }

        /// <summary>
        /// Logs error messages from the helper
        /// </summary>
        private void m_helper_ErrorMessage(object sender, ErrorMessageEventArgs e)
        {
            m_logger.LogError(s_source, e.Message);
        }

        /// <summary>
        /// Schedules a retry after a license update failure
        /// </summary>
        private void ScheduleRetry()
        {
            // No retry is scheduled after the session ends. The count still goes up only when a
            // retry is actually scheduled.
            if (Interlocked.CompareExchange(ref m_sessionEndedFlag, s_interlockedFalse, s_interlockedFalse) == s_interlockedFalse)
            {
                m_retryCount++;
                m_logger.LogWarning(s_source, string.Format(Resources.LicenseUpdateFailedWillRetry, m_retryIntervalMinutes));
                StartRetryTimer();
            }
        }

        /// <summary>
        /// Schedules a retry after a connection-related failure
        /// </summary>
        private void ScheduleRetryForConnectionFailure()
        {
            if (Interlocked.CompareExchange(ref m_sessionEndedFlag, s_interlockedFalse, s_interlockedFalse) == s_interlockedFalse)
            {
                m_retryCount++;
                m_logger.LogWarning(s_source, Resources.ConnectionFailureWaitingForNetwork);
                StartRetryTimer();
            }
        }

        /// <summary>
        /// Schedules the daily check
        /// </summary>
        private void ScheduleDailyCheck()
        {
            // The daily timer uses the full dailyCheckIntervalMinutes. For example, 1440 gives one
            // check per day after each success.
            if (Interlocked.CompareExchange(ref m_sessionEndedFlag, s_interlockedFalse, s_interlockedFalse) == s_interlockedFalse)
            {
                m_logger.LogInformation(s_source, string.Format(Resources.SchedulingDailyCheck, m_dailyCheckIntervalMinutes));
                StartDailyCheckTimer();
            }
        }
        #endregion
    }
}
