using System;

namespace Qualefen.SoftwareLicensing.Configuration.Services
{
    /// <summary>
    /// Settings of <see cref="SubscriptionMonitoringService"/>.
    /// </summary>
    public class SubscriptionMonitoringConfiguration
    {
        public int PollingIntervalSeconds { get; set; } = 120;

        public int MinimumPollingIntervalSeconds { get; set; } = 30;

        public bool EnableAutoStart { get; set; }

        /// <summary>
        /// Throws <see cref="ArgumentOutOfRangeException"/> when the interval is below the minimum
        /// or the minimum is not positive.
        /// </summary>
        public void Validate()
        {
            if (MinimumPollingIntervalSeconds <= 0)
                throw new ArgumentOutOfRangeException(nameof(MinimumPollingIntervalSeconds), MinimumPollingIntervalSeconds, "The minimum polling interval must be positive.");
            if (PollingIntervalSeconds < MinimumPollingIntervalSeconds)
                throw new ArgumentOutOfRangeException(nameof(PollingIntervalSeconds), PollingIntervalSeconds, "The polling interval is below the minimum.");
        }
    }
}
