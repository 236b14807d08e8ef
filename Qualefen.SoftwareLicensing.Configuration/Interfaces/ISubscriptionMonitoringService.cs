using System;
using Qualefen.SoftwareLicensing.Configuration.Models;

namespace Qualefen.SoftwareLicensing.Configuration.Interfaces
{
    /// <summary>
    /// Defines a service for monitoring subscription status changes in the background.
    /// </summary>
    public interface ISubscriptionMonitoringService : IDisposable
    {
        /// <summary>
        /// Event raised when subscription status changes are detected.
        /// </summary>
        event EventHandler<SubscriptionStatusChangedEventArgs> SubscriptionStatusChanged;

        /// <summary>
        /// Event raised after each monitoring poll completes (regardless of changes).
        /// </summary>
        event EventHandler MonitoringPollCompleted;

        /// <summary>
        /// Gets a value indicating whether monitoring is currently active.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Gets or sets the polling interval in seconds.
        /// </summary>
        int PollingIntervalSeconds { get; set; }

        /// <summary>
        /// Starts the subscription monitoring service.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the subscription monitoring service.
        /// </summary>
        void Stop();

        /// <summary>
        /// Forces an immediate subscription status check, bypassing the normal polling interval.
        /// </summary>
        void TriggerImmediatePoll();

        /// <summary>
        /// Clears the cached subscription snapshot, forcing the next poll to treat all
        /// subscriptions as newly added.
        /// </summary>
        void ClearCache();
    }
}
