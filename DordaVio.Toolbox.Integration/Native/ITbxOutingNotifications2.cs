using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native {

	/// <summary>
	/// The ITbxOutingNotifications2 interface
	/// </summary>
	[ComImport]

	[Guid("E5FD1C7E-E6BE-4144-93C5-D03477BC76B6")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]

	interface ITbxOutingNotifications2 : ITbxOutingNotifications {

		#region Methods

		/// <summary>
		/// A notification when information regarding this outing has been changed
		/// </summary>
		/// <param name="caller">The calling outing</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns> 
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 InformationChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxOuting caller);

		/// <summary>
		/// A notification when creation of an outing is complete
		/// </summary>
		/// <param name="caller">The calling outing</param>
		/// <param name="bSuccess">True if creation was successful, false otherwise</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 CreationComplete([In][MarshalAs(UnmanagedType.Interface)] ITbxOuting caller, [In][MarshalAs(UnmanagedType.Bool)] bool bSuccess);

		/// <summary>
		/// A notification that the status channel definitions have changed
		/// </summary>
		/// <param name="caller">The calling outing</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 StatusChannelDefinitionsChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxOuting caller);

		#endregion
	}
}
