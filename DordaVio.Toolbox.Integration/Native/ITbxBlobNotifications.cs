using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

//
// This file contains an interface that has been created for COM Interop only.
// It contains references to managed or non-COM compatable types and as such is
// not part of the Data Model or Public API.
//
namespace DordaVio.Toolbox.Integration.Native {
	/// <summary>
	/// Interface used on ITbxBlobNotifications sinks
	/// </summary>
	[ComImport, System.Runtime.InteropServices.ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("FAC227AA-C9E6-46c8-810F-32787772D873")]
	internal interface ITbxBlobNotifications
	{
		/// <summary>
		/// Called when the data of this blob object has changed.
		/// </summary>
		/// <param name="caller">The caller of this notification, cannot be null.</param>
		/// <returns>A hresult</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 DataChanged(
			[In][MarshalAs(UnmanagedType.Interface)] 
			DordaVio.Toolbox.Integration.Native.ITbxBlob caller);

		/// <summary>
		/// Called when the object can no longer provide notifications to connected clients.
		/// </summary>
		/// <param name="caller">The caller of this notification, cannot be null.</param>
		/// <returns>A hresult</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 Terminating(
			[In][MarshalAs(UnmanagedType.Interface)] 
			DordaVio.Toolbox.Integration.Native.ITbxBlob caller);		
    }

	/// <summary>
	/// Interface used on ITbxBlobNotifications2 sinks
	/// </summary>
    [ComImport, System.Runtime.InteropServices.ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("961FD475-A2D7-4c17-959A-54C238BC70FC")]
    internal interface ITbxBlobNotifications2 : ITbxBlobNotifications
    {
		/// <summary>
		/// Called when the data of this blob object has changed.
		/// </summary>
		/// <param name="caller">The caller of this notification, cannot be null.</param>
		/// <returns>A hresult</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 DataChanged(
			[In][MarshalAs(UnmanagedType.Interface)] 
			DordaVio.Toolbox.Integration.Native.ITbxBlob caller);

		/// <summary>
		/// Called when the object can no longer provide notifications to connected clients.
		/// </summary>
		/// <param name="caller">The caller of this notification, cannot be null.</param>
		/// <returns>A hresult</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 Terminating(
			[In][MarshalAs(UnmanagedType.Interface)] 
			DordaVio.Toolbox.Integration.Native.ITbxBlob caller);

		/// <summary>
		/// Called when the data of this blob object has changed but is unknown/unavailable and cannot be retrieved
		/// using get_Data.
		/// </summary>
		/// <param name="caller">The caller of this notification, cannot be null.</param>
		/// <returns>A hresult</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 DataUnavailable(
			[In][MarshalAs(UnmanagedType.Interface)] 
			DordaVio.Toolbox.Integration.Native.ITbxBlob caller);
    }
}
