using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native {

	/// <summary>
	/// The ITbxPlaybackController interface
	/// </summary>
	[ComImport]
	[Guid("F49F7DED-99A1-4756-89AA-1237A33017CE")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	interface ITbxPlaybackController {

		#region Methods
		/// <summary>
		/// Play the clip(s) attached to this object
		/// </summary>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 Play();

		/// <summary>
		/// Pause the clip(s) attached to this object
		/// </summary>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 Pause();

		/// <summary>
		/// Seek the clip(s) attached to this object
		/// </summary>
		/// <param name="time">Time (in pDSA_OUTING_DEF::nBaseRateHz ticks) to seek to</param>.
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 Seek([In][MarshalAs(UnmanagedType.I8)] Int64 time);

		/// <summary>
		/// Step a number of frames forward or backward the clip(s) attached to this object
		/// </summary>
		/// <param name="nFrame">Frames (in pDSA_OUTING_DEF::nBaseRateHz ticks) to seek</param>
		/// <returns>A DSA_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 Step([In][MarshalAs(UnmanagedType.U8)] Int64 nFrame);
		
		/// <summary>
		/// Gets the current seek time
		/// </summary>
		/// <param name="time">Time (in pDSA_OUTING_DEF::nBaseRateHz ticks) to seek to</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 GetSeekTime([MarshalAs(UnmanagedType.I8)] out Int64 time);
		
		/// <summary>
		/// Gets the time range available
		/// </summary>
		/// <param name="range">The availale range (i64 microseconds)</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 GetTimeRange([MarshalAs(UnmanagedType.I8)] out Int64 range);

		/// <summary>
		/// Add a playback controller clip manager (Currently unsupported)
		/// </summary>
		/// <param name="clipManager">The clip manager, which will be called so that it will notify 
		/// the playback controller of events relating to the clip manager</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 AddClipManager([In][MarshalAs(UnmanagedType.Interface)] ITbxClipPlayer clipManager);

		/// <summary>
		/// Remove a playback controller clip manager (Currently unsupported)
		/// </summary>
		/// <param name="clipManager">The clip manager, which will be called so that it 
		/// will notify the playback controller of events relating to the clip manager</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 RemoveClipManager([In][MarshalAs(UnmanagedType.Interface)] ITbxClipPlayer clipManager);

		#endregion

		#region Properties

		/// <summary>
		/// Gets the current playback state
		/// </summary>
		/// <param name="playbackState">The current playback state</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_State(out PlaybackState playbackState);

		/// <summary>
		/// Gets if the object is enabled or disabled
		/// </summary>
		/// <param name="enabled">The current enabled state</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_Enabled([MarshalAs(UnmanagedType.VariantBool)] out bool enabled);

		/// <summary>
		/// Gets the list of supported playback rates
		/// </summary>
		/// <param name="slave">A reference to the list of playback rates object</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_SupportedRates([MarshalAs(UnmanagedType.Interface)] out ITbxPlaybackRates slave);
		
		/// <summary>
		/// Sets the current playback rate
		/// </summary>
		/// <param name="newRate">The new playback rate</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 put_Rate([In]PlaybackRate newRate);

		/// <summary>
		/// Gets the current playback rate
		/// </summary>
		/// <param name="currentRate">The current playback rate</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_Rate(out PlaybackRate currentRate);

		#endregion
	}
}
