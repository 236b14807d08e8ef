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
    /// The CC-API definition of the Channel
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("9B0DB2C3-EF8C-4ad9-8F58-31A40594FD27")]
    internal interface ITbxChannel : ITbxData
    {
		/// <summary>
		/// Gets the Channel name
		/// </summary>
		/// <param name="strName">the returned name</param>
		/// <returns>A hresult</returns>
		[PreserveSig]
		[return:MarshalAs(UnmanagedType.U4)]
		UInt32 get_Name(
			[MarshalAs(UnmanagedType.BStr)] out string strName);

		/// <summary>
		/// Gets the data state for the channel.
		/// </summary>
		/// <param name="state">The state of the channel data, one of 
		/// DataState</param>
		/// <returns>A HRESULT</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_DataState(
			out DataState state);

		/// <summary>
		/// Gets a reference to an iterator that may be used to traverse the channel data.
		/// </summary>
		/// <param name="iterator">A managed interface reference to the iterator</param>
		/// <returns>HRESULT</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_Data(
			[MarshalAs(UnmanagedType.Interface)] 
			out ITbxChannelIterator iterator);
    }
}
