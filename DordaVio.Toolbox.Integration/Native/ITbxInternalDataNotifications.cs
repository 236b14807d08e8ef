/*
 * Declares a COM callback that receives the data object whose state is changing. It returns an
 * HRESULT as a UInt32.
 */
using System;
using System.Runtime.InteropServices;
namespace DordaVio.Toolbox.Integration.Native
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("773D28D0-8124-459d-8F02-B1CF228112D9")]
	[ComVisible(true)]
	interface ITbxInternalDataNotifications
	{
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 StateChanging([In, MarshalAs(UnmanagedType.Interface)] 
							    ITbxData caller);
	}
}
