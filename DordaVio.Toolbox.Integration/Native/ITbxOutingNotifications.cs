using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native {

	/// <summary>
	/// The ITbxOutingNotifications interface
	/// </summary>
	[ComImport]

	[Guid("E405807F-0D4D-4256-B063-1CCA35115734")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]

	interface ITbxOutingNotifications {

		#region Methods

		/// <summary>
		/// A notification when information regarding this outing has been changed
		/// </summary>
		/// <param name="caller">The calling outing</param>
		/// <returns>A DSA_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 InformationChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxOuting caller);

		/// <summary>
		/// A notification when creation of an outing is complete
		/// </summary>
		/// <param name="caller">The calling outing</param>
		/// <param name="bSuccess">True if creation was successful, false otherwise</param>
		/// <returns>A DSA_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 CreationComplete([In][MarshalAs(UnmanagedType.Interface)] ITbxOuting caller, [In][MarshalAs(UnmanagedType.Bool)] bool bSuccess);

		#endregion
	}
}
