using System.Runtime.InteropServices;

namespace DordaVio.DataAccess
{
    /// <summary>
    /// Sequential layout and explicit 8-byte and 4-byte marshalling keep the field order and sizes
    /// fixed for native callers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MediaChannelSynchronisationData
    {
        // the local time of the host PC at the time the sync was done
        [MarshalAs(UnmanagedType.I8)]
        public long TimeStamp;
        
        // the frame offset of the first frame of the first video channel
        [MarshalAs(UnmanagedType.U4)]
        // from the start of the file
        public uint FrameCount;
    }
}
