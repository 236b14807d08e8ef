/*
 * Declares a second real-time settings COM interface with its own IID. It does not inherit from
 * ITbxRealTimeSettings; instead it repeats the same fourteen accessors in the same order and then
 * adds a data cache limit and size. Because it has no base interface, its vtable comes only from
 * this declaration order, so new members may go only at the end. Each call returns its HRESULT as
 * a uint instead of throwing.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace DordaVio.Toolbox.Integration.Native {

	[ComImport(), Guid("FF75FC03-AFB3-41BF-893A-3C8930D2DAD5"), ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITbxRealTimeSettings2 {

		/// <summary>
		/// This getter has the same shape as the one in the first interface but is reached through
		/// this interface's IID, so a caller obtains it by casting the object to
		/// ITbxRealTimeSettings2.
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
		/// The limit flag crosses as a VARIANT_BOOL, a 16-bit value where true is -1 and false is
		/// 0; the marshaler converts it to and from bool.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DataCacheLimit(
            [MarshalAs(UnmanagedType.VariantBool)] out bool limit);

		/// <summary>
		/// The setter uses the same VARIANT_BOOL marshaling, so a managed true arrives natively as
		/// -1.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_DataCacheLimit(
            [In, MarshalAs(UnmanagedType.VariantBool)] bool limit);

		/// <summary>
		/// The cache size is a 64-bit signed value, like the other numeric settings.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DataCacheSize(
            [MarshalAs(UnmanagedType.I8)] out long size);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_DataCacheSize(
            [In, MarshalAs(UnmanagedType.I8)] long size);
	}
}
