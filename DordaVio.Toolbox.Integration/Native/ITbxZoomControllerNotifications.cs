using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native {
    /// <summary>
    /// Callback set implemented by subscribers. The declaration order is the vtable layout the
    /// native side expects, so it must stay as written. Results come back as raw HRESULTs, and a
    /// failure code is not raised as an exception.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("B9855254-719E-41a3-AABF-B23A1B85B2D6"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxZoomControllerNotifications
    {
        /// <summary>
        /// Sent to subscribers when the zoom changes.
        /// </summary>
        /// <param name="tStart">The start.</param>
        /// <param name="tEnd">The end.</param>
        /// <returns>Result.</returns>
        [return: MarshalAs(UnmanagedType.U4)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint ZoomTimesChanged(
            [In][MarshalAs(UnmanagedType.I8)] long tStart,
            [In][MarshalAs(UnmanagedType.I8)] long tEnd);

        /// <summary>
        /// Called when the object is being deactivated or destroyed, so that subscribers remove themselves.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U4)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint StopTrackingZoomChanges(); 
    }
}
