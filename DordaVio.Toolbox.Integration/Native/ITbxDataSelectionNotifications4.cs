/*
 * Declares the callback interface that a native data selection uses to report changes to a managed
 * listener, with one method per changed property plus Terminating. Each callback names the
 * selection that raised it, so one listener can serve several selections. PreserveSig makes the
 * listener return a raw HRESULT instead of throwing back across the COM boundary, and the methods
 * must stay in native vtable order.
 */
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
	/// <summary>
	/// Summary description for ITbxDataSelectionNotifications4.
	/// </summary>
	[ComImport, Guid("16C8A22F-B73B-4F84-A700-381BD0B0A891"),
		 InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
	internal interface ITbxDataSelectionNotifications4
	{
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint ColourChanged(
			[In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection caller,
			[In, MarshalAs(UnmanagedType.U4)] uint colour);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint OutingChanged(
			[In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection caller);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Terminating(
			[In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection caller);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint TimesChanged(
			[In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection caller);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint CaptionChanged(
			[In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection caller);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint OutingTypeChanged(
			[In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection caller);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint ShowHiddenRegionsChanged(
			[In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection caller);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint TimeRegionNavigatorChanged(
			[In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection caller);

		/// <summary>
		/// The last three callbacks pass the caller through the newer selection interfaces, so a
		/// handler can read the hidden flag, the name or the alarm flag without another
		/// QueryInterface.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint HiddenChanged(
			[In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection2 caller);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint NameChanged(
			[In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection3 caller);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint EnableRealTimePopUpAlarmsChanged(
			[In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection4 caller);
	}
}
