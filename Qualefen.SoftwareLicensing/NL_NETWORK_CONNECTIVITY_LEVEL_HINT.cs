/*
 * Connectivity levels numbered 0 to 5 in declaration order, from unknown through none, local and
 * internet access to constrained and hidden.
 */
namespace Qualefen.SoftwareLicensing
{
    internal enum NL_NETWORK_CONNECTIVITY_LEVEL_HINT
    {
        NetworkConnectivityLevelHintUnknown = 0,
        NetworkConnectivityLevelHintNone,
        NetworkConnectivityLevelHintLocalAccess,
        NetworkConnectivityLevelHintInternetAccess,
        NetworkConnectivityLevelHintConstrainedInternetAccess,
        NetworkConnectivityLevelHintHidden
    }
}
