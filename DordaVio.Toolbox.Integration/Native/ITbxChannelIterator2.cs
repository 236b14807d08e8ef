/*
 * Declares, for COM interop, a time-indexed lookup interface over a channel's samples. Its nine
 * methods map, in declaration order, onto the slots of a native IUnknown-based vtable. Each method
 * keeps PreserveSig, so the native HRESULT comes back as a uint and is never thrown as an
 * exception; callers must check it before trusting any out or ref value. Times travel as 64-bit
 * integers and sample values as doubles.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
	/// ITbxChannelIterator2
	/// </summary>
	[ComImport][ComVisible(true), Guid("5ABEFC47-274F-4611-B287-BF3D22DFA36A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITbxChannelIterator2
	{

		/// <summary>
		/// The out interface pointer is wrapped by the runtime as an ITbxDataBlocks object; it is
		/// only meaningful when the returned status reports success.
		/// </summary>
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint get_DataBlocks( [MarshalAs( UnmanagedType.Interface )]  out ITbxDataBlocks dataBlocks);
		/// <summary>
		/// lBlockIndex is ref, so the value the caller sets is sent to the native side and whatever
		/// is written there is read back. lPointIndex is out only. Together they give a block and
		/// point position rather than a time.
		/// </summary>
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint FindNearestValueTime( [In, MarshalAs( UnmanagedType.I8 )] Int64 nTime, [In] DordaVio.DataAnalysis.SearchMode eSearchMode, [In] TimeRegionModeEnum eTimeRegionMode, [In, Out, MarshalAs( UnmanagedType.I4 )] ref int lBlockIndex,  [MarshalAs( UnmanagedType.I4 )] out int lPointIndex);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint GetNearestValueTime( [In, MarshalAs( UnmanagedType.I8 )] Int64 nTime, [In] DordaVio.DataAnalysis.SearchMode eSearchMode, [In] TimeRegionModeEnum eTimeRegionMode, [In, Out, MarshalAs( UnmanagedType.I8 )] ref Int64 lFoundTime,  [MarshalAs( UnmanagedType.R8 )] out double dValue);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint GetTimeAtValue( [In, MarshalAs( UnmanagedType.R8 )] double dValue, [In] DordaVio.DataAnalysis.InterpolationMode interpolationMode, [In] TimeRegionModeEnum eTimeRegionMode, [In, Out, MarshalAs( UnmanagedType.I8 )] ref Int64 nTime);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint GetValueAtTime( [In, MarshalAs( UnmanagedType.I8 )] Int64 nTime, [In] DordaVio.DataAnalysis.InterpolationMode interpolationMode, [In] TimeRegionModeEnum eTimeRegionMode,  [MarshalAs( UnmanagedType.R8 )] out double dValue);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint GetNearestTime( [In, MarshalAs( UnmanagedType.I8 )] Int64 nTime,  [In] DordaVio.DataAnalysis.SearchMode eSearchMode, [In] TimeRegionModeEnum eTimeRegionMode, [In, Out, MarshalAs( UnmanagedType.I8 )] ref Int64 nFoundTime);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint GetLastValueTime( [In, MarshalAs( UnmanagedType.I8 )] Int64 nTime,  [MarshalAs( UnmanagedType.R8 )] out double dValue);
		/// <summary>
		/// nFoundTime is ref, so C# requires it to be initialised before the call even though the
		/// result is read from it afterwards.
		/// </summary>
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint GetLastTime( [In, Out, MarshalAs( UnmanagedType.I8 )] ref Int64 nFoundTime);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint GetLastValue( [MarshalAs( UnmanagedType.R8 )] out double dValue);
	}
}
