/*
 * Declares a single COM callback, DataChanged, which hands over the ITbxTaskExtension whose data
 * changed and returns a uint HRESULT.
 */
using System;
using System.Runtime.InteropServices;


namespace DordaVio.Toolbox.Integration.Native {
	[
		ComImport,
		ComVisible(true),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
		Guid("FEFD20B0-1F0F-48DA-8992-C6CF894AFF44")
	]
	internal interface ITbxTaskExtensionNotifications {
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint DataChanged(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTaskExtension caller);
	}
}
