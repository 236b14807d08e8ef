using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native {

	/// <summary>
	/// The ITbxPriority interface
	/// </summary>
	[ComImport]

	[Guid("85D91217-9C0D-4dd6-8C68-1FA93D390B04")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]

	interface ITbxPriority {

		#region Methods

		/// <summary>
		/// Sets the background colour of the priority
		/// </summary>
		/// <param name="backColour">The background colour</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 put_BackColour([In][MarshalAs(UnmanagedType.U4)] int backColour);

		/// <summary>
		/// Gets the background colour of the priority
		/// </summary>
		/// <param name="backColour">The background colour</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_BackColour([MarshalAs(UnmanagedType.U4)] out int backColour);

		/// <summary>
		/// Sets the foreground colour of the priority
		/// </summary>
		/// <param name="foreColour">The foreground colour</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 put_ForeColour([In][MarshalAs(UnmanagedType.U4)] int foreColour);

		/// <summary>
		/// Gets the foreground colour of the priority
		/// </summary>
		/// <param name="foreColour">The foreground colour</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_ForeColour([MarshalAs(UnmanagedType.U4)] out int foreColour);

		/// <summary>
		/// Gets the ID of the priority
		/// </summary>
		/// <param name="ID">The ID</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_ID([MarshalAs(UnmanagedType.U4)] out int ID);

		/// <summary>
		/// Sets the name of the priority
		/// </summary>
		/// <param name="name">The name</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 put_Name([In][MarshalAs(UnmanagedType.BStr)] string name);

		/// <summary>
		/// Gets the name of the priority
		/// </summary>
		/// <param name="name">The name</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_Name([MarshalAs(UnmanagedType.BStr)] out string name);

		#endregion
	}
}
