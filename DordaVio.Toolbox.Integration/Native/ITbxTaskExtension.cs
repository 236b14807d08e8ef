/*
 * Declares the COM interface that ties an extension to a task: get_Task returns the ITbxTask it
 * holds, and put_Task sets it, each returning its HRESULT as a uint.
 */
using System;
using System.Runtime.InteropServices;


namespace DordaVio.Toolbox.Integration.Native {
	[
		ComImport,
		ComVisible(true),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
		Guid("4DE81A1F-9F33-48B8-B568-AD292716AE0F")
	]
	internal interface ITbxTaskExtension {
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Task(
			[MarshalAs(UnmanagedType.Interface)]
			out ITbxTask task);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_Task(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTask task);
	}
}
