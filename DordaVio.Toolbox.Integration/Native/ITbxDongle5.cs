using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
	#region interface: ITbxDongle5

	/// <summary>
	/// Vtable layout follows declaration order, so methods must stay in this order. The interface
	/// is marked obsolete as an error, so any use fails to compile; it is kept only for the
	/// declaration.
	/// </summary>
	[ComImportAttribute()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]
	[GuidAttribute("C4DA5EEE-3AE4-4B1D-9872-7D46535011C2")]
    [Obsolete("ITbxLicensing should be used", true)]
    internal interface ITbxDongle5 {
		
		/// <summary>
		/// PreserveSig returns the raw HRESULT as uint instead of throwing, so callers must check
		/// it before trusting the out value.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_State([MarshalAs(UnmanagedType.U4)] out DongleState state);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Caption([MarshalAs(UnmanagedType.BStr)] out string caption);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_ExpiryDays([MarshalAs(UnmanagedType.I4)] out int days);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_State2([MarshalAs(UnmanagedType.U4)] out DongleState state);

		/// <summary>
		/// VariantBool is the two-byte COM boolean, while get_Remote below uses the four-byte Win32
		/// BOOL; the two must not be swapped.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Realtime([MarshalAs(UnmanagedType.VariantBool)] out bool realtime);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_ExpiryStatusMessage([MarshalAs(UnmanagedType.BStr)] out string message);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_WarningMessage([MarshalAs(UnmanagedType.BStr)] out string message);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Remote([MarshalAs(UnmanagedType.Bool)] out bool remote);

		/// <summary>
		/// Takes no arguments; only the HRESULT reports the outcome.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint DontDetectDongles();
	}

	#endregion
}
