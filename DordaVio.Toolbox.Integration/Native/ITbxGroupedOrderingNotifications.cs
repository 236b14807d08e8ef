/*
 * Declares a COM callback that receives the ordering object whose mode has changed. The handler's
 * HRESULT is returned as a UInt32 rather than thrown.
 */
using System;
using System.Runtime.InteropServices;
namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("4A641D39-CFBC-48DC-8C68-24E3BD69D179")]
    [ComVisible(true)]
    interface ITbxGroupedOrderingNotifications
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 OrderingModeChanged([In, MarshalAs(UnmanagedType.Interface)]
							    ITbxGroupedOrdering ordering);
     }
}
