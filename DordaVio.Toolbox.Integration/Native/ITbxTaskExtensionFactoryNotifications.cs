/*
 * Declares the COM callbacks for changes to a task extension factory's contents. Each one receives
 * the factory as caller and the extension's name, the same string key that Add and Remove take, so
 * after an addition the name can be passed back to caller.GetData.
 */
using System;
using System.Runtime.InteropServices;


namespace DordaVio.Toolbox.Integration.Native {
	[
		ComImport,
		ComVisible(true),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
		Guid("A8FD2EC0-127E-4879-986A-E5BF33CB8B74")
	]
	internal interface ITbxTaskExtensionFactoryNotifications {
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint ExtensionAdded(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTaskExtensionFactory caller,
			[In, MarshalAs(UnmanagedType.BStr)]
			String name);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint ExtensionRemoved(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTaskExtensionFactory caller,
			[In, MarshalAs(UnmanagedType.BStr)]
			String name);
	}
}
