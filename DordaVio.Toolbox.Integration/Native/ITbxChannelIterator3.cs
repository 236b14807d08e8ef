/*
 * Declares a second COM iterator interface under its own interface identifier. It repeats
 * ITbxChannelIterator2's nine methods with identical signatures and in the same order, then
 * appends FindNearestBlock as a tenth slot. Interop dispatches by vtable position, so the repeated
 * members must stay first and unchanged, and a new method can only be added after the last one.
 * All methods keep PreserveSig and return the raw HRESULT as a uint.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
	/// ITbxChannelIterator3
	/// </summary>
	[ComImport][ComVisible(true), Guid("B870EAF3-8067-4165-9CFB-A2B19831F95A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITbxChannelIterator3
	{
		/// <summary>
		/// A ComImport interface gets vtable slots only from members declared in its own body, so
		/// these are declared again here rather than inherited from ITbxChannelIterator2.
		/// </summary>
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint get_DataBlocks( [MarshalAs( UnmanagedType.Interface )]  out ITbxDataBlocks dataBlocks);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint FindNearestValueTime( [In, MarshalAs( UnmanagedType.I8 )] Int64 nTime, [In] DordaVio.DataAnalysis.SearchMode eSearchMode, [In] TimeRegionModeEnum eTimeRegionMode, [In, Out, MarshalAs( UnmanagedType.I4 )] ref int lBlockIndex,  [MarshalAs( UnmanagedType.I4 )] out int lPointIndex);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint GetNearestValueTime( [In, MarshalAs( UnmanagedType.I8 )] Int64 nTime, [In] DordaVio.DataAnalysis.SearchMode eSearchMode, [In] TimeRegionModeEnum eTimeRegionMode, [In, Out, MarshalAs( UnmanagedType.I8 )] ref Int64 lFoundTime,  [MarshalAs( UnmanagedType.R8 )] out double dValue);
		/// <summary>
		/// The value is the input here, and the time is read back through the ref nTime, which also
		/// carries a caller-set time into the native call.
		/// </summary>
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint GetTimeAtValue( [In, MarshalAs( UnmanagedType.R8 )] double dValue, [In] DordaVio.DataAnalysis.InterpolationMode interpolationMode, [In] TimeRegionModeEnum eTimeRegionMode, [In, Out, MarshalAs( UnmanagedType.I8 )] ref Int64 nTime);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint GetValueAtTime( [In, MarshalAs( UnmanagedType.I8 )] Int64 nTime, [In] DordaVio.DataAnalysis.InterpolationMode interpolationMode, [In] TimeRegionModeEnum eTimeRegionMode,  [MarshalAs( UnmanagedType.R8 )] out double dValue);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint GetNearestTime( [In, MarshalAs( UnmanagedType.I8 )] Int64 nTime,  [In] DordaVio.DataAnalysis.SearchMode eSearchMode, [In] TimeRegionModeEnum eTimeRegionMode, [In, Out, MarshalAs( UnmanagedType.I8 )] ref Int64 nFoundTime);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint GetLastValueTime( [In, MarshalAs( UnmanagedType.I8 )] Int64 nTime,  [MarshalAs( UnmanagedType.R8 )] out double dValue);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint GetLastTime( [In, Out, MarshalAs( UnmanagedType.I8 )] ref Int64 nFoundTime);
		[return: MarshalAs( UnmanagedType.U4 )][ PreserveSig ] uint GetLastValue( [MarshalAs( UnmanagedType.R8 )] out double dValue);
        /// <summary>
        /// Takes the same time, search mode, region mode and ref block index as
        /// FindNearestValueTime, but has no point index, so only a block position comes back.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U4)][PreserveSig] uint FindNearestBlock([In, MarshalAs(UnmanagedType.I8)] Int64 nTime, [In] DordaVio.DataAnalysis.SearchMode eSearchMode, [In] TimeRegionModeEnum eTimeRegionMode, [In, Out, MarshalAs(UnmanagedType.I4)] ref int lBlockIndex);
    }
}
