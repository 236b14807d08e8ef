/*
 * Declares a managed binding for a native COM interface whose methods get and set a task, read and
 * change time bounds held as 64-bit integers and distance bounds held as doubles, and read several
 * flags. The runtime dispatches each call by vtable slot, so the declared order of methods, not
 * their names, decides which native entry each one reaches. Every method returns the native
 * HRESULT as a uint instead of throwing, so callers have to test the result themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    #region ITbxZoomStack3 declaration

    /// <summary>
    /// Casting a runtime callable wrapper to this interface makes the runtime query the object for
    /// this GUID, and a direct cast fails with InvalidCastException when the object does not
    /// support it.
    /// </summary>
    [ComImport, ComVisible(true), Guid("433F7E47-35EB-4dd6-97D5-857D91297806")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ITbxZoomStack3
    {
        /// <summary>
        /// PreserveSig keeps the HRESULT as the return value, so zero means success and failures
        /// have the high bit set, for example 0x80004005 (E_FAIL).
        /// </summary>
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
        /// <summary>
        /// VariantBool marshals a 16-bit VARIANT_BOOL, where the native side writes -1 for true and
        /// 0 for false.
        /// </summary>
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
        /// The copy comes back typed as ITbxZoomStack, so reaching these members on it needs a
        /// cast, which goes through QueryInterface again.
        /// </summary>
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
    };

    #endregion
};
