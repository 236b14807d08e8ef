using System.Runtime.InteropServices;

namespace DordaVio.DataAccess
{
    /// <summary>
    /// Sequential layout with two 8-byte integers; field order must not change for marshalling.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SynchronisationData
    {
        // offset of data within the file (in microseconds)
        [MarshalAs(UnmanagedType.I8)]
        public long SecondaryTime;
        
        // timestamp of the image (in microsconds). The offset will be added to this
        // timestamp. The resulting timestamp should match the timestamps in the main 
        // PDS
        [MarshalAs(UnmanagedType.I8)]
        public long PrimaryTime;
    }
}
