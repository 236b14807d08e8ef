/*
 * Declares a third real-time settings COM interface with its own IID. It repeats every accessor of
 * ITbxRealTimeSettings2 in the same order and appends a receive buffer size. It has no base
 * interface, so the vtable layout comes only from this declaration order; reordering or inserting
 * members would send calls to the wrong native methods. Numbers pass as 64-bit signed integers,
 * text as BSTRs and the cache limit as a VARIANT_BOOL. Each call returns its HRESULT as a uint.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace DordaVio.Toolbox.Integration.Native {

	[ComImport(), Guid("F98FA4DA-2152-4EBA-9F0C-CA9CA759609A"), ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITbxRealTimeSettings3 {

		/// <summary>
		/// A caller holding only ITbxRealTimeSettings3 can reach every setting declared on the
		/// first two interfaces through this one.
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

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_InformationAddress(
            [MarshalAs(UnmanagedType.BStr)] out string address);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_InformationAddress(
            [In, MarshalAs(UnmanagedType.BStr)] string address);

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

		/// <summary>
		/// The cache limit uses the same VARIANT_BOOL conversion as in the second interface: -1 for
		/// true, 0 for false.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DataCacheLimit(
            [MarshalAs(UnmanagedType.VariantBool)] out bool limit);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_DataCacheLimit(
            [In, MarshalAs(UnmanagedType.VariantBool)] bool limit);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DataCacheSize(
            [MarshalAs(UnmanagedType.I8)] out long size);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_DataCacheSize(
            [In, MarshalAs(UnmanagedType.I8)] long size);

		/// <summary>
		/// The receive buffer size is the only member beyond the second interface and takes the
		/// last two slots, after the cache accessors.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ReceiveBufferSize(
            [MarshalAs(UnmanagedType.I8)] out long size);

		/// <summary>
		/// The size is passed by value as a 64-bit signed integer, and no range is checked in this
		/// declaration.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_ReceiveBufferSize(
            [In, MarshalAs(UnmanagedType.I8)] long size);
	}
}
