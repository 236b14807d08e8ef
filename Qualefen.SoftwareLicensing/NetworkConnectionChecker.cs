using System;
using System.Runtime.InteropServices;

namespace Qualefen.SoftwareLicensing
{
    /// <summary>
    /// Provides methods to check network connection metering status.
    /// </summary>
    public static class NetworkConnectionChecker
    {
        /// <summary>
        /// Enum value specifying no error during network connection hint retrieval.
        /// </summary>
        private const uint s_noError = 0;

        /// <summary>
        /// Enum value specifying network connection hint is not supported on the current system.
        /// </summary>
        private const uint s_errorNotSupported = 50;

        /// <summary>
        /// Gets network connectivity hint that determines whether a metered connection is available.
        /// </summary>
        /// <param name="pConnectivityHint">Receives the value of the network connectivity hint.</param>
        /// <returns>If the function succeeds, the return value is <see cref="s_noError"/>.  Otherwise, error code <see cref="s_errorNotSupported"/>.</returns>
        [DllImport("iphlpapi.dll", EntryPoint = "GetNetworkConnectivityHint")]
        private static extern uint GetNetworkConnectivityHint(out NL_NETWORK_CONNECTIVITY_HINT pConnectivityHint);

        /// <summary>
        /// Checks if the current network connection is metered.
        /// </summary>
        /// <param name="logger">Optional action to write log messages.</param>
        /// <returns><c>true</c> if the connection is metered; otherwise, <c>false</c>.</returns>
        public static bool IsMeteredConnection(Action<string> logger = null)
        {
            var isMetered = false;

            try
            {
                // A missing entry point, as on older Windows, throws EntryPointNotFoundException,
                // which the catch below turns into "not metered".
                var result = GetNetworkConnectivityHint(out var connectivityHint);

                if (result != s_noError)
                {
                    if (result == s_errorNotSupported)
                    {
                        logger?.Invoke("Network connectivity hint is not supported on this system");
                    }
                    else
                    {
                        logger?.Invoke($"Error getting network connectivity hint: 0x{result:X}");
                    }

                    // Any failure to read the hint reports the connection as unmetered, so callers
                    // will proceed with network use.
                    return false;
                }

                // The cost field is cast to the hint enum, so values outside the named members
                // fall to the default branch.
                var cost = (NL_NETWORK_CONNECTIVITY_COST_HINT)connectivityHint.ConnectivityCost;

                switch (cost)
                {
                    case NL_NETWORK_CONNECTIVITY_COST_HINT.NetworkConnectivityCostHintUnrestricted: // Unlimited cost
                        isMetered = false;
                        break;
                    // Both capped plan types count as metered. Unknown and unrestricted costs do
                    // not.
                    case NL_NETWORK_CONNECTIVITY_COST_HINT.NetworkConnectivityCostHintFixed: // Fixed data limitation
                    case NL_NETWORK_CONNECTIVITY_COST_HINT.NetworkConnectivityCostHintVariable: // Variable data limitation
                        isMetered = true;
                        break;
                    default:
                        isMetered = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                logger?.Invoke($"Failed to get network connectivity hint: {ex.Message}");
            }

            return isMetered;
        }
    }
}
