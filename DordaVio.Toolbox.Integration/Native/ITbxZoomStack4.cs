/*
 * Declares a managed binding for a native COM interface with the same members, in the same order,
 * as ITbxZoomStack3, plus a getter and setter for a cursor lock flag appended at the end. Because
 * calls are resolved by vtable slot, the shared members must stay in exactly this sequence and the
 * two new ones must stay last. Every call returns the raw HRESULT as a uint rather than throwing,
 * so a zero result is success and any value with the high bit set is a failure the caller must
 * check.
 */
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    #region ITbxZoomStack4 declaration

    /// <summary>
    /// This GUID differs from ITbxZoomStack3's, so the runtime treats the two as separate
    /// interfaces and queries the object for each one on its own, and an object that supports only
    /// the older interface fails a cast to this one.
    /// </summary>
    [ComImport, ComVisible(true), Guid("A157DE8E-1413-452c-8F5A-1BF287DCC5FF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ITbxZoomStack4
    {
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint put_Task([MarshalAs(UnmanagedType.Interface), In] DordaVio.Toolbox.Integration.Native.ITbxTask task);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint get_Task([MarshalAs(UnmanagedType.Interface)] out DordaVio.Toolbox.Integration.Native.ITbxTask task);
        /// <summary>
        /// Time bounds cross the boundary as 8-byte signed integers, while the distance bounds
        /// below cross as 8-byte doubles, so a type of a different size here would misread the
        /// value the native side writes.
        /// </summary>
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
        /// <summary>
        /// The enum is marshalled as a 4-byte integer, so ZoomType's underlying values must match
        /// the numbers the native side writes.
        /// </summary>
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
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint Clone([MarshalAs(UnmanagedType.Interface)] out DordaVio.Toolbox.Integration.Native.ITbxZoomStack clone);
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
        /// <summary>
        /// Both LockCursor accessors use VARIANT_BOOL, a 16-bit value where true is -1, rather than
        /// a 4-byte Win32 BOOL.
        /// </summary>
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint get_LockCursor([MarshalAs(UnmanagedType.VariantBool)] out bool bLockCursor);
        [PreserveSig] [return: MarshalAs(UnmanagedType.U4)]
        uint put_LockCursor([MarshalAs(UnmanagedType.VariantBool), In] bool bLockCursor);
    };

    #endregion
}
