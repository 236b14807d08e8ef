/*
 * Declares a COM interface that exposes a read/write ordering mode as a 32-bit unsigned value.
 * Because there is no PreserveSig, a failing HRESULT from get or set is thrown as an exception.
 */
using System;
using System.Runtime.InteropServices;
namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("E5B71837-CDC8-41D0-B4D7-6F474B9C7BC5")]
    [ComVisible(true)]
    interface ITbxGroupedOrdering
    {
        OrderingMode OrderingMode 
		{
			[return: MarshalAs(UnmanagedType.U4)]
			get;
			[param: In, MarshalAs(UnmanagedType.U4)]
			set;
		}
    }
}
