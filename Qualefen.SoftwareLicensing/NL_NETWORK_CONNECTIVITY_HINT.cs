/*
 * Holds a connectivity level, a cost hint and three limit and roaming flags. Sequential layout
 * keeps the fields in declaration order for native marshalling.
 */
using System.Runtime.InteropServices;

namespace Qualefen.SoftwareLicensing
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct NL_NETWORK_CONNECTIVITY_HINT
    {
        public NL_NETWORK_CONNECTIVITY_LEVEL_HINT ConnectivityLevel;
        public NL_NETWORK_CONNECTIVITY_COST_HINT ConnectivityCost;

        public bool ApproachingDataLimit;
        public bool OverDataLimit;
        public bool Roaming;
    }
}
