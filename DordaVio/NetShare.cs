/*
 * Lists the share names a server exposes by calling NetShareEnum at level 0. That call returns an
 * array of SHARE_INFO_0 records in a buffer the API allocates. The records are copied out one at a
 * time by stepping a pointer by the struct size, and the buffer is then released with
 * NetApiBufferFree.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace DordaVio
{
    // Utility to enumerate the shares of a server
    // http://pinvoke.net/default.aspx/netapi32.netshareenum
    public static class NetShare
    {
        private const uint MAX_PREFERRED_LENGTH = 0xFFFFFFFF;
        private const int NERR_Success = 0;

        public static string[] EnumerateShares(string server)
        {
            List<string> shares = new List<string>();

            int entriesRead = 0;
            int totalEntries = 0;
            int resumeHandle = 0;

            int nStructSize = Marshal.SizeOf(typeof(SHARE_INFO_0));

            IntPtr bufPtr = IntPtr.Zero;

            int ret = NetShareSafeNativeMethods.NetShareEnum(new StringBuilder(server), 0, ref bufPtr, MAX_PREFERRED_LENGTH, ref entriesRead, ref totalEntries, ref resumeHandle);

            // Any other return code gives an empty array, so a failed call looks the same as a
            // server with no shares.
            if (ret == NERR_Success)
            {
                IntPtr currentPtr = bufPtr;

                for (int i = 0; i < entriesRead; i++)
                {
                    SHARE_INFO_0 shareInfo = (SHARE_INFO_0)Marshal.PtrToStructure(currentPtr, typeof(SHARE_INFO_0));

                    shares.Add(shareInfo.shi0_netname);

                    currentPtr = new IntPtr(currentPtr.ToInt64() + nStructSize);
                }

                NetShareSafeNativeMethods.NetApiBufferFree(bufPtr);
            }

            return shares.ToArray();
        }
    }
}
