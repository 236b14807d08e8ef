/*
 * Declares a COM store of task extensions keyed by name: get_Names lists the keys, GetData looks
 * one up, Add stores an extension under a name, and Remove drops it.
 */
using System;
using System.Runtime.InteropServices;


namespace DordaVio.Toolbox.Integration.Native {
	[
		ComImport,
		ComVisible(true),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
		Guid("37BC514A-C5D1-47f1-8A42-7A2D88D6FF7D")
	]
	internal interface ITbxTaskExtensionFactory {
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Names(
			[MarshalAs(UnmanagedType.Interface)]
			out ITbxDataNames names);
		/// <summary>
		/// Because of PreserveSig, extension is meaningful only when the returned HRESULT signals
		/// success, so callers check the result before using it.
		/// </summary>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint GetData(
			[In][MarshalAs(UnmanagedType.BStr)]
			String strName,
			[MarshalAs(UnmanagedType.Interface)]
			out ITbxTaskExtension extension);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Add(
			[In, MarshalAs(UnmanagedType.BStr)]
			String strName,
			[In, MarshalAs(UnmanagedType.Interface)]
			ITbxTaskExtension extension);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Remove(
			[In, MarshalAs(UnmanagedType.BStr)]
			String strName);
	}
}
