/*
 * Declares a managed binding for a native COM interface that repeats ITbxZoomStack4's members in
 * the same order and appends one setter that hands the native object a data selection interface.
 * Each method maps to a fixed vtable slot by position, so inserting, removing or reordering any
 * declaration would send calls to the wrong native entry. Results come back as raw HRESULT values
 * in a uint, leaving error checking to every caller.
 */
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    #region ITbxZoomStack5 declaration

    /// <summary>
    /// The runtime uses this GUID for QueryInterface when a wrapper is cast to ITbxZoomStack5, and
    /// it is distinct from the GUIDs of the two earlier zoom stack interfaces.
    /// </summary>
    [ComImport, ComVisible(true), Guid("011CFE73-7DBB-4e59-8F6C-712BE06A3467")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ITbxZoomStack5
    {
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint put_Task([MarshalAs(UnmanagedType.Interface), In] DordaVio.Toolbox.Integration.Native.ITbxTask task);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint get_Task([MarshalAs(UnmanagedType.Interface)] out DordaVio.Toolbox.Integration.Native.ITbxTask task);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint get_TimeZoomStart([MarshalAs(UnmanagedType.I8)] out long nStart);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint get_TimeZoomEnd([MarshalAs(UnmanagedType.I8)] out long nEnd);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint get_DistanceZoomStart([MarshalAs(UnmanagedType.R8)] out double dStart);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint get_DistanceZoomEnd([MarshalAs(UnmanagedType.R8)] out double dEnd);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint get_IsZoomed([MarshalAs(UnmanagedType.VariantBool)] out bool bZoomed);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint get_ZoomType([MarshalAs(UnmanagedType.I4)] out ZoomType type);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint PushTimeZoom([MarshalAs(UnmanagedType.I8), In] long nStart, [MarshalAs(UnmanagedType.I8), In] long nEnd);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint PushDistanceZoom([MarshalAs(UnmanagedType.R8), In] double sStart, [MarshalAs(UnmanagedType.R8), In] double dEnd);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint PopZoom();
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint PopAllZooms();
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint SetCurrentTimeZoom([MarshalAs(UnmanagedType.I8), In] long nStart, [MarshalAs(UnmanagedType.I8), In] long nEnd);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint SetCurrentDistanceZoom([MarshalAs(UnmanagedType.R8), In] double sStart, [MarshalAs(UnmanagedType.R8), In] double dEnd);
        /// <summary>
        /// Clone hands back the copy through ITbxZoomStack rather than this interface, so a caller
        /// wanting put_ConnectedDataSelection on the copy has to cast it, which triggers another
        /// QueryInterface.
        /// </summary>
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint Clone([MarshalAs(UnmanagedType.Interface)] out DordaVio.Toolbox.Integration.Native.ITbxZoomStack clone);
        /// <summary>
        /// Terminate only reports an HRESULT, and this declaration does not release the wrapper, so
        /// the runtime callable wrapper lives until it is collected or released through
        /// Marshal.ReleaseComObject.
        /// </summary>
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint Terminate();
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint get_CanZoom([MarshalAs(UnmanagedType.VariantBool)] out bool bCanZoom);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint get_AlwaysAllowZooming([MarshalAs(UnmanagedType.VariantBool)] out bool bAlwaysAllowZooming);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint put_AlwaysAllowZooming([MarshalAs(UnmanagedType.VariantBool), In] bool bAlwaysAllowZooming);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint get_TimeSpan([MarshalAs(UnmanagedType.I8)] out long nTimeSpan);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint get_DistanceSpan([MarshalAs(UnmanagedType.R8)] out double dDistanceSpan);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint get_LockCursor([MarshalAs(UnmanagedType.VariantBool)] out bool bLockCursor);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint put_LockCursor([MarshalAs(UnmanagedType.VariantBool), In] bool bLockCursor);
        /// <summary>
        /// The data selection crosses as an interface pointer, so the native side receives a COM
        /// reference to the object behind dataSelection, and passing null sends a null pointer.
        /// </summary>
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint put_ConnectedDataSelection([MarshalAs(UnmanagedType.Interface), In] DordaVio.Toolbox.Integration.Native.ITbxDataSelection dataSelection);
    };

    #endregion
}
