using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native {

	/// <summary>
	/// The ITbxPlaybackControllerNotifications interface
	/// </summary>
	[ComImport]

	[Guid("F4122BF9-DBB1-4437-8B77-09B72529218B")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]

	interface ITbxPlaybackControllerNotifications {

		#region Methods

		/// <summary>
		/// A notification when the playback state of the playback controller has changed
		/// </summary>
		/// <param name="punkCaller">This object</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 PlaybackStateChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxPlaybackController punkCaller);

		/// <summary>
		/// A notification when the time range of the playback controller has changed
		/// </summary>
		/// <param name="punkCaller">This object</param>
		/// <param name="tRange">The time range</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 TimeRangeChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxPlaybackController punkCaller, [In][MarshalAs(UnmanagedType.I8)] Int64 tRange);

		/// <summary>
		/// A notification when the playback current rate of the playback controller has changed
		/// </summary>
		/// <param name="punkCaller">This object</param>
		/// <param name="eNewCurrentRate">The new current playback rate</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 CurrentRateChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxPlaybackController punkCaller, [In] PlaybackRate eNewCurrentRate);

		/// <summary>
		/// A notification when the playback supported rate of the playback controller has changed
		/// </summary>
		/// <param name="punkCaller">This object</param>
		/// <param name="pNewSupportedRates">The New supported rates object</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 SupportedRatesChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxPlaybackController punkCaller, [In][MarshalAs(UnmanagedType.Interface)] ITbxPlaybackRates pNewSupportedRates);

		/// <summary>
		/// A notification when the playback enabled state of the playback controller has changed
		/// </summary>
		/// <param name="punkCaller">This object</param>
		/// <param name="vbEnabled">The New enabled state</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 EnabledStateChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxPlaybackController punkCaller, [In][MarshalAs(UnmanagedType.VariantBool)] bool vbEnabled);

		#endregion
	}
}
