/*
 * Binds a second native zoom-stack interface with its own GUID. It repeats every member of the
 * first interface in the same order, then appends a can-zoom query and a getter and setter for an
 * always-allow-zooming flag. It is declared on its own rather than derived, so the repeated
 * members fill the leading vtable slots in declaration order, and their order and signatures must
 * stay in step with the native layout.
 */
using System;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace DordaVio.Toolbox.Integration.Native {
	/// <summary>
	/// A COM object is reached through this view only by a cast that QueryInterface answers for
	/// this GUID. The older zoom-stack interface needs a separate cast.
	/// </summary>
	[ComVisible(true), Guid("5EDED330-0113-43f2-8AA7-07952A20C594"), ComImport(), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITbxZoomStack2 {
		[return: MarshalAs(UnmanagedType.U4)]
		[MethodImpl(MethodImplOptions.PreserveSig)]
		uint put_Task([MarshalAs(UnmanagedType.Interface), In] ITbxTask task);

		[MethodImpl(MethodImplOptions.PreserveSig)][return: MarshalAs(UnmanagedType.U4)]
		uint get_Task([MarshalAs(UnmanagedType.Interface)] out ITbxTask task);

		[MethodImpl(MethodImplOptions.PreserveSig)][return: MarshalAs(UnmanagedType.U4)]
		uint get_TimeZoomStart([MarshalAs(UnmanagedType.I8)] out long nStart);

		[return: MarshalAs(UnmanagedType.U4)]
		[MethodImpl(MethodImplOptions.PreserveSig)]
		uint get_TimeZoomEnd([MarshalAs(UnmanagedType.I8)] out long nEnd);

		[MethodImpl(MethodImplOptions.PreserveSig)][return: MarshalAs(UnmanagedType.U4)]
		uint get_DistanceZoomStart([MarshalAs(UnmanagedType.R8)] out double dStart);

		[MethodImpl(MethodImplOptions.PreserveSig)][return: MarshalAs(UnmanagedType.U4)]
		uint get_DistanceZoomEnd([MarshalAs(UnmanagedType.R8)] out double dEnd);

		[return: MarshalAs(UnmanagedType.U4)]
		[MethodImpl(MethodImplOptions.PreserveSig)]
		uint get_IsZoomed([MarshalAs(UnmanagedType.VariantBool)] out bool bZoomed);

		[MethodImpl(MethodImplOptions.PreserveSig)][return: MarshalAs(UnmanagedType.U4)]
		uint get_ZoomType([MarshalAs(UnmanagedType.I4)] out ZoomType type);

		[return: MarshalAs(UnmanagedType.U4)]
		[MethodImpl(MethodImplOptions.PreserveSig)]
		uint PushTimeZoom([MarshalAs(UnmanagedType.I8), In] long nStart, [MarshalAs(UnmanagedType.I8), In] long nEnd);

		[return: MarshalAs(UnmanagedType.U4)]
		[MethodImpl(MethodImplOptions.PreserveSig)]
		uint PushDistanceZoom([MarshalAs(UnmanagedType.R8), In] double sStart, [MarshalAs(UnmanagedType.R8), In] double dEnd);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint PopZoom();

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint PopAllZooms();

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint SetCurrentTimeZoom([MarshalAs(UnmanagedType.I8), In] long nStart, [MarshalAs(UnmanagedType.I8), In] long nEnd);

		[return: MarshalAs(UnmanagedType.U4)]
		[MethodImpl(MethodImplOptions.PreserveSig)]
		uint SetCurrentDistanceZoom([MarshalAs(UnmanagedType.R8), In] double sStart, [MarshalAs(UnmanagedType.R8), In] double dEnd);

		/// <summary>
		/// Clone is typed to return the first zoom-stack interface. To reach the three added
		/// members on the copy, a caller needs a further cast to this interface.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Clone([MarshalAs(UnmanagedType.Interface)] out ITbxZoomStack clone);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Terminate();

		/// <summary>
		/// The three added members come after Terminate. Any change here must keep the native slot
		/// order, or calls will reach the wrong method.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U4)]
		[MethodImpl(MethodImplOptions.PreserveSig)]
		uint get_CanZoom([MarshalAs(UnmanagedType.VariantBool)] out bool bCanZoom);

		/// <summary>
		/// The flag is read and written as a VARIANT_BOOL through this getter and the setter below,
		/// which occupy separate vtable slots.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)][return: MarshalAs(UnmanagedType.U4)]
		uint get_AlwaysAllowZooming([MarshalAs(UnmanagedType.VariantBool)] out bool bAlwaysAllowZooming);

		[MethodImpl(MethodImplOptions.PreserveSig)][return: MarshalAs(UnmanagedType.U4)]
		uint put_AlwaysAllowZooming([MarshalAs(UnmanagedType.VariantBool), In] bool bAlwaysAllowZooming);
	}
}
