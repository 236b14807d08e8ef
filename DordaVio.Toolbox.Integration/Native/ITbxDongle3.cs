/*
 * Declares the third-version native dongle interface for reading dongle state, caption, expiry
 * days and status messages. It is marked Obsolete with error set to true, so any reference to it
 * fails compilation and ITbxLicensing is named as the replacement. Each call returns its HRESULT
 * as a uint through PreserveSig.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
	/// <summary>
	/// Summary description for ITbxDongle3.
	/// </summary>
	[ComImport, Guid("B7B5F526-7907-42db-B007-72639760F957"),
		 InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Obsolete
			("ITbxLicensing should be used", true), ComVisible(true)]
	internal interface ITbxDongle3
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
		/// <summary>
		/// State and State2 both yield a DongleState as an unsigned 32-bit value, but through
		/// separate vtable slots.
		/// </summary>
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
	}
}
