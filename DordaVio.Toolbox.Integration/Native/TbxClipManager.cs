/*
 * Declares three COM interfaces of a native clip manager: one for window, clock, aspect ratio,
 * mute and event handling, a second that repeats all of the first one's slots and adds a clip
 * count and per-clip time extents, and a notification interface whose ClipsChanged receives the
 * first interface as its caller. Every method uses PreserveSig and returns its HRESULT as a uint,
 * so no failure turns into an exception. All three are IUnknown-based, so declaration order, not
 * method names, decides which native method each call reaches.
 */
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// The Guid is the IID the runtime uses to query the native object when a managed reference is
    /// cast to this interface, so it must match the native definition exactly; otherwise the cast
    /// fails with InvalidCastException.
    /// </summary>
    [ComImport]
    [System.Runtime.InteropServices.ComVisible(true)]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("6925BF6F-DEB9-4421-9D02-D4D57D25D960")]
    internal interface ITbxClipManager
    {
        /// <summary>
        /// Window handles cross as signed 32-bit integers here and in put_Window and
        /// SetNotifyWindow, so a handle converted from an IntPtr has to fit in 32 bits.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Window([MarshalAs(UnmanagedType.I4)] out System.Int32 phWnd);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Window([MarshalAs(UnmanagedType.I4), In] System.Int32 hWnd);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint OnWindowSize();

        /// <summary>
        /// The clock is typed as object; a caller casts it to the interface it needs, and that cast
        /// makes the runtime query the native object for that interface.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Clock([MarshalAs(UnmanagedType.Interface)] out System.Object ppClock);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Clock([MarshalAs(UnmanagedType.Interface), In] Object pClock);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint StartAt([MarshalAs(UnmanagedType.I8), In] System.Int64 tStart);

        /// <summary>
        /// The aspect and mute flags use VariantBool, a 16-bit value where true is -1 and false is
        /// 0, while get_DistanceMode uses Bool, a 32-bit value where any nonzero value is true; the
        /// marshaler turns each into a managed bool, so the width declared must match what the
        /// native side writes.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_KeepAspectRatio([MarshalAs(UnmanagedType.VariantBool)] out System.Boolean pvbKept);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_KeepAspectRatio([MarshalAs(UnmanagedType.VariantBool), In] System.Boolean vbKeep);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Mute([MarshalAs(UnmanagedType.VariantBool)] out System.Boolean pvbMuted);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Mute([MarshalAs(UnmanagedType.VariantBool), In] System.Boolean vbMute);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DistanceMode([MarshalAs(UnmanagedType.Bool)] out bool pvbDistanceMode);

        /// <summary>
        /// lpInstance is passed by reference, so the native side receives the address of the
        /// caller's Int32, which is pinned only for the duration of the call.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint SetNotifyWindow([MarshalAs(UnmanagedType.I4), In] System.Int32 hWnd, [MarshalAs(UnmanagedType.I4), In] System.Int32 nMessage,
                             [MarshalAs(UnmanagedType.I4), In] ref System.Int32 lpInstance);

        /// <summary>
        /// GetEvent returns the event code and two parameters through out values and takes its
        /// timeout as a signed 32-bit integer; FreeEventParams accepts three values of the same
        /// types in the same order.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetEvent([MarshalAs(UnmanagedType.I4)] out System.Int32 pEvent, [MarshalAs(UnmanagedType.I4)] out System.Int32 pParam1, 
                      [MarshalAs(UnmanagedType.I4)] out System.Int32 pParam2, [MarshalAs(UnmanagedType.I4), In] System.Int32 nTimeout );

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint FreeEventParams([MarshalAs(UnmanagedType.I4), In] System.Int32 lEvent, [MarshalAs(UnmanagedType.I4), In] System.Int32 lParam1, [MarshalAs(UnmanagedType.I4), In] System.Int32 lParam2);
    }

    /// <summary>
    /// Every ITbxClipManager slot is repeated here in identical order ahead of the two new methods,
    /// because a C# interop interface that inherited them would not place the base methods in its
    /// own vtable. It has its own IID, so reaching it takes a separate cast.
    /// </summary>
    [ComImport]
    [System.Runtime.InteropServices.ComVisible(true)]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("2D7F17F6-6CDC-4B83-87EB-2155A4C86F68")]
    internal interface ITbxClipManager2
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Window([MarshalAs(UnmanagedType.I4)] out System.Int32 phWnd);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Window([MarshalAs(UnmanagedType.I4), In] System.Int32 hWnd);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint OnWindowSize();

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Clock([MarshalAs(UnmanagedType.Interface)] out System.Object ppClock);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Clock([MarshalAs(UnmanagedType.Interface), In] Object pClock);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint StartAt([MarshalAs(UnmanagedType.I8), In] System.Int64 tStart);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_KeepAspectRatio([MarshalAs(UnmanagedType.VariantBool)] out System.Boolean pvbKept);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_KeepAspectRatio([MarshalAs(UnmanagedType.VariantBool), In] System.Boolean vbKeep);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Mute([MarshalAs(UnmanagedType.VariantBool)] out System.Boolean pvbMuted);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Mute([MarshalAs(UnmanagedType.VariantBool), In] System.Boolean vbMute);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DistanceMode([MarshalAs(UnmanagedType.Bool)] out bool pvbDistanceMode);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint SetNotifyWindow([MarshalAs(UnmanagedType.I4), In] System.Int32 hWnd, [MarshalAs(UnmanagedType.I4), In] System.Int32 nMessage,
                             [MarshalAs(UnmanagedType.I4), In] ref System.Int32 lpInstance);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetEvent([MarshalAs(UnmanagedType.I4)] out System.Int32 pEvent, [MarshalAs(UnmanagedType.I4)] out System.Int32 pParam1,
                      [MarshalAs(UnmanagedType.I4)] out System.Int32 pParam2, [MarshalAs(UnmanagedType.I4), In] System.Int32 nTimeout);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint FreeEventParams([MarshalAs(UnmanagedType.I4), In] System.Int32 lEvent, [MarshalAs(UnmanagedType.I4), In] System.Int32 lParam1, [MarshalAs(UnmanagedType.I4), In] System.Int32 lParam2);

        /// <summary>
        /// The clip count is a signed 32-bit integer, and GetClipTimeExtents takes a clip number
        /// nClip of the same type and returns a start and an end as 64-bit values through out
        /// parameters.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ClipCount([MarshalAs(UnmanagedType.I4)] out System.Int32 plCount);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetClipTimeExtents([MarshalAs(UnmanagedType.I4), In] System.Int32 nClip,
                                [MarshalAs(UnmanagedType.I8)] out System.Int64 ptStart,
                                [MarshalAs(UnmanagedType.I8)] out System.Int64 ptEnd);
    }

    /// <summary>
    /// ClipsChanged passes in an ITbxClipManager as caller, which the runtime wraps so the managed
    /// implementation can call back through it.
    /// </summary>
    [ComImport]
    [System.Runtime.InteropServices.ComVisible(true)]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("82055D37-9270-4383-B1FE-1669C6091083")]
    internal interface ITbxClipManagerNotifications
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ClipsChanged([MarshalAs(UnmanagedType.Interface), In] ITbxClipManager caller);
    }
}
