/*
 * Binds a native COM zoom stack tied to a task. Each push records a range measured either in time,
 * as 64-bit integers, or in distance, as doubles. Getters report the ends of the current range,
 * whether a zoom is active and its ZoomType. The pops discard one level or every level, and the
 * SetCurrent methods take a start and end of one kind. Declaration order is the vtable order, so
 * members must not be reordered or removed.
 */
using System;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace DordaVio.Toolbox.Integration.Native {
	[ComVisible(true), Guid("4D4D8BCA-23C3-41b5-B243-986897DEA8E7"), ComImport(), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITbxZoomStack {
		[return: MarshalAs(UnmanagedType.U4)]
		[MethodImpl(MethodImplOptions.PreserveSig)]
		uint put_Task([MarshalAs(UnmanagedType.Interface), In] ITbxTask task);

		[MethodImpl(MethodImplOptions.PreserveSig)][return: MarshalAs(UnmanagedType.U4)]
		uint get_Task([MarshalAs(UnmanagedType.Interface)] out ITbxTask task);

		/// <summary>
		/// Time bounds cross as 64-bit integers, while the distance bounds below cross as doubles.
		/// Each end of each kind has its own getter and its own slot.
		/// </summary>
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

		/// <summary>
		/// ZoomType crosses as a 32-bit integer, so its underlying values must match the native
		/// enumeration.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)][return: MarshalAs(UnmanagedType.U4)]
		uint get_ZoomType([MarshalAs(UnmanagedType.I4)] out ZoomType type);

		/// <summary>
		/// Both ends go in a single call, and every call returns the HRESULT without throwing, so a
		/// failed push is seen only through that code.
		/// </summary>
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

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Clone([MarshalAs(UnmanagedType.Interface)] out ITbxZoomStack clone);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Terminate();
	}
}
