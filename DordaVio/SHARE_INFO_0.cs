using System.Runtime.InteropServices;

namespace DordaVio
{
    /// <summary>
    /// Level 0 share information returned by NetShareEnum: the share name only.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct SHARE_INFO_0
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string shi0_netname;
    }
}
