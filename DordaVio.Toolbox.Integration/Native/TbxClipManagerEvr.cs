/*
 * Declares the COM interfaces of a native clip manager that exposes a render location and a render
 * surface and has no window methods, plus two notification interfaces whose callbacks receive that
 * manager as their caller. ITbxClipManagerEvr carries clock, start, mute, distance-mode and
 * clip-extent methods with the same marshaling as ITbxClipManager2. It is still a separate
 * interface with its own IID and slot order, so it cannot stand in for either of those. As
 * elsewhere, every method returns its HRESULT as a uint.
 */
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [System.Runtime.InteropServices.ComVisible(true)]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("78E733EA-220E-4BC6-AEFE-4ADDC2A96F35")]
    internal interface ITbxClipManagerEvr
    {
        /// <summary>
        /// Arguments go in the order top, left, width, height, each a signed 32-bit integer; only
        /// their position reaches the native side, so callers must keep that order.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint SetRenderLocation([MarshalAs(UnmanagedType.I4), In] System.Int32 nTop, [MarshalAs(UnmanagedType.I4), In] System.Int32 nLeft,
                               [MarshalAs(UnmanagedType.I4), In] System.Int32 nWidth, [MarshalAs(UnmanagedType.I4), In] System.Int32 nHeigh);

        /// <summary>
        /// The surface comes back as a raw IntPtr that the runtime does not wrap, so no reference
        /// is added or released for it on the managed side and its lifetime is left to the caller
        /// and the native object.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_RenderSurface(out IntPtr surface);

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
        uint get_Mute([MarshalAs(UnmanagedType.VariantBool)] out System.Boolean pvbMuted);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Mute([MarshalAs(UnmanagedType.VariantBool), In] System.Boolean vbMute);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DistanceMode([MarshalAs(UnmanagedType.Bool)] out bool pvbDistanceMode);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ClipCount([MarshalAs(UnmanagedType.I4)] out System.Int32 plCount);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetClipTimeExtents([MarshalAs(UnmanagedType.I4), In] System.Int32 nClip,
                                [MarshalAs(UnmanagedType.I8)] out System.Int64 ptStart,
                                [MarshalAs(UnmanagedType.I8)] out System.Int64 ptEnd);
    }


    [ComImport]
    [System.Runtime.InteropServices.ComVisible(true)]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("E6C7AFBA-4BE6-46D5-B9F3-545F78D8D225")]
    internal interface ITbxClipManagerEVRNotifications
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint PresentFrame([MarshalAs(UnmanagedType.Interface), In] ITbxClipManagerEvr caller);
    }

    /// <summary>
    /// PresentFrame keeps the first slot and ClipsChanged follows it; unlike
    /// ITbxClipManagerNotifications, this ClipsChanged receives an ITbxClipManagerEvr as caller.
    /// </summary>
    [ComImport]
    [System.Runtime.InteropServices.ComVisible(true)]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("41B2D372-1623-4994-810E-CA97D4AC897F")]
    internal interface ITbxClipManagerEVRNotifications2
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint PresentFrame([MarshalAs(UnmanagedType.Interface), In] ITbxClipManagerEvr caller);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ClipsChanged([MarshalAs(UnmanagedType.Interface), In] ITbxClipManagerEvr caller);
    }

}
