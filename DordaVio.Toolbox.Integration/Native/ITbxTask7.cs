/*
 * Declares the COM interface through which managed code reads and changes a task: its data
 * selections, cursor, datum, name, colour, autoupdate and external-load settings, region finder,
 * comparison flag, playback controller and zoom stack. Every method is PreserveSig, so the native
 * HRESULT comes back as a plain uint instead of being thrown as an exception, and values travel
 * through out parameters. Configure changes many of these settings in one call and hands back the
 * resulting data selections.
 */
using System;
using System.Runtime.InteropServices;


namespace DordaVio.Toolbox.Integration.Native {
	/// <summary>
	/// The CLR lays out a ComImport interface's vtable only from the members declared on it, in
	/// declaration order, and adds no slots for the base interface. This list must therefore match
	/// the native slot order exactly, and inserting, removing or reordering a member sends every
	/// later call to the wrong native method.
	/// </summary>
	[
   ComImport,
   Guid("A83C5ABD-C22E-44CD-8D4A-2F1C7C62CD00"),
   ComVisible(true),
   InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
	]
	internal interface ITbxTask7 : ITbxTask6 {
		/// <summary>
		/// No exception is raised on failure, so a result with its high bit set means activeDS must
		/// not be used.
		/// </summary>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_ActiveDataSelection(
			 [MarshalAs(UnmanagedType.Interface)]
			 out ITbxDataSelection activeDS);
		/// <summary>
		/// Selects the active data selection by int index, while get_ActiveDataSelection returns
		/// the selection itself as an interface.
		/// </summary>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_ActiveDataSelectionIndex(
			 [In][MarshalAs(UnmanagedType.I4)]
			 int nActiveDS);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_ADM(
			 [MarshalAs(UnmanagedType.Interface)]
			 out ITbxADM adm);
		/// <summary>
		/// The callee allocates the BSTR, and the marshaler copies it into a managed string and
		/// frees it.
		/// </summary>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Name(
			 [MarshalAs(UnmanagedType.BStr)]
			 out String strName);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Colour(
			 [MarshalAs(UnmanagedType.U4)]
			 out uint nColour);
		/// <summary>
		/// VariantBool is a 16-bit VARIANT_BOOL in which true is -1 and false is 0, not a 4-byte
		/// Win32 BOOL.
		/// </summary>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_AutoMoveEnabled(
			 [MarshalAs(UnmanagedType.VariantBool)]
			 out bool bAutoMoveEnabled);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_AutoMoveEnabled(
			 [In][MarshalAs(UnmanagedType.VariantBool)]
			 bool bAutoMoveEnabled);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_AutoupdateAction(
			 out TAutoupdateAction autoupdateAction);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_AutoupdateEnabled(
			 [MarshalAs(UnmanagedType.VariantBool)]
			 out bool bAutoupdateEnabled);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_AutoupdateSource(
			 [MarshalAs(UnmanagedType.BStr)]
			 out String strSource);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_AutoupdateTarget(
			 [MarshalAs(UnmanagedType.Interface)]
			 out ITbxDataSelection targetDS);
		/// <summary>
		/// The cursor is 64 bits wide in both directions, the same width CursorTimeChanged in
		/// ITbxTaskNotifications5 delivers.
		/// </summary>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Cursor(
			 [MarshalAs(UnmanagedType.I8)]
			 out long nCursor);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_Cursor(
			 [In][MarshalAs(UnmanagedType.I8)]
			 long nCursor);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Description(
			 [MarshalAs(UnmanagedType.BStr)]
			 out String strDescription);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_DataSelections(
			 [MarshalAs(UnmanagedType.Interface)]
			 out ITbxDataSelections dataSelections);
		/// <summary>
		/// The datum is reported here as an int, whereas DatumChanged in ITbxTaskNotifications5
		/// passes it as an ITbxDataSelection.
		/// </summary>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Datum(
			 [MarshalAs(UnmanagedType.I4)]
			 out int nDatum);
		/// <summary>
		/// Both enum arguments are marshaled as 32-bit ints. anRemove is passed by reference as a
		/// SAFEARRAY of 32-bit ints, and the data selections come back as a SAFEARRAY of interfaces
		/// that becomes a new managed array.
		/// </summary>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Configure(
			 [In][MarshalAs(UnmanagedType.I4)]
			 TConfigureFlags nFlags,
			 [In, MarshalAs(UnmanagedType.SafeArray)]
			 ref Int32[] anRemove,
			 [In][MarshalAs(UnmanagedType.I4)]
			 int nNew,
			 [In][MarshalAs(UnmanagedType.I4)]
			 int nDatum,
			 [In][MarshalAs(UnmanagedType.BStr)]
			 String strName,
			 [In][MarshalAs(UnmanagedType.BStr)]
			 String strDescription,
			 [In][MarshalAs(UnmanagedType.U4)]
			 uint nColour,
			 [In][MarshalAs(UnmanagedType.BStr)]
			 String strAutoupdateSource,
			 [In][MarshalAs(UnmanagedType.I4)]
			 int nAutoupdateTargetIndex,
			 [In][MarshalAs(UnmanagedType.VariantBool)]
			 bool bAutoupdateEnabled,
			 [In][MarshalAs(UnmanagedType.I4)]
			 TAutoupdateAction nAutoupdateAction,
			 [MarshalAs(UnmanagedType.SafeArray)]
			 out ITbxDataSelection[] dataSelections);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint QueryAddDataSelections(
			 [MarshalAs(UnmanagedType.VariantBool)]
			 out bool bCanAdd);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint QueryMaxDataSelections(
			 [MarshalAs(UnmanagedType.I4)]
			 out int nMax);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_DefaultTimeRegion(
			 [MarshalAs(UnmanagedType.I4)]
			 out TDefaultTimeRegion defaultRegion);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_DefaultTimeRegion(
			 [In][MarshalAs(UnmanagedType.I4)]
			 TDefaultTimeRegion defaultRegion);
		/// <summary>
		/// The SAFEARRAY is copied into a new managed Int32 array, so changing that array does not
		/// reorder the task's selections.
		/// </summary>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_DataSelectionsSortOrder(
			 [MarshalAs(UnmanagedType.SafeArray)]
			 out Int32[] aSortOrder);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_PlaybackController(
			 [MarshalAs(UnmanagedType.Interface)]
			 out ITbxPlaybackController dataSelections);
		/// <summary>
		/// The region finder is identified by a GUID, read through an out parameter here and
		/// written by value as a 16-byte struct by put_RegionFinder.
		/// </summary>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_RegionFinder(
			 [Out]
			 out Guid idRegionFinder);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_RegionFinder(
			 [In]
			 Guid idRegionFinder);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_IsComparisonTask(
			 [MarshalAs(UnmanagedType.VariantBool)]
			 out bool bIsComparisonTask);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_IsComparisonTask(
			 [In][MarshalAs(UnmanagedType.VariantBool)]
			 bool bIsComparisonTask);
		/// <summary>
		/// This parameter is an out parameter, so the caller receives the enum value through it.
		/// </summary>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_ExternalLoadAction(
			 [Out]
			 out ExternalLoadAction eAction);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_ExternalLoadAction(
			 [In]
			 ExternalLoadAction eAction);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_ExternalLoadTargetIndex(
			 [MarshalAs(UnmanagedType.I4)]
			 out int nIndex);
		/// <summary>
		/// The target is chosen by int index, like put_ActiveDataSelectionIndex and Configure's
		/// nAutoupdateTargetIndex.
		/// </summary>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_ExternalLoadTargetIndex(
			 [In][MarshalAs(UnmanagedType.I4)]
			 int nIndex);
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_ZoomStack(
			 [MarshalAs(UnmanagedType.Interface)]
			 out ITbxZoomStack stack);
	}
}
