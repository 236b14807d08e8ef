/*
 * Declares the fourth-version dongle interface, with the same seven members in the same order as
 * ITbxDongle3 plus a Remote flag in the next slot. It is likewise obsolete with error set, so code
 * that names it does not compile, and each call returns its HRESULT through PreserveSig.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
	/// <summary>
	/// Summary description for ITbxDongle4.
	/// </summary>
	[ComImport, Guid("692E389D-121D-4f7d-9EB2-FFC96B0714C0"),
		 InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Obsolete
			("ITbxLicensing should be used", true), ComVisible(true)]
	internal interface ITbxDongle4
	{
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_State([MarshalAs(UnmanagedType.U4)] out DongleState state);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Caption(
			[MarshalAs(UnmanagedType.BStr)] out string caption);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_ExpiryDays([MarshalAs(UnmanagedType.I4)] out int days);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_State2([MarshalAs(UnmanagedType.U4)] out DongleState state);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Realtime(
			[MarshalAs(UnmanagedType.VariantBool)] out bool realtime);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_ExpiryStatusMessage(
			[MarshalAs(UnmanagedType.BStr)] out string message);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_WarningMessage(
			[MarshalAs(UnmanagedType.BStr)] out string message);

		/// <summary>
		/// Remote is read as a 4-byte Win32 BOOL, whereas Realtime above uses the 16-bit
		/// VARIANT_BOOL.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Remote(
			[MarshalAs(UnmanagedType.Bool)] out bool remote);
	}
}
