using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native {

	/// <summary>
	/// The ITbxPriorities interface
	/// </summary>
	[ComImport]

	[Guid("019E6211-77A7-4b02-A465-F1D788EA3CB9")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]

	interface ITbxPriorities {

		#region Methods

		/// <summary>
		/// Gets the number of priorities available
		/// </summary>
		/// <param name="count">A reference to integer count of available priorities</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_Count([MarshalAs(UnmanagedType.U4)] out int count);

		/// <summary>
		/// Sets the default foreground colour
		/// </summary>
		/// <param name="defaultForeColour">The default foreground colour</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 put_DefaultForeColour([In][MarshalAs(UnmanagedType.U4)] int defaultForeColour);

		/// <summary>
		/// Gets the default foreground colour
		/// </summary>
		/// <param name="defaultForeColour">The default foreground colour</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_DefaultForeColour([MarshalAs(UnmanagedType.U4)] out int defaultForeColour);

		/// <summary>
		/// Sets the default background colour
		/// </summary>
		/// <param name="defaultBackColour">The default background colour</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 put_DefaultBackColour([In][MarshalAs(UnmanagedType.U4)] int defaultBackColour);

		/// <summary>
		/// Gets the default background colour
		/// </summary>
		/// <param name="defaultBackColour">The default background colour</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_DefaultBackColour([MarshalAs(UnmanagedType.U4)] out int defaultBackColour);

		/// <summary>
		/// Gets a priority for a specific index
		/// </summary>
		/// <param name="index">The index requested</param>
		/// <param name="priority">The returned priority</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 Item([In][MarshalAs(UnmanagedType.I4)] int index, [MarshalAs(UnmanagedType.Interface)] out ITbxPriority priority);

		/// <summary>
		/// Gets a priority for a specific unique ID
		/// </summary>
		/// <param name="ID">The unique requested</param>
		/// <param name="priority">The returned priority</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 ItemByID([In][MarshalAs(UnmanagedType.U4)] int ID, [MarshalAs(UnmanagedType.Interface)] out ITbxPriority priority);

		/// <summary>
		/// Gets the maximum ID of the priority list
		/// </summary>
		/// <param name="max">The maximum ID</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_Maximum([MarshalAs(UnmanagedType.U4)] out int max);

		/// <summary>
		/// Registers a new priority with the priority list
		/// </summary>
		/// <param name="ID">The priority unique ID</param>
		/// <param name="priority">The priority to register</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 AddNew([In][MarshalAs(UnmanagedType.U4)] int ID, [In][MarshalAs(UnmanagedType.Interface)] ITbxPriority priority);

		/// <summary>
		/// Removes a priority from the priority list
		/// </summary>
		/// <param name="ID">The unique ID of the priority</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 Remove([In][MarshalAs(UnmanagedType.U4)] int ID);

		#endregion
	}
}
