using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using System.Runtime.CompilerServices;

//
// This file contains an interface that has been created for COM Interop only.
// It contains references to managed or non-COM compatable types and as such is
// not part of the Data Model or Public API.
//
namespace DordaVio.Toolbox.Integration.Native {
    /// <summary>
    /// Interface for Channel Iterator
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("13ACCCB1-2836-49d4-B05F-C36A00815240")]
    internal interface ITbxChannelIterator
    {
        /// <summary>
        /// Gets a reference to the underlying data blocks iterator.
        /// </summary>
        /// <param name="dataBlocks">a reference to the enumerator</param>
        /// <returns>A HRESULT</returns>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_DataBlocks(
            [MarshalAs(UnmanagedType.Interface)] 
            out ITbxDataBlocks dataBlocks);

        /// <summary>
        /// Finds the time where the requested value occurs
        /// </summary>
        /// <param name="nTime">the time value</param>
        /// <param name="eSearchMode">The search mode, see ::SearchMode </param>
        /// <param name="eTimeRegionMode">The time region mode, see ::TimeRegionMode </param>
        /// <param name="lBlockIndex">The ref index of the block to begin the search at;
        /// returns the block index of the found value, -1 if invalid data</param>
        /// <param name="lPointIndex">The ref index of the point to begin the search at;
        /// returns the point index in the found block, -1 if not found.  -1 if whole block</param>        
        /// <returns>A HRESULT</returns>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 FindNearestValueTime(
            [In][MarshalAs(UnmanagedType.I8)] 
            long nTime, 
            [In]
            SearchMode eSearchMode,
            [In]
            TimeRegionModeEnum eTimeRegionMode,
            [In][Out][MarshalAs(UnmanagedType.I4)] 
			ref int lBlockIndex,
            [MarshalAs(UnmanagedType.I4)] 
            out int lPointIndex);

		/// <summary>
		/// Finds the value at the requested time
		/// </summary>
		/// <param name="nTime">the time value desired</param>
		/// <param name="eSearchMode">The search mode, see ::SearchMode </param>
		/// <param name="eTimeRegionMode">The time region mode, see ::TimeRegionMode </param>
		/// <param name="lFoundTime">the time value where the returned value was fetched</param>
		/// <param name="dValue">the value found</param>
		/// <returns>A hresult</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 GetNearestValueTime(
			[In][MarshalAs(UnmanagedType.I8)] 
			long nTime, 
			[In]
			SearchMode eSearchMode,
			[In]
			TimeRegionModeEnum eTimeRegionMode,
			[In][Out][MarshalAs(UnmanagedType.I8)] 
			ref long lFoundTime,
			[MarshalAs(UnmanagedType.R8)] 
			out double dValue);

		/// <summary>
		/// Finds the time associated with a desired value
		/// </summary>
		/// <param name="dValue">the desired value</param>
		/// <param name="interpolationMode">The interpolation mode</param>
		/// <param name="eTimeRegionMode">The time region mode</param>
		/// <param name="nTime">the found time</param>
		/// <returns>A hr</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 GetTimeAtValue(
			[In][MarshalAs(UnmanagedType.R8)] 
			double dValue, 
			[In]
			InterpolationMode interpolationMode,
			[In]
			TimeRegionModeEnum 
			eTimeRegionMode,
			[In][Out][MarshalAs(UnmanagedType.I8)] 
			ref long nTime);
        
		/// <summary>
		/// Finds the time where the requested value occurs
		/// </summary>
		/// <param name="nTime">the time value</param>
		/// <param name="interpolationMode">The interpolation mode</param>
		/// <param name="eTimeRegionMode">The time region mode</param>
		/// <param name="dValue">the value at requested time</param>
		/// <returns>A hresult</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 GetValueAtTime(
			[In][MarshalAs(UnmanagedType.I8)] 
			long nTime, 
			[In]
			InterpolationMode interpolationMode,
			[In]
			TimeRegionModeEnum 
			eTimeRegionMode,
			[MarshalAs(UnmanagedType.R8)] 
			out double dValue);
    }
}
