/*
 * Declares the fourth-version native COM data-selection interface, which managed code reads and
 * configures through a runtime callable wrapper. Every method keeps PreserveSig, so the native
 * HRESULT comes back as a uint instead of raising an exception, and callers must test it before
 * trusting any out value. Members are bound by vtable position, so their declaration order must
 * match the native layout exactly; inserting or reordering one shifts every later call onto the
 * wrong slot.
 */
using System.Runtime.InteropServices;
using DordaVio.Toolbox.Integration;
namespace DordaVio.Toolbox.Integration.Native
{
	/// <summary>
	/// Summary description for ITbxDataSelection4.
	/// </summary>
	[ComImport, Guid("4AA61D40-7CD0-4250-89A9-6C0D37E1F9AA"),
		 InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
	internal interface ITbxDataSelection4
	{
		/// <summary>
		/// Boolean values here are marshalled as 16-bit VARIANT_BOOL, where the native side writes
		/// -1 for true and 0 for false.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_RealTime([MarshalAs(UnmanagedType.VariantBool)] out bool bRealTime);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Caption([MarshalAs(UnmanagedType.BStr)] out string strCaption);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Colour([MarshalAs(UnmanagedType.U4)] out uint nColour);

		/// <summary>
		/// Start, end and offset times travel as signed 64-bit integers; this declaration fixes
		/// only their width, not their unit.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_EndTime([MarshalAs(UnmanagedType.I8)] out long nEndTime);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Navigator(
			[MarshalAs(UnmanagedType.Interface)] out ITbxTimeRegionNavigator navigator);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Outing([MarshalAs(UnmanagedType.Interface)] out ITbxOuting outing);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_StartTime([MarshalAs(UnmanagedType.I8)] out long nStartTime);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Task([MarshalAs(UnmanagedType.Interface)] out ITbxTask task);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_TimeOffset([MarshalAs(UnmanagedType.I8)] out long nTimeOffset);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_TimeOffset([In, MarshalAs(UnmanagedType.I8)] long nTimeOffset);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_TimeRegionDescription([MarshalAs(UnmanagedType.BStr)] out string strDescription);

		/// <summary>
		/// Unlike the other flags in this interface, this one is marshalled as a 4-byte Win32 BOOL,
		/// so the native slot writes a 32-bit value.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_NavigateHiddenRegions([MarshalAs(UnmanagedType.Bool)] out bool bNavigate);

		/// <summary>
		/// Sets outing, navigator, colour, time span and hidden-region display in one call, with
		/// the flags value passed as a 32-bit integer and the show flag as VARIANT_BOOL.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Configure(
			[In, MarshalAs(UnmanagedType.I4)] DSConfigureFlags flags,
			[In, MarshalAs(UnmanagedType.Interface)] ITbxOuting outing,
			[In, MarshalAs(UnmanagedType.Interface)] ITbxTimeRegionNavigator navigator,
			[In, MarshalAs(UnmanagedType.U4)] uint nColour,
			[In, MarshalAs(UnmanagedType.I8)] long nStartTime,
			[In, MarshalAs(UnmanagedType.I8)] long nEndTime,
			[In, MarshalAs(UnmanagedType.VariantBool)] bool bShowHiddenRegions);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Hidden(
			[MarshalAs(UnmanagedType.VariantBool)] out bool bHidden);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_Hidden(
			[In, MarshalAs(UnmanagedType.VariantBool)] bool bHidden);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Name(
			[MarshalAs(UnmanagedType.BStr)] out string key);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_Name(
			[In, MarshalAs(UnmanagedType.BStr)] string key);

		/// <summary>
		/// The pop-up alarm flag is read and written through two consecutive slots, with the getter
		/// first.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_EnableRealTimePopUpAlarms(
			[MarshalAs(UnmanagedType.VariantBool)] out bool bEnable);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_EnableRealTimePopUpAlarms(
			[In, MarshalAs(UnmanagedType.VariantBool)] bool bEnable);
	}
}
