/*
 * Declares the netapi32 entry points used to enumerate shares and manage their buffers. The
 * private constructor keeps the class from being instantiated, and SuppressUnmanagedCodeSecurity
 * skips the runtime security stack walk on each call.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace DordaVio
{
    [SuppressUnmanagedCodeSecurity]
    internal class NetShareSafeNativeMethods
    {
        private NetShareSafeNativeMethods()
        { }

        [DllImport("netapi32.dll", SetLastError = true)]
        internal static extern Int32 NetApiBufferAllocate(int ByteCount, IntPtr Buffer);

        [DllImport("Netapi32.dll", SetLastError = true)]
        internal static extern int NetApiBufferFree(IntPtr Buffer);

        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
        internal static extern Int32 NetShareEnum(StringBuilder ServerName, int level, ref IntPtr bufPtr, uint prefmaxlen, ref int entriesread, ref int totalentries, ref int resume_handle);
    }
}
