using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native {

	/// <summary>
	/// The ITbxPlaybackRates interface
	/// </summary>
	[ComImport]

	[Guid("A516CFB0-4779-48bb-84A2-A2CAEA59996E")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]

	interface ITbxPlaybackRates {

		#region Methods

		/// <summary>
		/// Gets the number of playback rates available
		/// </summary>
		/// <param name="count">A reference to the integer count of available playback rates</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_Count([MarshalAs(UnmanagedType.I4)] out int count);

		/// <summary>
		/// Gets an item from this playback rate object
		/// </summary>
		/// <param name="nIndex">The index (zero based)</param>
		/// <param name="playbackRate">The playback rate for the index requested</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 Item([In][MarshalAs(UnmanagedType.I4)] Int32 nIndex, out PlaybackRate playbackRate);

		#endregion
	}
}
