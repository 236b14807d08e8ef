/*
 * Network cost hints, numbered 0 to 3 in declaration order, used by NL_NETWORK_CONNECTIVITY_HINT.
 */
namespace Qualefen.SoftwareLicensing
{
    internal enum NL_NETWORK_CONNECTIVITY_COST_HINT
    {
        NetworkConnectivityCostHintUnknown = 0,
        NetworkConnectivityCostHintUnrestricted,
        NetworkConnectivityCostHintFixed,
        NetworkConnectivityCostHintVariable,
    }
}
