/*
 * Declares a COM interface of paired get_ and put_ accessors for real-time settings: update rate,
 * stream timeout, time to live, information address and port, interface address and data path.
 * Numeric settings travel as 64-bit signed integers and text as BSTRs. Every call returns its
 * HRESULT as a uint rather than throwing. The interface is IUnknown-based, so the order of these
 * declarations fixes their vtable slots and must not be changed or interleaved.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace DordaVio.Toolbox.Integration.Native {

	[ComImport(), Guid("C2A33AA9-B3F8-11d5-B600-00D0B7C9376F"), ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITbxRealTimeSettings {

		/// <summary>
		/// Each getter returns its value through an out parameter; check the returned status,
		/// because a failing call raises no exception.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_UpdateRate(
            [MarshalAs(UnmanagedType.I8)] out long rate);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_UpdateRate(
            [In, MarshalAs(UnmanagedType.I8)] long rate);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_StreamTimeout(
            [MarshalAs(UnmanagedType.I8)] out long timeout);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_StreamTimeout(
            [In, MarshalAs(UnmanagedType.I8)] long timeout);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_TimeToLive(
            [MarshalAs(UnmanagedType.I8)] out long timetolive);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_TimeToLive(
            [In, MarshalAs(UnmanagedType.I8)] long timetolive);

		/// <summary>
		/// Text settings come back as BSTRs that the interop marshaler converts to managed strings.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_InformationAddress(
            [MarshalAs(UnmanagedType.BStr)] out string address);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_InformationAddress(
            [In, MarshalAs(UnmanagedType.BStr)] string address);

		/// <summary>
		/// The port is declared I8 like the other numeric settings, so the managed side sees a long
		/// and this declaration checks no range.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_InformationPort(
            [MarshalAs(UnmanagedType.I8)] out long port);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_InformationPort(
            [In, MarshalAs(UnmanagedType.I8)] long port);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_InterfaceAddress(
            [MarshalAs(UnmanagedType.BStr)] out string address);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_InterfaceAddress(
            [In, MarshalAs(UnmanagedType.BStr)] string address);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DataPath(
            [MarshalAs(UnmanagedType.BStr)] out string path);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_DataPath(
            [In, MarshalAs(UnmanagedType.BStr)] string path);
	}
}
