using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using System.Runtime.CompilerServices;

//
// This file contains an interface that has been created for COM Interop only.
// It contains references to managed or non-COM compatable types and as such is
// not part of the Data Model or Public API.
//
namespace DordaVio.Toolbox.Integration.Native
{
	/// <summary>
	/// Interface used on data factory for channel extension
	/// </summary>
	[ComImport]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("688FE1CA-84D8-499D-B0A8-2E5CE59F81DA")]
	internal interface ITbxChannelFactory : ITbxDataFactory
	{
		/// <summary>
		/// Retrieves the ITbxDataNames object
		/// </summary>
		/// <returns>
		/// Returns a hr.  If successful, also sets Names to the ITbxDataNames object
		/// </returns>
		/// <remarks>
		/// Does not call AddRef for the out pointer
		/// The ITbxDataNames object is in a suspended state until ITbxDataNames::Resume() is called
		/// </remarks>       
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 get_Names(
			[MarshalAs(UnmanagedType.Interface)] 
			out ITbxDataNames names);

		/// <summary>
		/// Retrieves the current data selection object
		/// </summary>
		/// <param name="ds">The output DordaVio.Toolbox.Integration.Native.ITbxDataSelection interface</param>
		/// <returns>If successful, sets ds to the current ITbxDataSelection object</returns>
		/// <remarks>Note this does NOT call ITbxDataSelection::AddRef()</remarks>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 get_DataSelection(
			[MarshalAs(UnmanagedType.Interface)] 
			out ITbxDataSelection ds);

		/// <summary>
		/// Sets the current data selection object
		/// </summary>
		/// <param name="ds">The DordaVio.Toolbox.Integration.Native.ITbxDataSelection object</param>
		/// <returns>A hr</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 put_DataSelection(
			[In][MarshalAs(UnmanagedType.Interface)] 
			ITbxDataSelection ds);

		/// <summary>
		/// Retrieves the ADM that this data object is associated with.
		/// </summary>
		/// <param name="adm">The returned ADM</param>
		/// <returns>A hr</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 get_ADM(
			[MarshalAs(UnmanagedType.Interface)] 
			out ITbxADM adm);
        
		/// <summary>
		/// Sets the ADM to use for this data object.
		/// </summary>
		/// <param name="adm">The ADM to use for this data object</param>
		/// <returns>A hr</returns>
		/// <remarks>
		/// This method does NOT AddRef the passed object
		/// </remarks>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 put_ADM(
			[In][MarshalAs(UnmanagedType.Interface)] 
			ITbxADM adm
		);

		/// <summary>
		/// Fetches the icon for a data object that has this quantified name
		/// </summary>
		/// <param name="strQuantifiedName">The name of the object to get an icon for</param>
		/// <param name="icon">The returned icon, valid only if the call returns S_OK</param>
		/// <returns>A hr</returns>
		/// <remarks>
		/// Returns S_OK or S_FALSE if an icon was not found
		/// </remarks>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 GetIcon(
			[In][MarshalAs(UnmanagedType.BStr)] 
			string strQuantifiedName, 
			[MarshalAs(UnmanagedType.Interface)] 
			out IPicture icon
		);

		/// <summary>
		/// Retrieves a channel from the factory
		/// </summary>
		/// <param name="strQuantifiedName">The name of the channel</param>
		/// <param name="channel">The returned channel interface</param>
		/// <returns>A hr</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 GetChannel(
			[In][MarshalAs(UnmanagedType.BStr)] 
			string strQuantifiedName, 
			[MarshalAs(UnmanagedType.Interface)] 
			out ITbxChannel channel
		);
	}
}
