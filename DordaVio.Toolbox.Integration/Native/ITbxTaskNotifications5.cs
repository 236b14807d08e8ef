/*
 * Declares the COM callback set for task events: each method receives the task that raised it and
 * returns a uint HRESULT. DatumChanged also passes the new datum as an ITbxDataSelection, and
 * CursorTimeChanged passes the new cursor time as a 64-bit integer. As with any ComImport
 * interface, the declaration order fixes the native vtable slots, so reordering the methods shifts
 * every later callback.
 */
using System;
using System.Runtime.InteropServices;


namespace DordaVio.Toolbox.Integration.Native {
	[
    ComImport,
    Guid("9711ED44-3D7D-4A91-9F2F-828155221317"),
    ComVisible(true),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
	]
	internal interface ITbxTaskNotifications5 {
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint ActiveDataSelectionChanged(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTask caller);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint DatumChanged(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTask caller,
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxDataSelection newDatum);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint DataSelectionsChanged(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTask caller);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint NameChanged(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTask caller);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint ColourChanged(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTask caller);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint DescriptionChanged(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTask caller);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint AutoupdateChanged(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTask caller);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint AutomoveChanged(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTask caller);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Terminating(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTask caller);
		/// <summary>
		/// nNewTime has the same 64-bit width as the value returned by ITbxTask7.get_Cursor.
		/// </summary>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint CursorTimeChanged(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTask caller,
			[In][MarshalAs(UnmanagedType.I8)]
			long nNewTime);
		/// <summary>
		/// From here on, caller is typed as ITbxTask2, ITbxTask3 or ITbxTask4 rather than ITbxTask.
		/// The marshaler wraps the incoming pointer as that declared interface, so a handler can
		/// call its members without a cast.
		/// </summary>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint DefaultTimeRegionChanged(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTask2 caller);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint DataSelectionsOrderChanged(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTask3 caller);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint AutoupdateDone(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTask3 caller);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint RegionFinderChanged(
			[In][MarshalAs(UnmanagedType.Interface)]
			ITbxTask4 caller);
	}
}
